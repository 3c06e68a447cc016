/*
 * Two BepInEx plugins for the tests: one binds a setting of every kind the page can show, the
 * other binds nothing. The third ConfigDescription argument passes mark names such as RestartGame
 * and HostDecides as tags.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Unity.IL2CPP;
using UnityEngine;

namespace ModConfigMenu.Tests;

/// <summary>
/// Flags lets Parts hold a combination; Head | Body is stored as "Head, Body".
/// </summary>
[Flags]
public enum Parts
{
    Head = 1,
    Body = 2,
    Legs = 4
}

/// <summary>
/// The declaration order gives the wrap order the arrow tests rely on: Calm, Normal, Wild.
/// </summary>
public enum Mode
{
    Calm,
    Normal,
    Wild
}

/// <summary>A mod with one setting of every kind, a section of yes/no settings and settings the host decides.</summary>
[BepInPlugin("test.mod", "Test Mod", "1.2.3")]
public class TestMod : BasePlugin
{
    public override void Load()
    {
        Config.Bind("General", "Enabled", true, new ConfigDescription("Turns the mod on.", null, "RestartGame"));
        Config.Bind("General", "Mode", Mode.Normal, "How the mod acts.");
        // An acceptable-value list makes a dropdown, and the range on Count makes values clamp to
        // 0..10.
        Config.Bind("General", "Quality", "Medium", new ConfigDescription("Picture quality.", new AcceptableValueList<string>("Low", "Medium", "High")));
        Config.Bind("General", "Count", 5, new ConfigDescription("How many.", new AcceptableValueRange<int>(0, 10)));
        // No range is bound here; the advice in the description gives the slider both its range
        // and its step.
        Config.Bind("General", "Speed", 1f, "How fast. Advised: 0.5 to 3, step 0.5");
        Config.Bind("General", "Jump", KeyCode.Space, "Jump key.");
        Config.Bind("General", "Menu", new KeyboardShortcut(KeyCode.F8), "Opens the menu.");
        Config.Bind("General", "Parts", Parts.Head | Parts.Body, "Parts shown.");
        Config.Bind("General", "Greeting", "Hello", new ConfigDescription("Said at start.", null, "ReloadSave"));
        // Six yes/no settings in one section make the Cheats grid with check all and uncheck all.
        foreach (var cheat in new[] { "Fly", "Swim", "Dig", "Glow", "Hide", "Heal" })
        {
            Config.Bind("Cheats", cheat, false, "Cheat.");
        }
        // HostDecides marks both Game settings as shared from the host over the lobby.
        Config.Bind("Game", "Difficulty", 1f, new ConfigDescription("Enemy strength.", null, "HostDecides"));
        Config.Bind("Game", "Friendly", false, new ConfigDescription("Friendly fire.", null, "HostDecides"));
    }
}

/// <summary>A mod without settings.</summary>
[BepInPlugin("test.empty", "Empty Mod", "0.1.0")]
public class EmptyMod : BasePlugin
{
    public override void Load()
    {
    }
}
