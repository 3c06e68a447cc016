using System;
using System.Collections.Generic;

namespace ModConfigMenu.Logic;

/// <summary>
/// What a setting is marked with, read from its tags.
/// </summary>
/// <remarks>
/// A mark is a string tag naming a value on <see cref="Mark"/>. Tags that are
/// not strings, and names that are not defined, do nothing.
/// </remarks>
public static class Marks
{
  /// <summary>
  /// The marks among one setting's tags.
  /// </summary>
  /// <param name="tags">The setting's tags.</param>
  public static Mark Read(IEnumerable<object> tags)
  {
    Mark marks = Mark.None;
    if (tags == null) return marks;
    foreach (object tag in tags)
    {
      if (!(tag is string name)) continue;
      // Names are matched ignoring case and surrounding spaces; TryParse also accepts numbers and
      // comma lists, which IsDefined then rejects unless they equal one defined value.
      if (Enum.TryParse(name.Trim(), true, out Mark parsed) && parsed != Mark.None
          && Enum.IsDefined(typeof(Mark), parsed))
        marks |= parsed;
    }

    return marks;
  }
}
