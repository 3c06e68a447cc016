/*
 * Scripts a Steam lobby as host or as guest and checks how settings marked HostDecides are shared.
 * The host writes them into lobby data. A guest shows them locked while its own saved values stay
 * untouched. "frames 30" lets frames pass so the menu can act on lobby changes before the next
 * step.
 */
namespace ModConfigMenu.Tests;

/// <summary>Jobs 19 and 20: the host's game settings shared over the Steam lobby.</summary>
public class MultiplayerTests
{
    private static readonly string[] Open = ["settings", "click ModConfigMenu_Tab", "click test.mod"];

    /// <summary>
    /// Each lobby line is keyed by a prefix plus the mod id; its value lists section, key and value
    /// entries.
    /// </summary>
    private static string LobbyLine(string output, int nth) =>
        output.Split('\n').Where(l => l.StartsWith("galteno.modconfigmenu:test.mod = ")).ElementAt(nth);

    [Fact]
    public void HostWritesTaggedSettingsWhenTheyChangeAndWithdrawsThem()
    {
        using var game = new Game(withMods: true);
        // Difficulty and Friendly are the test mod's HostDecides settings. Choosing 0 on the
        // menu's own HostDecides row stops sharing, after which the host writes an empty value for
        // the mod.
        var output = game.Run(["lobby host 100", "frames 30", "lobby data", "frames 30", .. Open, "slide Difficulty 3", "frames 30", "lobby data",
            "click galteno.sotf.modconfigmenu", "choose HostDecides 0", "frames 30", "lobby data"]);

        Assert.Equal("galteno.modconfigmenu:test.mod = Game\tDifficulty\t1 | Game\tFriendly\tfalse", LobbyLine(output, 0));
        Assert.Equal("galteno.modconfigmenu:test.mod = Game\tDifficulty\t3 | Game\tFriendly\tfalse", LobbyLine(output, 1));
        Assert.Equal("galteno.modconfigmenu:test.mod = ", LobbyLine(output, 2));
        // Exactly two sends are logged, at hosting and after the change; withdrawing the settings
        // does not count as a send.
        Assert.Equal(2, output.Split("host settings of test.mod sent").Length - 1);
        Assert.DoesNotContain("galteno.sotf.modconfigmenu =", output);
    }

    [Fact]
    public void GuestFollowsTheHostWithoutSavingItAndGetsItsOwnValuesBack()
    {
        using var game = new Game(withMods: true);
        game.WriteConfig("test.mod", "[Game]\nDifficulty = 3\n");
        // The guest saves its own Difficulty of 1.6 before joining a host that has 3.
        var output = game.Run(["lobby host 100", "frames 30", "lobby leave", .. Open, "slide Difficulty 1.6",
            "lobby join 100 7", "frames 30", "show", "click ResetButton", "click ResetButton", "show", "lobby leave", "frames 30", "show"]);
        var screens = output.Split("Canvas\n").Select(s => s.Split('\n').Select(l => l.Trim()).ToList()).ToList();

        // In the lobby the row says (host) and shows the host's 3 locked, and two reset clicks
        // leave it unchanged. After leaving, 1.6 is back and is still what the file holds.
        Assert.Contains("Label \"* Difficulty (host)\"", screens[1]);
        Assert.Contains("Slider = 3 locked", screens[1]);
        Assert.Contains("Slider = 3 locked", screens[2]);
        Assert.Contains("Label \"* Difficulty\"", screens[3]);
        Assert.Contains("Slider = 1.6", screens[3]);
        Assert.Equal("1.6", game.Value("test.mod", "Game", "Difficulty"));
    }

    [Fact]
    public void GuestTurningHostDecidesOffTakesItsOwnValuesBack()
    {
        using var game = new Game(withMods: true);
        game.WriteConfig("test.mod", "[Game]\nFriendly = true\n");
        // The guest saves Friendly as false, joins, then turns HostDecides off while still in the
        // lobby.
        var output = game.Run(["lobby host 100", "frames 30", "lobby leave", .. Open, "choose Friendly 0",
            "lobby join 100 7", "frames 30", "click galteno.sotf.modconfigmenu", "choose HostDecides 0", "frames 30", "click test.mod", "hover Friendly", "show"]);

        Assert.Contains("your own values of 2 settings are back", output);
        Assert.Contains("Label \"Friendly\"", Game.LastScreen(output));
        Assert.Equal("false", game.Value("test.mod", "Game", "Friendly"));
    }
}
