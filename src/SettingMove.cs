using BepInEx.Configuration;

internal static class SettingMove
{
    // Reads `from`, copies its value into `to` (when the old one was written), then drops `from`,
    // so the old setting of a renamed section or key takes no line in the settings file.
    // Disk is written once, at the end, if a line was retaken.
    internal static void Move(ConfigFile config, string oldSection, string oldKey, ConfigEntryBase to)
    {
        // Saving is turned off so that binding, copying and removing don't each rewrite the file;
        // the finally block restores the caller's setting even if a step throws.
        var saveOnSet = config.SaveOnConfigSet;
        config.SaveOnConfigSet = false;
        try
        {
            // The default is only a marker. Any other value means the old line was present in the
            // file.
            var from = config.Bind(oldSection, oldKey, "\x01", "Old place of a moved setting.");
            var moved = from.Value != "\x01";
            if (moved)
            {
                to.SetSerializedValue(from.GetSerializedValue());
            }
            config.Remove(from.Definition);
            if (moved)
            {
                config.Save();
            }
        }
        finally
        {
            config.SaveOnConfigSet = saveOnSet;
        }
    }
}
