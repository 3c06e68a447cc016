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
  public static System.Collections.Generic.List<System.Collections.Generic.List<T>> Lines<T>(
      System.Collections.Generic.IEnumerable<T> items,
      int columns)
  {
    // Fewer than one column would divide by zero in the grouping, so it is raised to one.
    int cols = columns < 1 ? 1 : columns;
    // GroupBy keeps the order items first appear in, so seven items in three columns come out as
    // 3, 3 and 1.
    return System.Linq.Enumerable.ToList(
        System.Linq.Enumerable.Select(
            System.Linq.Enumerable.GroupBy(
                System.Linq.Enumerable.Select(items, (item, i) => (item, i)),
                x => x.i / cols),
            g => System.Linq.Enumerable.ToList(
                System.Linq.Enumerable.Select(g, x => x.item))));
  }
}
