/*
 * Loads the game with the test mods and checks the menu's startup work on its own config. It logs
 * that it loaded and binds its settings in six sections. It moves TabText from General to Texts
 * and drops the retired HideModsWithoutSettings key. It refuses an out-of-range SliderDecimals
 * with a warning and stores 2, and writes descriptions as comment lines.
 */
namespace ModConfigMenu.Tests;

public class StartTests
{
    [Fact]
    public void LoadBindsMovesRefusesAndSavesTheSettings()
    {
        using var game = new Game(withMods: true);
        game.WriteConfig("galteno.sotf.modconfigmenu", "[General]\nTabText = Extensions\n\n[Layout]\nHideModsWithoutSettings = false\nSliderDecimals = 20\n");

        // A run with no commands only loads the plugins.
        var log = game.Run();

        Assert.Contains("ModConfigMenu 0.4.9 loaded", log);
        // Quality was never written, so its bound default Medium is saved.
        Assert.Equal("Medium", game.Value("test.mod", "General", "Quality"));
        Assert.Contains("[Warning:ModConfigMenu] [Layout] SliderDecimals = 20 refused", log);
        var config = game.Config();
        foreach (var section in new[] { "General", "Layout", "Texts", "Multiplayer", "Performance", "Debug" })
        {
            Assert.Contains($"[{section}]", config);
        }
        Assert.Equal("Extensions", game.Value("galteno.sotf.modconfigmenu", "Texts", "TabText"));
        Assert.Null(game.Value("galteno.sotf.modconfigmenu", "General", "TabText"));
        Assert.DoesNotContain("HideModsWithoutSettings", config);
        Assert.Equal("2", game.Value("galteno.sotf.modconfigmenu", "Layout", "SliderDecimals"));
        Assert.Contains("## Decimals kept when a slider sets a decimal number.", config);
    }
}
