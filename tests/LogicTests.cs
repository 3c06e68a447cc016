/*
 * Unit tests for the static helpers, each called directly with small inputs and checked against
 * worked results. The helpers cover language lookup of texts, readable names and section order,
 * slider range and step, the choice of control kind, check-grid layout, setting marks, the
 * host-share line format and per-mod translation files. The cases include null, empty, reversed,
 * duplicate and malformed input.
 */
using ModConfigMenu.Logic;

namespace ModConfigMenu.Tests;

public class TextsTests
{
    [Fact]
    public void LanguageFallsBackByRegionThenToEnglish()
    {
        // Language codes match without regard to case. Traditional and simplified Chinese give
        // different texts, so the region matters here.
        Assert.Equal("預設", Texts.Get("ZH-Hant", Texts.Default));
        Assert.Equal("默认", Texts.Get("zh-Hans", Texts.Default));
        Assert.Equal("Ligado", Texts.Get("pt-BR", Texts.On));
        // pt_BR with an underscore matches nothing and gets English, just like a null language.
        Assert.Equal("Off", Texts.Get("pt_BR", Texts.Off));
        Assert.Equal("Off", Texts.Get(null, Texts.Off));
    }

    [Fact]
    public void UnknownKeyThrows() => Assert.Throws<KeyNotFoundException>(() => Texts.Get("fr", "NoSuchText"));
}

public class NamesTests
{
    [Theory]
    [InlineData("HostCheckSeconds", "Host check seconds")]
    [InlineData("UIScale", "UI scale")]
    [InlineData("max_speed-2x", "Max speed 2x")]
    [InlineData(null, "")]
    public void ReadableSplitsWords(string key, string readable) => Assert.Equal(readable, Names.Readable(key));

    [Fact]
    public void SectionOrderPutsFirstAndLastAroundTheRest()
    {
        // Names in the first and last lists match sections without case but keep the section's own
        // spelling. Names with no section, such as Missing, are skipped. Debug is in both lists
        // and goes first. Sections in neither list keep their input order, Camera then Audio, and
        // Texts ends the list.
        var order = Names.SectionOrder(["Debug", "Camera", "general", "Texts", "Audio"], "General, Missing, Debug", "Debug, Texts");
        Assert.Equal(["general", "Debug", "Camera", "Audio", "Texts"], order);
    }
}

public class SliderRangeTests
{
    [Fact]
    public void StepIsAdvisedElseRoundElseWhole()
    {
        // An advised step is used as written. Without advice, span divided by the fourth argument
        // is raised to a round step: 100/8 = 12.5 gives 20, while 1/20 = 0.05 stays. A
        // whole-number slider gets at least 1 (4/20 = 0.2 gives 1), and an empty span gives 1.
        Assert.Equal(8, SliderRange.Step("Advised: 16 to 48, step 8", 16, 48, 20, false));
        Assert.Equal(20, SliderRange.Step("", 0, 100, 8, false));
        Assert.Equal(0.05, SliderRange.Step(null, 0, 1, 20, false), 10);
        Assert.Equal(1, SliderRange.Step(null, 0, 4, 20, true));
        Assert.Equal(1, SliderRange.Step(null, 5, 5, 20, false));
    }

    [Fact]
    public void SnapLandsOnTheGridInsideTheRange()
    {
        // Values snap to the nearest step (0.29 gives 0.3) and are then held inside the range: 12
        // gives 10 and -9 gives -5.
        Assert.Equal(0.3, SliderRange.Snap(0.29, 0.1, 0, 1));
        Assert.Equal(10, SliderRange.Snap(12, 5, 0, 10));
        Assert.Equal(-5, SliderRange.Snap(-9, 5, -5, 10));
    }

    [Fact]
    public void AdvisedRangeIsFoundAnywhereAndSwapped()
    {
        // "advised:" is found in lower case after other text, and reversed ends are swapped. Equal
        // ends count as no advice.
        Assert.True(SliderRange.Advised("Speed. advised: 3.5 to -1.5", out var min, out var max));
        Assert.Equal((-1.5, 3.5), (min, max));
        Assert.False(SliderRange.Advised("Advised: 2 to 2", out _, out _));
        Assert.False(SliderRange.Advised("No advice", out _, out _));
    }

