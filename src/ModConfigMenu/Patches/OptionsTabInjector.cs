using HarmonyLib;
using Sons.Gui.Options;

namespace ModConfigMenu.Patches;

/// <summary>
/// Adds the Mods tab to the options screen, so it sits in the screen's own tab
/// bar like Video and Controls.
/// </summary>
/// <remarks>
/// A failure here is logged and swallowed: without the tab the page stays out of
/// reach, which is the same as before it existed, and no other mod is affected.
/// </remarks>
[HarmonyPatch(typeof(OptionsGuiManager), nameof(OptionsGuiManager.OnEnable))]
public static class OptionsTabInjector
{
  public static void Postfix(OptionsGuiManager __instance)
  {
    try
    {
      // Runs after the screen's own OnEnable, so the screen's tab bar already exists when the tab
      // is added.
      ModsPage.AddTab(__instance);
    }
    catch (System.Exception e)
    {
      Plugin.Logger.LogError($"Mods tab not added: {e}");
    }
  }
}
