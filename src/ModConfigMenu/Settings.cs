using System.Globalization;
using System.Text.Json;
using BelneTro.SotfCommon;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using BepInEx.Logging;
using BepInEx.Unity.IL2CPP;
using ModConfigMenu.Logic;
using Sons.Gui;
using Sons.Gui.Options;
using UnityEngine;

namespace ModConfigMenu;

/// <summary>
/// The mods listed on the settings screen, taken from the loaded chainloader plugins, and the reading and
/// writing of their settings.
/// </summary>
static class Settings
{
    /// <summary>An optional beside-DLL manifest per mod: a <c>description</c> for its info dialog.</summary>
    static readonly Dictionary<string, (ModTranslations Tr, string Description)> _extras = [];

    /// <summary>Every mod that asked for settings, by name.</summary>
    internal static List<Mod> LoadedMods() => [.. IL2CPPChainloader.Instance.Plugins.Values
        .Select(p => new { p, extra = Extras(p) })
        .Select(m => new Mod(
            m.p.Metadata.Name, m.p.Metadata.Version?.ToString(), m.p.Metadata.GUID,
            (m.p.Instance as BasePlugin)?.Config, m.extra.Tr, m.extra.Description))
        .OrderBy(m => m.Name, StringComparer.OrdinalIgnoreCase)];

    /// <summary>UI text in the mod's language, normally an embedded <c>translations.json</c>, and a <c>description</c>.</summary>
    static (ModTranslations Tr, string Description) Extras(PluginInfo p)
    {
        if (_extras.TryGetValue(p.Metadata.GUID, out var cached))
        {
            return cached;
        }
        cached = (ReadTranslations(p), ManifestDescription(p.Location));
        // The resource name is fixed, so only the same name inside the mod's own assembly counts;
        // this probe only chooses the log text, the texts come from ReadTranslations.
        var embedded = p.Instance?.GetType().Assembly.GetManifestResourceInfo(ModTranslations.ResourceName) is not null;
        ModLog.Trace($"Mod {p.Metadata.GUID}: translations {(embedded ? "embedded" : "none (names as written)")}, " +
            $"description {(cached.Description is not null ? "from its manifest.json" : "none (no manifest.json beside its DLL)")}.");
        // Cached by GUID, so the assembly and the manifest are read once per mod even though
        // LoadedMods runs again on every call; a failed read is cached too.
        _extras[p.Metadata.GUID] = cached;
        return cached;
    }

    /// <summary>The <c>translations.json</c> embedded in the mod's assembly, if the mod ships one.</summary>
    static ModTranslations ReadTranslations(PluginInfo p)
    {
        try
        {
            using var stream = p.Instance?.GetType().Assembly.GetManifestResourceStream(ModTranslations.ResourceName);
            if (stream is null)
            {
                // A mod without translations gets the same empty parse as a failed read, so
                // callers never see null and show names as written.
                return ModTranslations.Parse(null);
            }
            using var reader = new StreamReader(stream);
            return ModTranslations.Parse(reader.ReadToEnd());
        }
        catch (Exception e)
        {
            Plugin.Logger.LogWarning($"Translations of {p.Metadata.GUID} not read: {e.Message}");
            return ModTranslations.Parse(null);
        }
    }

    /// <summary>The <c>description</c> of a convention <c>manifest.json</c> beside the mod's DLL, if there is one.</summary>
    static string? ManifestDescription(string dllPath)
    {
        try
        {
            // The DLL in the mod's folder, a component loaded from bundled libraries in a subfolder, or the DLL directly in plugins.
            var folder = Path.GetDirectoryName(dllPath);
            // At most two folders upwards, stopping at the plugins folder itself, so a manifest
            // belonging to the whole plugins folder or above is never taken for one mod.
            for (var level = 0; level < 2 && folder is not null && !string.Equals(Path.GetFileName(folder), "plugins", StringComparison.OrdinalIgnoreCase); level++, folder = Path.GetDirectoryName(folder))
            {
                var path = Path.Combine(folder, "manifest.json");
                if (File.Exists(path))
                {
                    using var doc = JsonDocument.Parse(File.ReadAllText(path));
                    // The first manifest found ends the search even without a string description,
                    // so a higher folder is not tried.
                    return doc.RootElement.TryGetProperty("description", out var d) && d.ValueKind == JsonValueKind.String ? d.GetString() : null;
                }
            }
        }
        catch (Exception e)
        {
            Plugin.Logger.LogWarning($"Manifest of {dllPath} not read: {e.Message}");
        }
        return null;
    }

    internal record Mod(string Name, string? Version, string Guid, ConfigFile? Config, ModTranslations Tr, string? Description);

    /// <summary>All settings of the mod, every tab and the TOML file included.</summary>
    internal static IEnumerable<ConfigEntryBase> Entries(ConfigFile? config) =>
        config is null ? [] : config.Select(kv => kv.Value);

    /// <summary>The settings grouped by tab, leading tabs first (General), trailing ones last (Hidden).</summary>
    internal static List<IGrouping<string, ConfigEntryBase>> Sections(ConfigFile config)
    {
        var groups = Entries(config).GroupBy(e => e.Definition.Section).ToList();
        // Each key from SectionOrder is looked up with First, so the order must contain only
        // existing section names; a missing one would throw.
        return [.. Names.SectionOrder(groups.Select(g => g.Key), Plugin.FirstSections.Value, Plugin.LastSections.Value)
            .Select(k => groups.First(g => g.Key == k))];
    }

