/*
 * Adds the safe area to the bar's base padding side by side, so content clears the screen's
 * insets.
 */
using Xamarin.Forms;

namespace ObviVik.Controls.Controls
{
    public partial class NavigationBar
    {
        private void UpdatePadding()
        {
            // Example: a base top of 8 and a safe-area top of 24 give a top of 32.
            Padding = new Thickness(
                _basePadding.Left + SafeArea.Left,
                _basePadding.Top + SafeArea.Top,
                _basePadding.Right + SafeArea.Right,
                _basePadding.Bottom + SafeArea.Bottom);
        }
    }
}