    [Fact]
    public void PickTakesHardRangeThenAdvisedThenDefaultAndHoldsTheValue()
    {
        // A valid hard range wins over the advice.
        Assert.Equal((0, 10), SliderRange.Pick("Advised: 1 to 5", 0, 10, 3, 4, 2));
        // A reversed hard range, 10 to 0, is not used. The advice supplies 1..5, and the top is
        // widened to 10 to hold the value.
        Assert.Equal((1, 10), SliderRange.Pick("Advised: 1 to 5", 10, 0, 3, 4, 10));
        Assert.Equal((1, 5), SliderRange.Pick("Advised: 1 to 5", null, 10, 3, 4, 2));
        // With neither a hard range nor advice, the range comes from the fourth and fifth
        // arguments. It still widens to hold the value (30 gives 0..30), while NaN widens nothing.
        Assert.Equal((0, 4), SliderRange.Pick("", null, null, 0, 4, double.NaN));
        Assert.Equal((-12, 0), SliderRange.Pick("", null, null, -3, 4, -1));
        Assert.Equal((0, 1), SliderRange.Pick("", null, null, 2, 0, 0.5));
        Assert.Equal((0, 30), SliderRange.Pick("", null, null, 2, 4, 30));
    }
}

public class ControlsTests
{
    [Fact]
    public void PickFollowsTheOrderBoolKeyChoiceNumberText()
    {
        // The first true flag wins, in the order toggle, key, choice, slider; if none is true the
        // control is text.
        Assert.Equal(ControlKind.Toggle, Controls.Pick(true, true, true, true));
        Assert.Equal(ControlKind.Key, Controls.Pick(false, true, true, true));
        Assert.Equal(ControlKind.Choice, Controls.Pick(false, false, true, true));
        Assert.Equal(ControlKind.Slider, Controls.Pick(false, false, false, true));
        Assert.Equal(ControlKind.Text, Controls.Pick(false, false, false, false));
    }

    [Fact]
    public void KeyTextPutsTheKeyBeforeItsModifiers()
    {
        // The key comes first, then the modifiers in the order given. Null modifiers give the key
        // alone.
        Assert.Equal("F8 + LeftControl + LeftShift", Controls.KeyText("F8", ["LeftControl", "LeftShift"]));
        Assert.Equal("F8", Controls.KeyText("F8", null));
    }

    [Fact]
    public void StepWrapsBothWays()
    {
        // Steps wrap within the count: 0-1 in 3 gives 2, 2+1 gives 0, and 0-5 gives 1. A count of
        // 0 gives 0.
        Assert.Equal(2, Controls.Step(0, -1, 3));
        Assert.Equal(0, Controls.Step(2, 1, 3));
        Assert.Equal(1, Controls.Step(0, -5, 3));
        Assert.Equal(0, Controls.Step(4, 1, 0));
    }
}

public class CheckGridTests
{
    [Fact]
    public void UseNeedsOnlyYesNoAndEnoughOfThem()
    {
        // A grid needs every setting to be yes/no and at least the minimum count. A minimum of 0
        // turns the grid off even with ten settings.
        Assert.True(CheckGrid.Use(6, true, 6));
        Assert.False(CheckGrid.Use(5, true, 6));
        Assert.False(CheckGrid.Use(10, false, 6));
        Assert.False(CheckGrid.Use(10, true, 0));
    }

    [Fact]
    public void LinesKeepTheOrderInRowsOfColumns()
    {
        // Items are cut into rows of the column count in order, so the last row may be short. Zero
        // columns gives one item per row.
        Assert.Equal([[1, 2, 3], [4, 5, 6], [7]], CheckGrid.Lines([1, 2, 3, 4, 5, 6, 7], 3));
        Assert.Equal([[1], [2]], CheckGrid.Lines([1, 2], 0));
    }
}