    /// <summary>Whether the setting runs on its default, so that <c>[x]</c> indicates a change.</summary>
    internal static bool IsDefault(ConfigEntryBase e) => Equals(e.BoxedValue, e.DefaultValue);

    /// <summary>
    /// Only the presence of choices matters here, not their values, so Choices is computed and
    /// dropped.
    /// </summary>
    internal static ControlKind Kind(ConfigEntryBase e) => Controls.Pick(
        e.SettingType == typeof(bool), IsKey(e), Choices(e) is not null, IsWholeNumber(e) || e.SettingType == typeof(float) || e.SettingType == typeof(double) || e.SettingType == typeof(decimal));
    internal static Mark Marks(ConfigEntryBase e) => ModConfigMenu.Logic.Marks.Read(e.Description?.Tags);

    /// <summary>The slider scale: the original AcceptableValueRange, otherwise a heuristic around a nonzero default.</summary>
    internal static (double Min, double Max) SliderBounds(ConfigEntryBase e) => SliderRange.Pick(
        e.Description?.Description, Range(e, out var min, out var max) ? min : null, Range(e, out _, out var max2) ? max2 : null,
        Convert.ToDouble(e.DefaultValue, CultureInfo.InvariantCulture),
        Plugin.SliderTimesDefault.Value, Convert.ToDouble(e.BoxedValue, CultureInfo.InvariantCulture));

    /// <summary>
    /// Compared by name rather than by type, so KeyboardShortcut is found without referencing the
    /// assembly that defines it.
    /// </summary>
    internal static bool IsKey(ConfigEntryBase e) => e.SettingType == typeof(KeyCode) || e.SettingType.Name == "KeyboardShortcut";
    /// <summary>A KeyboardShortcut rather than a plain KeyCode, which also carries modifiers.</summary>
    internal static bool IsShortcut(ConfigEntryBase e) => e.SettingType != typeof(KeyCode);

    /// <summary>Whether the setting is a whole number, so that the slider presets are rounded.</summary>
    internal static bool IsWholeNumber(ConfigEntryBase e) =>
        e.SettingType == typeof(int) || e.SettingType == typeof(long) || e.SettingType == typeof(short) ||
        e.SettingType == typeof(byte) || e.SettingType == typeof(uint) || e.SettingType == typeof(ulong) ||
        e.SettingType == typeof(ushort) || e.SettingType == typeof(sbyte);

    /// <summary>The values to choose from, or <c>null</c> for a free-form setting. Flags enums allow combinations and stay free-form.</summary>
    internal static List<string>? Choices(ConfigEntryBase e)
    {
        var t = e.SettingType;
        // Flags enums are left out because a list of names cannot pick a combination such as two
        // flags together.
        if (t.IsEnum && !t.IsDefined(typeof(FlagsAttribute), inherit: false))
        {
            return [.. Enum.GetNames(t)];
        }
        // Duck-typed by the generic type definition, so that an AcceptableValueList<T> of any T is found.
        if (e.Description?.AcceptableValues is not { } av || av.GetType() is not { IsGenericType: true } vt || vt.GetGenericTypeDefinition() != typeof(AcceptableValueList<>))
        {
            return null;
        }
        // The values are turned back into their TOML text with the setting's own type, so they
        // match what TrySet parses when one is chosen.
        return [.. ((System.Collections.IEnumerable)vt.GetProperty(nameof(AcceptableValueList<bool>.AcceptableValues))!.GetValue(av)!).Cast<object>().Select(v => TomlTypeConverter.ConvertToString(v, t))];
    }

    /// <summary>The range of an <c>AcceptableValueRange&lt;T&gt;</c>, whatever T (duck-typed, see <see cref="Choices" />).</summary>
    internal static bool Range(ConfigEntryBase e, out double min, out double max)
    {
        // Zero on failure only because out parameters must be set; callers must check the return
        // value.
        min = max = 0;
        if (e.Description?.AcceptableValues is not { } av || av.GetType() is not { IsGenericType: true } vt || vt.GetGenericTypeDefinition() != typeof(AcceptableValueRange<>))
        {
            return false;
        }
        // Converted to double whatever T, so a long or decimal bound beyond double's precision is
        // rounded, e.g. 2^53 + 1 becomes 2^53.
        min = Convert.ToDouble(vt.GetProperty(nameof(AcceptableValueRange<bool>.MinValue))!.GetValue(av), CultureInfo.InvariantCulture);
        max = Convert.ToDouble(vt.GetProperty(nameof(AcceptableValueRange<bool>.MaxValue))!.GetValue(av), CultureInfo.InvariantCulture);
        return true;
    }

    internal static bool TrySet(ConfigEntryBase e, string text)
    {
        try
        {
            // A value outside AcceptableValues is handled by the setter, not here; only a parse
            // failure is refused and logged, leaving the old value.
            e.BoxedValue = TomlTypeConverter.ConvertToValue(text, e.SettingType);
            return true;
        }
        catch (Exception ex)
        {
            Plugin.Logger.LogWarning($"'{text}' refused for {e.Definition}: {ex.Message}");
            return false;
        }
    }

    internal static void SetNumber(ConfigEntryBase e, double value) =>
        e.BoxedValue = Convert.ChangeType(value, e.SettingType, CultureInfo.InvariantCulture);

    internal static void ResetToDefault(ConfigEntryBase e) => e.BoxedValue = e.DefaultValue;

}
