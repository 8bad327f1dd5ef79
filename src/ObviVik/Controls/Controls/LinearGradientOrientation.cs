/*
 * Whether a linear gradient runs vertically or horizontally.
 */
namespace ObviVik.Controls.Controls
{
    public enum LinearGradientOrientation
    {
        Vertical,
        Horizontal
    }
}
