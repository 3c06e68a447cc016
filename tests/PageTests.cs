/*
 * Tests the Mods tab and page inside the game's settings screen: where the tab sits and what it is
 * called, how the page replaces the options screen and how to leave it. They also check the mod
 * list and section layout, tips under hover and keyboard highlight, the menu's own settings, text
 * languages and full logging. Each test seeds config files with WriteConfig when needed and reads
 * printed screens.
 */
namespace ModConfigMenu.Tests;

/// <summary>Jobs 2, 3, 4, 5, 15, 16, 17, 18 and 21: the tab, the page, its lists, tips, leaving, own settings, languages, logging.</summary>
public class PageTests
{
    private static readonly string[] Open = ["settings", "click ModConfigMenu_Tab"];

    [Fact]
    public void ModsTabComesOnceAfterTheLastGameTab()
    {
        using var game = new Game();
        var screen = Game.LastScreen(game.Run("settings", "close", "settings", "show"));

        // After TitlePanel, the lines that are not Text lines are the tab objects. The Mods tab
        // follows Controls only once, even though settings is opened twice.
        var tabs = screen.SkipWhile(l => l != "TitlePanel").Skip(1).Where(l => !l.StartsWith("Text")).Take(5).ToList();
        Assert.Equal(["Gameplay", "Video", "Controls", "ModConfigMenu_Tab", "Divider"], tabs);
        Assert.Contains("Text \"Mods\"", screen);
    }

    [Fact]
    public void TabPositionAndTabTextPlaceAndNameTheTab()
    {
        using var game = new Game();
        // TabPosition 0 puts the tab first, and TabText renames it.
        game.WriteConfig("galteno.sotf.modconfigmenu", "[General]\nTabPosition = 0\n[Texts]\nTabText = Extras\n");
        var screen = Game.LastScreen(game.Run("settings", "show"));

        Assert.Equal("ModConfigMenu_Tab", screen[screen.IndexOf("TitlePanel") + 1]);
        Assert.Equal("Text \"Extras\"", screen[screen.IndexOf("TitlePanel") + 2]);
    }

    [Fact]
    public void PageReplacesTheScreenAndItsTabsAndBackLeadToTheGame()
    {
        using var game = new Game(withMods: true);
        // The page replaces the options screen, clicking a game tab brings the options screen
        // back, and Back leads to the pause panel.
        var output = game.Run([.. Open, "show", "click Video", "show", "click ModConfigMenu_Tab", "click BackButton", "show"]);
        var screens = output.Split("Canvas\n");

        Assert.Contains("ModConfigMenu_Page", screens[1]);
        Assert.DoesNotContain("OptionsScreen", screens[1]);
        Assert.Contains("ModConfigMenu_Search", screens[1]);
        Assert.DoesNotContain("JumpRow", screens[1]);
        Assert.Contains("OptionsScreen", screens[2]);
        Assert.Contains("VideoPage", screens[2]);
        Assert.DoesNotContain("ModConfigMenu_Page", screens[2]);
        Assert.Contains("PausePanel", screens[3]);
        Assert.DoesNotContain("OptionsScreen", screens[3]);
        Assert.DoesNotContain("ModConfigMenu_Page", screens[3]);
    }

    [Fact]
    public void ModListShowsEveryModWithVersionMarksAndTip()
    {
        using var game = new Game(withMods: true);
        // Count 7 differs from its default, which gives the test mod its asterisk. The empty mod
        // is greyed because it has no settings, and screen[^2] is the tip line.
        game.WriteConfig("test.mod", "[General]\nCount = 7\n");
        var screen = Game.LastScreen(game.Run([.. Open, "click test.mod", "hover test.empty", "show"]));

        Assert.Contains("Label \"Empty Mod 0.1.0\" greyed 0.5", screen);
        Assert.Contains("Label \"ModConfigMenu 0.4.9\"", screen);
        Assert.Contains("Label \"> * Test Mod 1.2.3\"", screen);
        Assert.Equal("tip: Empty Mod 0.1.0 | test.empty | A mod for the tests. | This mod has no settings", screen[^2]);
    }

    [Fact]
    public void HiddenModsWithoutSettingsAndNoVersionsLeaveTheListShorter()
    {
        using var game = new Game(withMods: true);
        // Hidden drops mods that have no settings, and ShowVersions false drops the version from
        // the labels.
        game.WriteConfig("galteno.sotf.modconfigmenu", "[Layout]\nModsWithoutSettings = Hidden\nShowVersions = false\n");
        var screen = Game.LastScreen(game.Run([.. Open, "show"]));

        Assert.DoesNotContain("test.empty", screen);
        Assert.Contains("Label \"> * ModConfigMenu\"", screen);
        Assert.Contains("Label \"Test Mod\"", screen);
    }

    [Fact]
    public void SettingsShowInSectionOrderWithNamesMarksFoldingAndSuffixes()
    {
        using var game = new Game(withMods: true);
        // Game is moved first and Cheats last. General has nine settings, more than 7, so it
        // starts folded; Game's two and Cheats' six stay open. Each click on the General title
        // toggles it.
        game.WriteConfig("galteno.sotf.modconfigmenu", "[Layout]\nFirstSections = Game\nLastSections = Cheats\nCollapseSectionsOver = 7\n");
        game.WriteConfig("test.mod", "[General]\nMode = Wild\n");
        var output = game.Run([.. Open, "click test.mod", "show", "click General", "show", "click General", "show"]);
        var screens = output.Split("Canvas\n");

        var titles = Game.LastScreen("Canvas\n" + screens[1]).Where(l => l.StartsWith("Title \"[")).ToList();
        Assert.Equal(["Title \"[-] Game\"", "Title \"[+] * General\"", "Title \"[-] Cheats\""], titles);
        Assert.DoesNotContain("Enabled", screens[1]);
        Assert.Contains("Label \"Enabled (restart the game)\"", screens[2]);
        Assert.Contains("Label \"* Mode\"", screens[2]);
        Assert.Contains("Label \"Greeting (reload the save)\"", screens[2]);
        Assert.Contains("Title \"[-] * General\"", screens[2]);
        Assert.DoesNotContain("Enabled", screens[3]);
    }

