/*
 * Clamps ratios to the range 0–1 or 0–100 and formats numbers as percentage strings. Every float
 * and non-nullable overload widens to double? and shares one formatter.
 */
namespace ObviVik.Commons.Extensions
{
    public static class NumberExtensions
    {
        private static bool IsInvalidValue(this float f) => float.IsNaN(f) || float.IsInfinity(f);
        private static bool IsInvalidValue(this double f) => double.IsNaN(f) || double.IsInfinity(f);

        public static float InPercentageBounds(this float percentage)
        {
            // Order matters here. -Infinity is caught as 0, while NaN fails both comparisons and
            // reaches the next check, which returns 1. For example, 1.3 gives 1, -0.2 gives 0 and
            // NaN gives 1.
            if (percentage < 0) return 0;
            if (percentage > 1 || percentage.IsInvalidValue()) return 1;
            return percentage;
        }

        public static double InPercentageBounds(this double percentage)
        {
            if (percentage < 0) return 0;
            if (percentage > 1 || percentage.IsInvalidValue()) return 1;
            return percentage;
        }

        public static float In100PercentageBounds(this float percentage)
        {
            // Same rule on a 0–100 scale: 150 gives 100 and NaN gives 100.
            if (percentage < 0) return 0;
            if (percentage > 100 || percentage.IsInvalidValue()) return 100;
            return percentage;
        }

        public static double In100PercentageBounds(this double percentage)
        {
            if (percentage < 0) return 0;
            if (percentage > 100 || percentage.IsInvalidValue()) return 100;
            return percentage;
        }

        public static string AsPercentageString(this float percentage, bool includeSpace = true, int decimalCount = 2,
            bool mandatoryDecimals = false) =>
            ((double?)percentage).AsPercentageString(includeSpace, decimalCount, mandatoryDecimals);

        public static string AsPercentageString(this float? percentage, bool includeSpace = true, int decimalCount = 2,
            bool mandatoryDecimals = false) =>
            ((double?)percentage).AsPercentageString(includeSpace, decimalCount, mandatoryDecimals);

        public static string AsPercentageString(this double percentage, bool includeSpace = true, int decimalCount = 2,
            bool mandatoryDecimals = false) =>
            ((double?)percentage).AsPercentageString(includeSpace, decimalCount, mandatoryDecimals);

        /// <summary>
        /// The value is printed as given, not multiplied by 100, and null prints as 0. With
        /// decimalCount 2 the format is "0.##", so 12.5 gives "12.5 %". With mandatoryDecimals it
        /// is "0.00", giving "12.50 %". The current culture decides the decimal separator.
        /// </summary>
        public static string AsPercentageString(this double? percentage, bool includeSpace = true,
            int decimalCount = 2,
            bool mandatoryDecimals = false)
        {
            var asString = (percentage ?? 0).ToString("0." +
                                                      new string(mandatoryDecimals ? '0' : '#', decimalCount));
            // The template goes through TranslateFromFrToCurrentLocale, which as shown returns it
            // unchanged; with includeSpace false the result is "12.5%".
            return string.Format((includeSpace ? "{0} %" : "{0}%").TranslateFromFrToCurrentLocale(),
                asString);
        }
    }
}
