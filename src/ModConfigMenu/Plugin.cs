/*
 * Registers the mod as a BepInEx plugin for an IL2CPP game and binds every setting in Load,
 * keeping each entry in a static field that the rest of the mod reads directly. Load runs in a
 * fixed order. The logger is set first, then the self-checks run. Next come the bindings and the
 * guards on two integers, then the shared log is started. An older TabText and an older key are
 * then cleared out and the file is saved. Only after that is the change hook attached, the IL2CPP
 * types registered, the patches applied and the sync component added. Text turns an empty text
 * setting into a built-in text for the game's current locale.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using BepInEx.Unity.IL2CPP;
using HarmonyLib;
using Il2CppInterop.Runtime.Injection;
using ModConfigMenu.Logic;
using ModConfigMenu.Patches;
using UnityEngine.Localization.Settings;

namespace ModConfigMenu;

[BepInPlugin("galteno.sotf.modconfigmenu", "ModConfigMenu", Version)]
public class Plugin : BasePlugin
{
    /// <summary>
    /// Used both in the plugin attribute and in the loading log line, so the two always agree.
    /// </summary>
    internal const string Version = "0.4.9";
    /// <summary>
    /// Null until Load assigns it. Refuse and the shared log write through it, so they must not run
    /// before that point.
    /// </summary>
    internal static ManualLogSource Logger;

    // Debug
    internal static ConfigEntry<bool> FullLogging;

    // General
    internal static ConfigEntry<string> TabText;
    internal static ConfigEntry<int> TabPosition;

    // Texts
    internal static ConfigEntry<string> DefaultText;
    internal static ConfigEntry<string> PressKeyText;
    internal static ConfigEntry<string> OnText;
    internal static ConfigEntry<string> OffText;
    internal static ConfigEntry<string> NoSettingsText;
    internal static ConfigEntry<string> SavedText;
    internal static ConfigEntry<string> InvalidText;
    internal static ConfigEntry<string> SearchText;
    internal static ConfigEntry<string> NoMatchText;
    internal static ConfigEntry<string> ResetAllText;
    internal static ConfigEntry<string> ConfirmResetAllText;
    internal static ConfigEntry<string> ResetDoneText;
    internal static ConfigEntry<string> SelectedMark;
    internal static ConfigEntry<string> ModifiedMark;
    internal static ConfigEntry<string> ExpandedMark;
    internal static ConfigEntry<string> CollapsedMark;
    internal static ConfigEntry<string> FirstSections;
    internal static ConfigEntry<string> LastSections;
    internal static ConfigEntry<string> CheckedMark;
    internal static ConfigEntry<string> UncheckedMark;
    internal static ConfigEntry<string> CheckAllText;
    internal static ConfigEntry<string> UncheckAllText;
    internal static ConfigEntry<string> SettingsChangedText;
    internal static ConfigEntry<string> RestartGameText;
    internal static ConfigEntry<string> ReloadSaveText;
    internal static ConfigEntry<string> HostSetText;
    internal static ConfigEntry<string> RestartGameTipText;
    internal static ConfigEntry<string> ReloadSaveTipText;
    internal static ConfigEntry<string> HostDecidesTipText;
    internal static ConfigEntry<string> HostSetTipText;

    // Layout
    internal static ConfigEntry<float> ModListWidth;
    internal static ConfigEntry<float> ColumnGap;
    internal static ConfigEntry<float> GreyedOpacity;
    internal static ConfigEntry<bool> ReadableNames;
    internal static ConfigEntry<bool> ShowVersions;
    /// <summary>
    /// An enum setting with two choices, Greyed and Hidden, as its description below explains.
    /// </summary>
    internal static ConfigEntry<NoSettingsMods> ModsWithoutSettings;
    internal static ConfigEntry<int> CollapseSectionsOver;
    internal static ConfigEntry<int> SliderDecimals;
    internal static ConfigEntry<int> SliderSteps;
    internal static ConfigEntry<float> SliderTimesDefault;
    internal static ConfigEntry<bool> SliderNotches;
    internal static ConfigEntry<int> CheckGridFrom;
    internal static ConfigEntry<int> CheckGridColumns;

    /// <summary>
    /// Appended to the description of each text setting whose empty value means automatic. Text at
    /// the end of this class carries out that rule.
    /// </summary>
    private const string Automatic = "Empty = automatic, in the game's language.";

    /// <summary>
    /// Guards an integer setting against values that make no sense. A value is refused when
    /// `breaks` returns true for it, and `why` is the reason written in the log.
    /// </summary>
    private static void Refuse(ConfigEntry<int> e, System.Func<int, bool> breaks, string why)
    {
        // This local check is shared by the first test and the change handler, so both apply the
        // same rule.
        void Check()
        {
            if (breaks(e.Value))
            {
                // For example, SliderDecimals set to 20 logs "[Layout] SliderDecimals = 20 refused
                // (...); back to 2.".
                Logger.LogWarning($"[{e.Definition.Section}] {e.Definition.Key} = {e.Value} refused ({why}); back to {e.DefaultValue}.");
                // DefaultValue is a boxed object, so it is cast back to int. Setting Value here
                // fires SettingChanged again and re-enters Check. This stops only because the
                // default itself passes `breaks`.
                e.Value = (int)e.DefaultValue;
            }
        }
        // Catches a bad value already read from the file when the entry was bound.
        Check();
        // Catches later edits, whether made from the menu or by reloading the file.
        e.SettingChanged += (_, _) => Check();
    }

    // Multiplayer
    internal static ConfigEntry<bool> HostDecides;
    /// <summary>
    /// A period in seconds. It is filed under Performance, even though the field sits with the
    /// Multiplayer fields.
    /// </summary>
    internal static ConfigEntry<float> HostCheckSeconds;

    public override void Load()
    {
        // Log comes from BasePlugin. It is copied first so that every later step can write through
        // Logger.
        Logger = Log;
        // The three self-checks run once Logger is set and before any setting exists.
        Texts.SelfCheck();
        Controls.SelfCheck();
        Names.SelfCheck();
        // Bind returns the value from the settings file when the key is present, otherwise the
        // default given here (-1).
        TabPosition = Config.Bind("General", "TabPosition", -1,
            "Place of the Mods tab in the game's Settings screen tab bar, counted from 0 at the left. "
            + "-1 = after the last game tab. Advised: -1 to 20.");
        ModListWidth = Config.Bind("Layout", "ModListWidth", 0.3f,
            "Share of the page width taken by the mod list on the left. "
            + "Advised: 0.1 to 0.6.");
        ColumnGap = Config.Bind("Layout", "ColumnGap", 40f,
            "Space between the mod list and the settings, in pixels. "
            + "Advised: 0 to 300.");
        ReadableNames = Config.Bind("Layout", "ReadableNames", true,
            "True = setting names shown as words (\"EnemiesFrozen\" -> \"Enemies frozen\"). "
            + "False = names exactly as in the settings file.");
        ModsWithoutSettings = Config.Bind("Layout", "ModsWithoutSettings", NoSettingsMods.Greyed,
            "Mods that have no setting. Greyed = listed in grey, with their description and "
            + "\"no settings\". Hidden = left out of the list. Default: Greyed.");
        GreyedOpacity = Config.Bind("Layout", "GreyedOpacity", 0.5f,
            "Opacity of a greyed mod's name in the list: 0 = invisible, 1 = like the others. "
            + "Advised: 0.2 to 0.8.");
        ShowVersions = Config.Bind("Layout", "ShowVersions", true,
            "True = each mod's version is shown after its name in the mod list.");
        // Per its description, a section with 13 settings starts folded at the default of 12, and
        // 0 turns folding off.
        CollapseSectionsOver = Config.Bind("Layout", "CollapseSectionsOver", 12,
            "Sections with more settings than this start folded (click the title to unfold). "
            + "0 = never folded. Advised: 0 to 1000.");
        // Takes a comma-separated list of section names, with LastSections working the same way.
        FirstSections = Config.Bind("Layout", "FirstSections", "General",
            "Sections shown first, in this order, separated by commas; the others follow in the mod's own order.");
        LastSections = Config.Bind("Layout", "LastSections", "Texts,Multiplayer,Performance,Debug",
            "Sections shown last, in this order, separated by commas (after the mod's own sections).");
        SliderDecimals = Config.Bind("Layout", "SliderDecimals", 2,
            "Decimals kept when a slider sets a decimal number. Advised: 0 to 6.");
        SliderSteps = Config.Bind("Layout", "SliderSteps", 20,
            "About how many steps (notches) a slider has from one end to the other, when its "
            + "mod gives no step of its own; also the keyboard and gamepad steps. Advised: 2 to 1000.");
        SliderNotches = Config.Bind("Layout", "SliderNotches", true,
            "True = sliders move in round notches (the mod's own step, else about SliderSteps of "
            + "them), so dragging never sets an odd decimal; the field beside a slider still takes "
            + "any value you type. False = sliders move freely, rounded to SliderDecimals.");
        SliderTimesDefault = Config.Bind("Layout", "SliderTimesDefault", 4f,
            "A number whose mod gives no advised range gets a slider from 0 to this many times its "
            + "default value (a default of 0 counts as 1). The field beside the slider takes any "
            + "value, and a value outside the slider stretches it. Advised: 2 to 10.");
        CheckGridFrom = Config.Bind("Layout", "CheckGridFrom", 6,
            "A section made only of yes/no settings, with at least this many, is shown as a grid "
            + "of check boxes with Check all / Uncheck all. 0 = never. Advised: 3 to 20.");
        CheckGridColumns = Config.Bind("Layout", "CheckGridColumns", 3,
            "Check boxes per line in such a grid. Advised: 2 to 5.");
        // Zero-sense values are refused back to their default, here and at each change of the
        // setting, with a log line. At 16 and up, .NET's
        // round-trip format writes every digit of a double, so one slider tick is wider than a
        // notch and dragging sets odd decimals.
        Refuse(SliderDecimals, n => n < 0 || n > 15, "a number can only be rounded to 0 to 15 decimals");
        // Example: 0 is set back to 20, since a slider cannot run in zero steps.
        Refuse(SliderSteps, n => n < 1, "a slider needs at least one step");
        // Bound under Texts before the move below, which can copy an older value into this entry.
        TabText = Config.Bind("Texts", "TabText", "",
            "Text of the Mods tab in the game's Settings screen (pause menu and title screen). "
            + Automatic);
        DefaultText = Config.Bind("Texts", "DefaultText", "",
            "Text of the button that puts a setting back to its default value. "
            + Automatic);
        PressKeyText = Config.Bind("Texts", "PressKeyText", "",
            "Shown while waiting for the new key of a key setting. "
            + Automatic);
        OnText = Config.Bind("Texts", "OnText", "",
            "Shown for a yes/no setting that is on. "
            + Automatic);
        OffText = Config.Bind("Texts", "OffText", "",
            "Shown for a yes/no setting that is off. "
            + Automatic);
        NoSettingsText = Config.Bind("Texts", "NoSettingsText", "",
            "Shown for a mod that has no settings. "
            + Automatic);
        SavedText = Config.Bind("Texts", "SavedText", "",
            "Shown after a change, followed by the settings file name. "
            + Automatic);
        InvalidText = Config.Bind("Texts", "InvalidText", "",
            "Shown when typed text does not fit the setting. "
            + Automatic);
        SearchText = Config.Bind("Texts", "SearchText", "",
            "Label of the search field above the settings. " + Automatic);
        NoMatchText = Config.Bind("Texts", "NoMatchText", "",
            "Shown when no setting matches the search. " + Automatic);
        // Unlike the other texts, an empty value here is described as falling back to the game's
        // own Reset text rather than to the built-in texts.
        ResetAllText = Config.Bind("Texts", "ResetAllText", "",
            "Button that puts every setting of the shown mod back to default. "
            + "Empty = the game's own Reset text.");
        ConfirmResetAllText = Config.Bind("Texts", "ConfirmResetAllText", "",
            "Asked after a first click on the reset-all button, followed by the mod's name. "
            + Automatic);
        ResetDoneText = Config.Bind("Texts", "ResetDoneText", "",
            "Shown after a reset-all, followed by how many settings changed. "
            + Automatic);
        // The marks have visible defaults, whereas the texts above default to empty.
        SelectedMark = Config.Bind("Texts", "SelectedMark", "> ",
            "Put before the name of the mod whose settings are shown.");
        ModifiedMark = Config.Bind("Texts", "ModifiedMark", "* ",
            "Put before the name of a setting that is not at its default value, "
            + "and before its section and its mod. Empty = no mark.");
        ExpandedMark = Config.Bind("Texts", "ExpandedMark", "[-] ",
            "Put before the title of an unfolded section.");
        CollapsedMark = Config.Bind("Texts", "CollapsedMark", "[+] ",
            "Put before the title of a folded section.");
        CheckedMark = Config.Bind("Texts", "CheckedMark", "[X] ",
            "Put before the name of a checked box in a grid of check boxes.");
        UncheckedMark = Config.Bind("Texts", "UncheckedMark", "[   ] ",
            "Put before the name of an unchecked box in a grid of check boxes.");
        CheckAllText = Config.Bind("Texts", "CheckAllText", "",
            "Button that checks every box of a grid. " + Automatic);
        UncheckAllText = Config.Bind("Texts", "UncheckAllText", "",
            "Button that unchecks every box of a grid. " + Automatic);
        SettingsChangedText = Config.Bind("Texts", "SettingsChangedText", "",
            "Shown after Check all / Uncheck all, followed by how many settings changed. "
            + Automatic);
        RestartGameText = Config.Bind("Texts", "RestartGameText", "",
            "Put after the name of a setting that takes effect only after restarting the game. "
            + Automatic);
        ReloadSaveText = Config.Bind("Texts", "ReloadSaveText", "",
            "Put after the name of a setting that takes effect only when a save is loaded. "
            + Automatic);
        HostSetText = Config.Bind("Texts", "HostSetText", "",
            "Put after the name of a setting whose value the multiplayer host chose. "
            + Automatic);
        RestartGameTipText = Config.Bind("Texts", "RestartGameTipText", "",
            "Added to the description of a setting that takes effect only after restarting the game. "
            + Automatic);
        ReloadSaveTipText = Config.Bind("Texts", "ReloadSaveTipText", "",
            "Added to the description of a setting that takes effect only when a save is loaded. "
            + Automatic);
        HostDecidesTipText = Config.Bind("Texts", "HostDecidesTipText", "",
            "Added to the description of a game setting (the host's value applies in multiplayer). "
            + Automatic);
        HostSetTipText = Config.Bind("Texts", "HostSetTipText", "",
            "Added to the description of a setting whose value the multiplayer host chose. "
            + Automatic);
        HostDecides = Config.Bind("Multiplayer", "HostDecides", true,
            "Game settings (marked by each mod). Host: yours are sent to guests who have Mod Config Menu. "
            + "Guest: the host's are used while you are in its game, shown greyed; yours come back when you leave. "
            + "False = neither. Default: true.");
        HostCheckSeconds = Config.Bind("Performance", "HostCheckSeconds", 2f,
            "How often, in seconds, the host's game settings are sent (host) or read (guest) in multiplayer. "
            + "Advised: 1 to 10.");
        // ModLog reads this entry's value for Trace and Changed.
        FullLogging = Config.Bind("Debug", "FullLogging", false,
            "True = the BepInEx log gets every step useful to diagnose a problem (decisions, values "
            + "read, object aimed at, failures with their cause). False = only loading, version and errors.");

        // Must come after FullLogging is bound. Trace and Changed read the switch's value, so
        // calling them before Init would fail on a null entry.
        BelneTro.SotfCommon.ModLog.Init(Logger, FullLogging);
        // Example: a file that still holds [General] TabText = Mods gets "Mods" in [Texts]
        // TabText, and the General line is dropped.
        SettingMove.Move(Config, "General", "TabText", TabText);
        // Binding the old key and removing its definition takes it out of the config's entries, so
        // the Save below writes the file without it.
        Config.Remove(Config.Bind("Layout", "HideModsWithoutSettings", true, "Removed in 0.4.0.").Definition);
        // Writes the whole file once, so new keys appear with their descriptions and the cleared
        // keys are gone.
        Config.Save();
        // Attached after all binding and the move, so values set during Load do not call ModsPage.
        // Later changes to any entry do, including resets made by Refuse.
        Config.SettingChanged += (_, _) => ModsPage.OwnSettingChanged();

        // Both injected types must be registered with the IL2CPP runtime before the patches run
        // and before the AddComponent call below creates one of them.
        ClassInjector.RegisterTypeInIl2Cpp<PageDriver>();
        ClassInjector.RegisterTypeInIl2Cpp<HostSyncDriver>();
        // Applies every Harmony patch class in this assembly, under this plugin's id.
        new Harmony("galteno.sotf.modconfigmenu").PatchAll();
        // Needs the HostSyncDriver registration two lines above.
        AddComponent<HostSyncDriver>();

        Logger.LogInfo($"ModConfigMenu {Version} loaded");
    }

    // Empty = automatic, in the game's language; otherwise the text is used as written.
    internal static string LocaleCode =>
        LocalizationSettings.SelectedLocale?.Identifier.Code;

    /// <summary>
    /// A null or empty setting falls back to Texts.Get with the current locale code, which is
    /// itself null when no locale is selected. Example: OnText left empty gives the built-in text
    /// for the current locale, while OnText = "Yes" gives "Yes".
    /// </summary>
    internal static string Text(ConfigEntry<string> setting, string key) =>
        string.IsNullOrEmpty(setting?.Value) ? Texts.Get(LocaleCode, key) : setting.Value;
}
