/*
 * Holds one JSON object per language and answers lookups for a mod's description, section titles,
 * and setting names and descriptions. Parse keeps only the top-level properties whose values are
 * objects. Each lookup walks nested properties through Child and Text, so a gap at any depth gives
 * null instead of throwing. Find then applies the language fallback.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace ModConfigMenu.Logic;

/// <summary>
/// Translations for a mod's description, sections and settings.
/// </summary>
/// <remarks>
/// Missing entries are not errors. A language is tried as given, then without
/// its region, then English; when none has the entry the result is null.
/// </remarks>
public sealed class ModTranslations
{
  public const string ResourceName = "ModConfigMenu.translations.json";

  private const string English = "en";
  private const string Name = "Name";
  private const string Description = "Description";
  private const string Sections = "Sections";
  private const string Settings = "Settings";

  /// <summary>
  /// Keys ignore case, so a locale of "EN" still finds "en".
  /// </summary>
  private readonly Dictionary<string, JsonElement> _byLanguage = new(StringComparer.OrdinalIgnoreCase);

  public static ModTranslations Parse(string json)
  {
    var result = new ModTranslations();
    // Blank input gives empty translations, but malformed JSON still throws from
    // JsonDocument.Parse.
    if (string.IsNullOrWhiteSpace(json)) return result;
    using JsonDocument document = JsonDocument.Parse(json, new JsonDocumentOptions
    {
      CommentHandling = JsonCommentHandling.Skip,
      AllowTrailingCommas = true
    });
    if (document.RootElement.ValueKind != JsonValueKind.Object) return result;
    foreach (JsonProperty language in document.RootElement.EnumerateObject())
      if (language.Value.ValueKind == JsonValueKind.Object)
        result._byLanguage[language.Name] = language.Value.Clone();
    return result;
  }

  public string ModDescription(string locale)
  {
    return Find(locale, l => Text(l, Description));
  }

  public string Section(string locale, string section)
  {
    return Find(locale, l => Text(Child(l, Sections), section));
  }

  public string SettingName(string locale, string section, string key)
  {
    return Find(locale, l => Text(Child(Child(Child(l, Settings), section), key), Name));
  }

  public string SettingDescription(string locale, string section, string key)
  {
    return Find(locale, l => Text(Child(Child(Child(l, Settings), section), key), Description));
  }

  private string Find(string locale, Func<JsonElement, string> pick)
  {
    string requested = (locale ?? English).Trim();
    // For "de-AT" this tries "de-AT", then "de", then "en". Without a hyphen the first two are the
    // same.
    foreach (string candidate in new[] { requested, requested.Split('-')[0], English })
    {
      if (_byLanguage.TryGetValue(candidate, out JsonElement language))
      {
        string value = pick(language);
        // An empty string counts as missing, so the next language is tried.
        if (value != null && value.Length > 0) return value;
      }
    }

    return null;
  }

  private static JsonElement Child(JsonElement e, string name)
  {
    // The default element has kind Undefined, so every later Child call in a chain also returns
    // default.
    return e.ValueKind == JsonValueKind.Object && e.TryGetProperty(name, out JsonElement child)
        ? child
        : default;
  }

  private static string Text(JsonElement e, string name)
  {
    JsonElement child = Child(e, name);
    return child.ValueKind == JsonValueKind.String ? child.GetString() : null;
  }
}
