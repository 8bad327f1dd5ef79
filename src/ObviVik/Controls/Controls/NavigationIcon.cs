/*
 * Icon choices for a navigation bar, with None first as value 0.
 */
namespace ObviVik.Controls.Controls
{
    public enum NavigationIcon
    {
        None,
        Back,
        BackWhite,
        Close,
        Menu,
        MenuWhite
    }
}
