/*
 * Helpers for Xamarin.Forms colors: one tests whether a color is neither the default nor fully
 * transparent, and one turns a packed 0xRRGGBB integer into a Color.
 */
using Xamarin.Forms;

namespace ObviVik.Controls.Extensions
{
    public static class ColorExtensions
    {
        public static bool IsDisplayableColor(this Color color)
        {
            return color != Color.Default && color.A != 0;
        }

        public static Color ColorFromHexRGB(this int hexColor)
        {
            // Each byte is masked, shifted down and divided by 255. For example, 0xFF8000 gives
            // red 1.0, green 128/255 ≈ 0.502 and blue 0, with alpha left at full. Any bits above
            // 0xFFFFFF are ignored.
            return new Color((((hexColor & 0xFF0000) >> 0x10) / 255f),
                             (((hexColor & 0xFF00) >> 8) / 255f),
                             ((hexColor & 0xFF) / 255f));
        }
    }
}
