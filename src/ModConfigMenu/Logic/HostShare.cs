using System.Collections.Generic;
using System.Text;

namespace ModConfigMenu.Logic;

/// <summary>
/// The settings a host shares with someone in his session, packed into one
/// string and read back.
/// </summary>
public static class HostShare
{
  /// <summary>
  /// One setting per line, mod then key then value, separated by tabs; the
  /// value is escaped, since a string may be multi-line as well.
  /// </summary>
  public static string Encode(IEnumerable<(string Mod, string Key, string Value)> settings)
  {
    var sb = new StringBuilder();
    foreach (var (mod, key, value) in settings)
    {
      // The newline goes between entries only, so there is no empty line at the end.
      if (sb.Length > 0) sb.Append('\n');
      // Mod and key are written as they are, so a tab or newline inside them splits the line and
      // Decode drops it.
      sb.Append(mod).Append('\t').Append(key).Append('\t').Append(Escape(value));
    }

    return sb.ToString();
  }

  public static Dictionary<(string Mod, string Key), string> Decode(string text)
  {
    var found = new Dictionary<(string Mod, string Key), string>();
    // Null or empty text gives an empty map, not an error.
    if (string.IsNullOrEmpty(text)) return found;
    foreach (string line in text.Split('\n'))
    {
      string[] parts = line.Split('\t');
      // Lines without exactly three fields or with an empty mod or key are skipped, and a later
      // duplicate overwrites an earlier one.
      if (parts.Length == 3 && parts[0].Length > 0 && parts[1].Length > 0)
        found[(parts[0], parts[1])] = Unescape(parts[2]);
    }

    return found;
  }

  private static string Escape(string s)
  {
    // The backslash is doubled first, so the escapes added after it are not escaped again.
    return (s ?? "")
      .Replace("\\", "\\\\")
      .Replace("\t", "\\t")
      .Replace("\n", "\\n")
      .Replace("\r", "\\r");
  }

  private static string Unescape(string s)
  {
    var sb = new StringBuilder();
    for (int i = 0; i < s.Length; i++)
    {
      // A lone backslash at the end is kept as it is.
      if (s[i] != '\\' || i + 1 >= s.Length)
      {
        sb.Append(s[i]);
        continue;
      }

      char c = s[++i];
      // Any other escaped character, such as a second backslash, stands for itself.
      sb.Append(c switch { 't' => '\t', 'n' => '\n', 'r' => '\r', _ => c });
    }

    return sb.ToString();
  }
}