public class MarksTests
{
    [Fact]
    public void ReadTakesDefinedNamesOnly()
    {
        // Only input naming a single defined mark counts: a name (trimmed, without case) or a
        // defined value. Unknown names, the comma list and the combined value "3" add nothing.
        // Null gives None.
        Assert.Equal(Mark.RestartGame | Mark.HostDecides, Marks.Read(["  restartgame ", 4, "HostDecides", "Unknown", "3", "RestartGame, ReloadSave"]));
        Assert.Equal(Mark.ReloadSave, Marks.Read(["2"]));
        Assert.Equal(Mark.None, Marks.Read(null));
    }
}

public class HostShareTests
{
    [Fact]
    public void EncodeAndDecodeRoundTripEscapedValues()
    {
        // Tabs, newlines, backslashes and carriage returns in a value survive the round trip, and
        // null comes back as an empty string.
        var settings = new[] { ("mod.a", "Speed", "1.5"), ("mod.a", "Name", "a\tb\nc\\n\r") , ("mod.b", "Empty", null) };
        var decoded = HostShare.Decode(HostShare.Encode(settings));
        Assert.Equal("a\tb\nc\\n\r", decoded[("mod.a", "Name")]);
        Assert.Equal("1.5", decoded[("mod.a", "Speed")]);
        Assert.Equal("", decoded[("mod.b", "Empty")]);
    }

    [Fact]
    public void DecodeSkipsBrokenLinesAndKeepsTheLastDuplicate()
    {
        // Each line is mod, key and value split by tabs. A line is skipped if it lacks a field,
        // has an extra field, or has an empty mod or key. A later duplicate overwrites an earlier
        // one, and a trailing lone backslash is kept. So only (m,k)=5 and (m,end) remain.
        var decoded = HostShare.Decode("m\tk\t1\nm\tk\nm\tk\t2\tx\n\tk\t3\nm\t\t4\nm\tk\t5\nm\tend\tx\\");
        Assert.Equal(2, decoded.Count);
        Assert.Equal("5", decoded[("m", "k")]);
        Assert.Equal("x\\", decoded[("m", "end")]);
        Assert.Empty(HostShare.Decode(null));
    }
}

public class ModTranslationsTests
{
    /// <summary>
    /// The parser accepts comments and trailing commas, and language keys are matched without case
    /// ("FR"). A language whose value is not an object, like "de", is ignored.
    /// </summary>
    private static readonly ModTranslations Tr = ModTranslations.Parse("""
        {
          // comments and trailing commas are allowed
          "en": { "Description": "English", "Sections": { "General": "General" },
                  "Settings": { "General": { "Speed": { "Name": "Speed", "Description": "How fast" } } } },
          "FR": { "Description": "Français", "Settings": { "General": { "Speed": { "Name": "" } } } },
          "fr-CA": { "Sections": { "General": "Général (CA)" } },
          "de": "not an object",
        }
        """);

    [Fact]
    public void LanguageThenWithoutRegionThenEnglish()
    {
        // Lookup tries the exact language, then the language without its region, then English. An
        // empty name, as in FR's Speed, counts as missing. A null language uses English, and a
        // missing setting gives null.
        Assert.Equal("Général (CA)", Tr.Section("fr-CA", "General"));
        Assert.Equal("Français", Tr.ModDescription("fr-CA"));
        Assert.Equal("English", Tr.ModDescription("de"));
        Assert.Equal("Speed", Tr.SettingName("fr", "General", "Speed"));
        Assert.Equal("How fast", Tr.SettingDescription(null, "General", "Speed"));
        Assert.Null(Tr.SettingName("en", "General", "Missing"));
    }

    [Fact]
    public void EmptyOrOtherJsonGivesNoTexts()
    {
        // Whitespace or a JSON array yields no texts, while malformed JSON throws.
        Assert.Null(ModTranslations.Parse("  ").ModDescription("en"));
        Assert.Null(ModTranslations.Parse("[1, 2]").ModDescription("en"));
        Assert.ThrowsAny<System.Text.Json.JsonException>(() => ModTranslations.Parse("{ broken"));
    }
}
