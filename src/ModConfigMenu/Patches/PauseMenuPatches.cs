using HarmonyLib;
using Sons.Gui;

namespace ModConfigMenu.Patches;

/// <summary>
/// Lets the Mods page handle the back key while it wants it, and closes the
/// page together with the pause menu.
/// </summary>
[HarmonyPatch(typeof(PauseMenu), nameof(PauseMenu.OnBack))]
public static class BackKeyPatch
{
  /// <summary>
  /// Returning false skips the pause menu's own back handling while the page has the key, so one
  /// press is not handled twice.
  /// </summary>
  public static bool Prefix() => !ModsPage.OwnsBack();
}

[HarmonyPatch(typeof(PauseMenu), nameof(PauseMenu.Close))]
public static class ClosePatch
{
  /// <summary>
  /// Runs before the pause menu closes, so the page never stays open on its own.
  /// </summary>
  public static void Prefix() => ModsPage.Close();
}
