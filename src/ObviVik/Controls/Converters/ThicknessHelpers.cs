/*
 * Extension that parses comma-separated integers into a Thickness: one value for all sides, two
 * for horizontal and vertical, four for left, top, right, bottom.
 */
using Xamarin.Forms;
using System;
using System.Linq;

namespace ObviVik.Controls.Converters
{
  public static class ThicknessHelpers
  {
    public static Thickness ParseAsThickness(this string input)
    {
      var parts = input.Split(',').Select(int.Parse).ToArray();

      switch (parts.Length)
      {
        case 1:
          return new Thickness(parts[0]);
        case 2:
          return new Thickness(parts[0], parts[1]);
        case 4:
          return new Thickness(parts[0], parts[1], parts[2], parts[3]);
        // Three values, or five or more, are rejected here; a part that is not an integer makes
        // int.Parse throw earlier.
        default:
          throw new ArgumentException($"invalid format for thickness {input}", nameof(input));
      }
    }
  }
}