    [Fact]
    public void NamesAreTranslatedElseReadableElseAsWritten()
    {
        using var game = new Game(withMods: true);
        // With readable names off, an untranslated name stays as written (Greeting). Under fr-CA
        // the translated names and French suffixes appear. A second game with defaults shows
        // readable names such as "Tab position".
        game.WriteConfig("galteno.sotf.modconfigmenu", "[Layout]\nReadableNames = false\n");
        var screen = Game.LastScreen(game.Run(["locale fr-CA", .. Open, "click test.mod", "show"]));

        Assert.Contains("Title \"[-] Général\"", screen);
        Assert.Contains("Label \"Activé (relancer le jeu)\"", screen);
        Assert.Contains("Label \"Greeting (recharger la partie)\"", screen);
        Assert.Contains("Text \"Défaut\"", screen);
        Assert.Equal("tip: Test Mod 1.2.3 | test.mod | Un mod pour les tests.", screen[^2]);

        using var readable = new Game();
        Assert.Contains("Label \"Tab position\"", Game.LastScreen(readable.Run([.. Open, "show"])));
    }

    [Fact]
    public void TipsFollowTheMouseAndTheHighlight()
    {
        using var game = new Game(withMods: true);
        // Arrow keys move the highlight and the tip follows it; a later hover or select takes the
        // tip over.
        var output = game.Run([.. Open, "click test.mod", "key DownArrow", "key DownArrow", "show", "hover Speed", "show", "select Fly", "show"]);
        var screens = output.Split("Canvas\n").Skip(1).Select(s => Game.LastScreen("Canvas\n" + s)).ToList();

        Assert.Contains("test.empty highlighted", screens[0]);
        Assert.Equal("tip: Empty Mod 0.1.0 | test.empty | A mod for the tests. | This mod has no settings", screens[0][^2]);
        Assert.Equal("tip: How fast. Advised: 0.5 to 3, step 0.5 | Default: 1", screens[1][^2]);
        Assert.Equal("tip: Cheat. | Default: false", screens[2][^2]);
    }

    [Fact]
    public void EscapeLeavesThePageButNotThePauseMenu()
    {
        using var game = new Game();
        // Escape leaves only the page and lands on the pause panel.
        var screen = Game.LastScreen(game.Run([.. Open, "key Escape", "show"]));

        Assert.Contains("PausePanel", screen);
        Assert.DoesNotContain("ModConfigMenu_Page", screen);
    }

    [Fact]
    public void ClosingThePauseMenuClosesThePage()
    {
        using var game = new Game();
        // Reopening settings after closing the pause menu shows the options screen, not the page.
        var screen = Game.LastScreen(game.Run([.. Open, "close", "settings", "show"]));

        Assert.Contains("OptionsScreen", screen);
        Assert.DoesNotContain("ModConfigMenu_Page", screen);
    }

    [Fact]
    public void OwnSettingChangedOnThePageAppliesAtOnce()
    {
        using var game = new Game(withMods: true);
        // The menu's own setting takes effect on the open page: the empty mod disappears at once.
        var screen = Game.LastScreen(game.Run([.. Open, "click galteno.sotf.modconfigmenu", "click Layout", "choose ModsWithoutSettings 1", "show"]));

        Assert.DoesNotContain("test.empty", screen);
        Assert.Equal("Hidden", game.Value("galteno.sotf.modconfigmenu", "Layout", "ModsWithoutSettings"));
    }

    [Fact]
    public void TextsFollowTheGameLanguageUnlessSet()
    {
        using var game = new Game();
        game.WriteConfig("galteno.sotf.modconfigmenu", "[Texts]\nDefaultText = Back to default\n");
        // "RU" is matched without case. A DefaultText set in the config overrides the language,
        // and the unknown xx-YY falls back to English.
        var output = game.Run(["locale RU", .. Open, "show", "close", "locale xx-YY", .. Open, "show"]);
        var screens = output.Split("Canvas\n");

        Assert.Contains("Text \"Моды\"", screens[1]);
        Assert.Contains("Label \"Поиск\"", screens[1]);
        Assert.Contains("Text \"Back to default\"", screens[1]);
        Assert.Contains("Text \"Mods\"", screens[2]);
        Assert.Contains("Label \"Search\"", screens[2]);
    }

    [Fact]
    public void FullLoggingWritesTheTracedSteps()
    {
        using var quiet = new Game();
        // Without FullLogging the traced steps are not written.
        Assert.DoesNotContain("Mods tab added", quiet.Run(Open));

        using var game = new Game();
        game.WriteConfig("galteno.sotf.modconfigmenu", "[Debug]\nFullLogging = true\n");
        var log = game.Run(Open);
        Assert.Contains("Mods tab added to the Settings screen after 'Controls'", log);
        Assert.Contains("[Info:ModConfigMenu] Layout: page", log);
    }
}
