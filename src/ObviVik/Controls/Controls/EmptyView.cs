/*
 * An empty StackLayout subclass that adds no members or behavior.
 */
using Xamarin.Forms;

namespace ObviVik.Controls.Controls
{
    public class EmptyView : StackLayout
    {
    }
}
