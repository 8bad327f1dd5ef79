/*
 * Where the navigation bar's title text sits: centred or at the left.
 */
namespace ObviVik.Controls.Controls
{
    public enum NavigationBarTextPosition
    {
        Center,
        Left
    }
}
