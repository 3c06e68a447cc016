using System.Collections.Generic;
using System.Linq;

namespace ModConfigMenu.Logic;

/// <summary>
/// The shape a section takes, and how many fit on each line.
/// </summary>
/// <remarks>
/// Only all-yes/no rows of at least <c>from</c> become columns: one row of text
/// or numbers among them sends all of them back to stacked rows.
/// </remarks>
public static class CheckGrid
{
  /// <summary>
  /// A zero or negative threshold turns columns off, whatever the count.
  /// </summary>
  public static bool Use(int count, bool allYesNo, int from) => allYesNo && from > 0 && count >= from;

  /// <summary>
  /// Splits a row into fresh lines of at most <c>columns</c>, left to right.
  /// </summary>
  public static List<List<T>> Lines<T>(IEnumerable<T> items, int columns)
  {
    // Fewer than one column would divide by zero in the grouping, so it is raised to one.
    int cols = columns < 1 ? 1 : columns;
    // GroupBy keeps the order items first appear in, so seven items in three columns come out as
    // 3, 3 and 1.
    return items.Select((item, i) => (item, i))
        .GroupBy(x => x.i / cols)
        .Select(g => g.Select(x => x.item).ToList())
        .ToList();
  }
}
