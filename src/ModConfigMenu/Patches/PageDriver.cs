using UnityEngine;

namespace ModConfigMenu.Patches;

/// <summary>
/// Drives the Mods page once per frame. A failure is logged and stops the
/// driver.
/// </summary>
public class PageDriver : MonoBehaviour
{
    /// <summary>
    /// Unity creates this component through the pointer form, so the constructor has to stay.
    /// </summary>
    public PageDriver(nint ptr) : base(ptr)
    {
    }

    private void Update()
    {
        try
        {
            ModsPage.Tick();
        }
        catch (System.Exception e)
        {
            Plugin.Logger.LogError($"Mods page update failed: {e}");
            // Turning the component off stops any further Update calls, so one failure is logged
            // once and not every frame.
            enabled = false;
        }
    }
}
