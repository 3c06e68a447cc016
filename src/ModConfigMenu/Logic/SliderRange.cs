using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace ModConfigMenu.Logic;

/// <summary>
/// How a slider's track and snap come out: a hard range wins, then a
/// description's advised range, then one defaulted from the value, while the
/// current value always fits.
/// </summary>
public static class SliderRange
{
  // "Advised: min to max", with an optional ", step n" after it.
  private static readonly Regex AdvisedText = new Regex(
      @"Advised:\s*(-?\d+(?:\.\d+)?)\s*to\s*(-?\d+(?:\.\d+)?)(?:\s*,\s*step\s*(\d+(?:\.\d+)?))?",
      RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

  /// <summary>
  /// The advised step for a description, or, when it gives none, a round step
  /// of 1, 2 or 5 times a power of ten that splits the range into about
  /// <c>steps</c> parts.
  /// </summary>
  public static double Step(string description, double min, double max, int steps, bool whole)
  {
    Match m = AdvisedText.Match(description ?? "");
    // A step of zero or less, or a range with no step, falls back to the round step below.
    double step = m.Success && m.Groups[3].Success
        ? double.Parse(m.Groups[3].Value, CultureInfo.InvariantCulture)
        : 0;
    if (step <= 0)
    {
      double raw = (max - min) / Math.Max(1, steps);
      // An empty, reversed or non-finite range gives a step of 1.
      if (raw <= 0 || double.IsNaN(raw) || double.IsInfinity(raw)) raw = 1;
      double order = Math.Pow(10, Math.Floor(Math.Log10(raw)));
      // Range 0 to 100 in 8 steps gives 12.5; its power of ten is 10 and 12.5 is at most 20, so
      // the step is 20.
      step = raw <= order ? order : raw <= 2 * order ? 2 * order : raw <= 5 * order ? 5 * order : 10 * order;
    }

    // A whole-number step is rounded and never drops below 1.
    return whole ? Math.Max(1, Math.Round(step)) : step;
  }

  /// <summary>
  /// The value a step lands on, pulled back into the range, and back to its own
  /// decimal places from the floating point the step leaves.
  /// </summary>
  public static double Snap(double value, double step, double min, double max)
  {
    // Rounding to 10 places removes the leftover from multiplying, so 3 steps of 0.1 give 0.3 and
    // not 0.30000000000000004.
    return Math.Min(max, Math.Max(min, Math.Round(Math.Round(value / step) * step, 10)));
  }

  /// <summary>
  /// The advised range in a description: "Advised: 16 to 48, step 8". Scanned
  /// anywhere in the text rather than anchored at its start, so advice
  /// appended after other text is still found.
  /// </summary>
  /// <returns>False when none is present or it is not a real range.</returns>
  public static bool Advised(string description, out double min, out double max)
  {
    max = min = 0;
    Match m = AdvisedText.Match(description ?? "");
    if (!m.Success) return false;

    min = double.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture);
    max = double.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture);
    // A reversed range is swapped; equal ends are not a real range and give false.
    if (min > max) (min, max) = (max, min);
    return max > min;
  }

  /// <summary>
  /// The track for one number: its hard range when pinned, then the advised
  /// range in its own description, then <c>byDefault</c> times
  /// <c>timesDefault</c> as one sided span. The current value always fits.
  /// </summary>
  public static (double Min, double Max) Pick(
      string description,
      double? hardMin,
      double? hardMax,
      double byDefault,
      double timesDefault,
      double current)
  {
    double min, max;
    // Both hard ends are needed and the max must exceed the min; otherwise the hard range is
    // ignored.
    if (hardMin.HasValue && hardMax.HasValue && hardMax > hardMin)
    {
      min = hardMin.Value;
      max = hardMax.Value;
    }
    else if (!Advised(description, out min, out max))
    {
      // A default of 0 counts as 1, so with a multiple of 4 a default of 0 gives 0 to 4 and a
      // default of -3 gives -12 to 0.
      double other = (byDefault == 0 ? 1 : byDefault) * timesDefault;
      min = Math.Min(0, other);
      max = Math.Max(0, other);
      // This fires only when the multiple is 0, and makes the track 0 to 1.
      if (max == min) max = min + 1;
    }

    // A NaN or infinite current value is left out, so the track stays finite.
    if (!double.IsNaN(current) && !double.IsInfinity(current))
    {
      min = Math.Min(min, current);
      max = Math.Max(max, current);
    }

    return (min, max);
  }
}
