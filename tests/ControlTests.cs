/*
 * Drives a scripted game through the settings screen, the Mods tab and the test mod's page, then
 * works each kind of row control. Each test checks two things: the value saved in the mod's
 * config, read back through Value, and the printed screen. Tip takes the last tip line of the
 * output. LastScreen, or a split on "Canvas\n", picks out the screen printed by a given show
 * command. Every test starts a fresh Game with the test mods, so no state carries over between
 * tests.
 */
namespace ModConfigMenu.Tests;

/// <summary>Jobs 6 to 14: the controls of the rows change and save the mod's settings.</summary>
public class ControlTests
{
    /// <summary>
    /// Scripts begin with these steps so the test mod's rows are on screen before any control
    /// command runs.
    /// </summary>
    private static readonly string[] Open = ["settings", "click ModConfigMenu_Tab", "click test.mod"];

    /// <summary>
    /// Last returns the final line starting with "tip: ", so the tip after the latest command wins;
    /// it throws if no tip line was printed.
    /// </summary>
    private static string Tip(string output) => output.Split('\n').Last(l => l.StartsWith("tip: "));

    [Fact]
    public void YesNoIsStoredSavedAndReported()
    {
        using var game = new Game(withMods: true);
        // Index 0 of a yes/no row is false, as the next assertion shows.
        var output = game.Run([.. Open, "choose Enabled 0", "show"]);

        Assert.Equal("false", game.Value("test.mod", "General", "Enabled"));
        Assert.Equal("tip: Enabled = false | Saved to test.mod.cfg | Takes effect after restarting the game.", Tip(output));
        // The asterisk marks a value that differs from its default, which for Enabled is true. The
        // mark also appears on the section title and on the mod's label.
        Assert.Contains("Label \"* Enabled (restart the game)\"", Game.LastScreen(output));
        Assert.Contains("Title \"[-] * General\"", Game.LastScreen(output));
        Assert.Contains("Label \"> * Test Mod 1.2.3\"", Game.LastScreen(output));

        // A second run on the same game starts from the saved false value, so one right arrow
        // gives true again.
        game.Run([.. Open, "click Enabled/Control/RightButton"]);
        Assert.Equal("true", game.Value("test.mod", "General", "Enabled"));
    }

    [Fact]
    public void ChoiceArrowsWrapBothWaysAndListValuesAreChosen()
    {
        using var game = new Game(withMods: true);
        // Mode starts at Normal, so two right clicks go Normal, Wild, Calm, wrapping past the end
        // of the enum. Quality index 2 is High in the list Low, Medium, High.
        game.Run([.. Open, "click Mode/Control/RightButton", "click Mode/Control/RightButton", "choose Quality 2"]);
        Assert.Equal("Calm", game.Value("test.mod", "General", "Mode"));
        Assert.Equal("High", game.Value("test.mod", "General", "Quality"));

        // From Calm, one left click wraps back to Wild.
        var output = game.Run([.. Open, "click Mode/Control/LeftButton", "show"]);
        Assert.Equal("Wild", game.Value("test.mod", "General", "Mode"));
        // Only the four lines from the Quality label onwards are searched, so the dropdown found
        // is the one on that row.
        Assert.Contains("Dropdown [High]", Game.LastScreen(output).Skip(Game.LastScreen(output).IndexOf("Label \"* Quality\"")).Take(4));
    }

    [Fact]
    public void NumbersSlideInTheirRangeAndStepAndTakeTypedValues()
    {
        using var game = new Game(withMods: true);
        // Count is bound to 0..10, so 15 is clamped to 10. Speed advises step 0.5, so 1.7 snaps to
        // 1.5. Difficulty has no bound range, and 2.33 lands on the 2.4 the test expects.
        game.Run([.. Open, "slide Count 15", "slide Speed 1.7", "slide Difficulty 2.33"]);
        Assert.Equal("10", game.Value("test.mod", "General", "Count"));
        Assert.Equal("1.5", game.Value("test.mod", "General", "Speed"));
        Assert.Equal("2.4", game.Value("test.mod", "Game", "Difficulty"));

        // A typed number is stored as given, and the slider then shows it.
        var output = game.Run([.. Open, "type Difficulty 7.5", "show"]);
        Assert.Equal("7.5", game.Value("test.mod", "Game", "Difficulty"));
        Assert.Contains("Slider = 7.5", Game.LastScreen(output));
    }

    [Fact]
    public void TypedNumberThatDoesNotParseIsRefusedAndTheOldValueStays()
    {
        using var game = new Game(withMods: true);
        // Seeding the file makes the value to keep 2 rather than the default 1.
        game.WriteConfig("test.mod", "[General]\nSpeed = 2\n");
        var output = game.Run([.. Open, "type Speed abc", "show"]);

        Assert.Equal("tip: Value refused, kept", Tip(output));
        Assert.Equal("2", game.Value("test.mod", "General", "Speed"));
        // After a refusal the text field shows the kept value again.
        Assert.Contains("ChatField(Clone) [2]", Game.LastScreen(output));
    }

