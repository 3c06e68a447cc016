using System;
using System.Collections.Generic;
using System.Linq;

namespace ModConfigMenu.Logic;

/// <summary>
/// What a setting's control looks like, and how a keybind reads down one line.
/// </summary>
public static class Controls
{
  /// <summary>
  /// A bool is a toggle, a keybind's string a key button, a list a choice, and
  /// a number a slider; what is left is a text box.
  /// </summary>
  public static ControlKind Pick(bool isBool, bool isKey, bool hasChoices, bool isNumber)
  {
    // Order decides ties: a bool that also has choices is still a toggle, and a keybind's string
    // never becomes a text box.
    return isBool
        ? ControlKind.Toggle
        : isKey
            ? ControlKind.Key
            : hasChoices
                ? ControlKind.Choice
                : isNumber
                    ? ControlKind.Slider
                    : ControlKind.Text;
  }

  /// <summary>
  /// The key first, then its modifiers, joined for one line.
  /// </summary>
  public static string KeyText(string mainKey, IEnumerable<string> modifiers)
  {
    // Null modifiers count as none, so "F8" with null reads just "F8".
    return string.Join(" + ", new[] { mainKey }.Concat(modifiers ?? Enumerable.Empty<string>()));
  }

  /// <summary>
  /// The next value in a choice list, wrapping both ways. Zero on an empty
  /// list, because there is nothing to land on.
  /// </summary>
  public static int Step(int index, int delta, int count)
  {
    // The double modulo keeps negative sums in range: from 0 with a delta of -1 over 3 items, (-1
    // % 3 + 3) % 3 is 2.
    return count <= 0 ? 0 : ((index + delta) % count + count) % count;
  }

  /// <summary>
  /// Throws when one of the methods above gives a wrong result.
  /// </summary>
  public static void SelfCheck()
  {
    if (Pick(true, false, true, true) != ControlKind.Toggle
        || Pick(false, true, false, false) != ControlKind.Key
        || Pick(false, false, true, true) != ControlKind.Choice
        || Pick(false, false, false, true) != ControlKind.Slider
        || Pick(false, false, false, false) != ControlKind.Text)
        throw new InvalidOperationException("Controls.Pick is wrong.");
    if (KeyText("F8", new[] { "LeftControl" }) != "F8 + LeftControl"
        || KeyText("F8", null) != "F8")
        throw new InvalidOperationException("Controls.KeyText is wrong.");
    if (Step(0, -1, 3) != 2 || Step(2, 1, 3) != 0 || Step(1, 1, 3) != 2
        || Step(0, 1, 0) != 0)
        throw new InvalidOperationException("Controls.Step is wrong.");
  }
}
