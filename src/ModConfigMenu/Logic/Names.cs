using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ModConfigMenu.Logic;

/// <summary>
/// The text a config's names give the menu.
/// </summary>
public static class Names
{
  /// <summary>
  /// The name as words: CamelCase parted at every capital, a run of capitals
  /// kept together, other words in lower case and the first letter
  /// capitalised. Underscores, spaces and hyphens end a word without printing.
  /// "" and null come back as "".
  /// </summary>
  public static string Readable(string key)
  {
    // Null comes back as "" and never as null.
    if (string.IsNullOrEmpty(key)) return key ?? "";
    var words = new List<string>();
    var word = new StringBuilder();
    for (int i = 0; i < key.Length; i++)
    {
      char c = key[i];
      if (c == '_' || c == ' ' || c == '-')
      {
        Flush();
        continue;
      }

      // A capital starts a word after a lower case letter or digit, or when it opens a lower case
      // run after capitals: "AIEnabled" breaks into "AI" and "Enabled".
      bool startsWord = char.IsUpper(c) && word.Length > 0
          && (!char.IsUpper(key[i - 1])
              || (i + 1 < key.Length && char.IsLower(key[i + 1])));
      if (startsWord) Flush();
      word.Append(c);
    }

    Flush();
    // Words of two or more characters with no lower case letter stay as they are, so "AI" and "F8"
    // keep their case while "Enabled" becomes "enabled".
    string phrase = string.Join(" ", words.Select(w => w.Length > 1 && w.All(ch => !char.IsLower(ch)) ? w : w.ToLowerInvariant()));
    // Only the first character is raised, so "F8Key" reads "F8 key".
    return phrase.Length == 0 ? phrase : char.ToUpperInvariant(phrase[0]) + phrase[1..];

    void Flush()
    {
      if (word.Length > 0)
      {
        words.Add(word.ToString());
        word.Clear();
      }
    }
  }

  /// <summary>
  /// The order a whole file's sections run in: first ones to the top in the
  /// order given, last ones to the bottom, and what neither names between them
  /// in its own order. Names it does not have are skipped.
  /// </summary>
  public static List<string> SectionOrder(IEnumerable<string> declared, string first, string last = "")
  {
    List<string> all = declared.ToList();
    List<string> Names(string list)
    {
      return (list ?? "").Split(',')
        .Select(s => s.Trim())
        .Where(s => s.Length > 0)
        .Select(s => all.FirstOrDefault(d => string.Equals(d, s, System.StringComparison.OrdinalIgnoreCase)))
        .Where(d => d != null)
        .Distinct()
        .ToList();
    }

    List<string> top = Names(first);
    // A name in both lists stays at the top.
    List<string> bottom = Names(last).Where(d => !top.Contains(d)).ToList();
    // For declared Debug, Texts, General, Camera with first General and last "Texts, Performance,
    // Debug", this gives General, Camera, Texts, Debug.
    return top.Concat(all.Where(d => !top.Contains(d) && !bottom.Contains(d))).Concat(bottom).ToList();
  }

  /// <summary>
  /// Throws when one of the methods above gives a wrong result.
  /// </summary>
  public static void SelfCheck()
  {
    if (Readable("EnemiesFrozen") != "Enemies frozen"
        || Readable("AIEnabled") != "AI enabled"
        || Readable("Slug_Deprecated") != "Slug deprecated"
        || Readable("F8Key") != "F8 key"
        || Readable("Lantern") != "Lantern"
        || Readable("") != "")
      throw new InvalidOperationException("Names.Readable is wrong.");
    if (string.Join("|", SectionOrder(new[] { "Frozen types", "General", "Message" }, "general, Missing", ""))
          != "General|Frozen types|Message"
        || string.Join("|", SectionOrder(new[] { "B", "A" }, "", "")) != "B|A"
        || string.Join("|", SectionOrder(new[] { "Debug", "Texts", "General", "Camera" }, "General", "Texts, Performance, Debug"))
          != "General|Camera|Texts|Debug")
      throw new InvalidOperationException("Names.SectionOrder is wrong.");
  }
}