    [Fact]
    public void KeysAreBoundWithHeldModifiersAndEscapeCancels()
    {
        using var game = new Game(withMods: true);
        // Jump ends up F5, not Mouse0. "key F9 LeftControl" presses F9 while LeftControl is held.
        // The second show comes after Escape and F2: Menu still reads F9 + LeftControl and the
        // page is still open, so Escape only cancelled listening.
        var output = game.Run([.. Open, "click Jump", "key Mouse0", "key F5", "frames 2",
            "click Menu", "key F9 LeftControl", "frames 2", "click Menu", "show", "key Escape", "key F2", "show"]);

        Assert.Equal("F5", game.Value("test.mod", "General", "Jump"));
        Assert.Equal("F9 + LeftControl", game.Value("test.mod", "General", "Menu"));
        var screens = output.Split("Canvas\n");
        Assert.Contains("Text \"Press a key...\"", screens[1]);
        Assert.Contains("Text \"F9 + LeftControl\"", screens[2]);
        Assert.Contains("ModConfigMenu_Page", screens[2]);
    }

    [Fact]
    public void TextIsSavedAndTextThatDoesNotParseIsRefused()
    {
        using var game = new Game(withMods: true);
        // Greeting is a string, so any text is taken. Parts is a flags enum; "Nonsense" does not
        // parse, so Head, Body stays.
        var output = game.Run([.. Open, "type Greeting Hi there", "type Parts Nonsense", "show"]);

        Assert.Equal("Hi there", game.Value("test.mod", "General", "Greeting"));
        Assert.Equal("Head, Body", game.Value("test.mod", "General", "Parts"));
        Assert.Equal("tip: Value refused, kept", Tip(output));
    }

    [Fact]
    public void DefaultButtonPutsOneSettingBack()
    {
        using var game = new Game(withMods: true);
        game.WriteConfig("test.mod", "[General]\nCount = 8\nSpeed = 2\n");
        // The row's default button resets only Count, from 8 to 5; Speed keeps its non-default 2.
        game.Run([.. Open, "click Count/ResetBindingsButton"]);

        Assert.Equal("5", game.Value("test.mod", "General", "Count"));
        Assert.Equal("2", game.Value("test.mod", "General", "Speed"));
    }

    [Fact]
    public void CheckGridBoxesAndCheckAllUncheckAll()
    {
        using var game = new Game(withMods: true);
        // Clicking Fly checks one box and Check all checks the other five, which is why the tip
        // counts 5 changes.
        var output = game.Run([.. Open, "click Fly", "click Check all", "show"]);

        Assert.Equal("tip: Settings changed: 5 | Saved to test.mod.cfg", Tip(output));
        Assert.Contains("Label \"* [X] Heal\"", Game.LastScreen(output));
        foreach (var box in new[] { "Fly", "Swim", "Dig", "Glow", "Hide", "Heal" })
        {
            Assert.Equal("true", game.Value("test.mod", "Cheats", box));
        }
        // Uncheck all in a later run clears every box of the section.
        game.Run([.. Open, "click Uncheck all"]);
        Assert.Equal("false", game.Value("test.mod", "Cheats", "Fly"));
        Assert.Equal("false", game.Value("test.mod", "Cheats", "Heal"));
    }

    [Fact]
    public void SearchFiltersModsRowsAndSections()
    {
        using var game = new Game(withMods: true);
        // SWIM finds Swim, so the search ignores case. A match on one setting hides the other
        // rows, sections and mods. A match on the mod's name ("test mod" against "Test Mod") shows
        // all of that mod's rows.
        var output = game.Run([.. Open, "type ModConfigMenu_Search SWIM", "show", "type ModConfigMenu_Search test mod", "show", "type ModConfigMenu_Search xyzzy", "show"]);
        var screens = output.Split("Canvas\n");

        Assert.Contains("Swim", screens[1]);
        Assert.DoesNotContain("Fly", screens[1]);
        Assert.DoesNotContain("General", screens[1]);
        Assert.DoesNotContain("galteno.sotf.modconfigmenu", screens[1]);
        Assert.Contains("test.mod", screens[1]);
        Assert.Contains("Fly", screens[2]);
        Assert.Contains("Greeting", screens[2]);
        Assert.Contains("tip: No setting matches the search", screens[3]);
    }

    [Fact]
    public void ResetAllTakesTwoClicks()
    {
        using var game = new Game(withMods: true);
        game.WriteConfig("test.mod", "[General]\nCount = 8\n[Cheats]\nFly = true\n");
        // The first click only arms the reset and shows a warning tip; the second click resets.
        var output = game.Run([.. Open, "click ResetButton", "show", "click ResetButton", "show"]);

        Assert.Contains("tip: Click again to put every setting of this mod back to its default value: | Test Mod", output);
        // Only Count and Fly differed from their defaults, so 2 settings are put back.
        Assert.Equal("tip: Settings put back to default: 2 | Saved to test.mod.cfg", Tip(output));
        Assert.Equal("5", game.Value("test.mod", "General", "Count"));
        Assert.Equal("false", game.Value("test.mod", "Cheats", "Fly"));
    }

    [Fact]
    public void ChangeBetweenResetAllClicksOnlyArmsItAgain()
    {
        using var game = new Game(withMods: true);
        // A change made between the clicks disarms the reset. The second click therefore only arms
        // it again, and Count keeps 8; the check-all case below behaves the same.
        var output = game.Run([.. Open, "click ResetButton", "slide Count 8", "click ResetButton", "show"]);

        Assert.StartsWith("tip: Click again", Tip(output));
        Assert.Equal("8", game.Value("test.mod", "General", "Count"));

        output = game.Run([.. Open, "click ResetButton", "click Check all", "click ResetButton", "show"]);
        Assert.StartsWith("tip: Click again", Tip(output));
        Assert.Equal("true", game.Value("test.mod", "Cheats", "Fly"));
    }
}
