/*
 * Swaps one child of a Grid for another and puts the new child in the given column. Either view
 * may be null, so the call can also only remove or only add.
 */
using Xamarin.Forms;

namespace ObviVik.Controls.Extensions
{
    public static class GridExtensions
    {
        public static void ReplaceChildInColumn(this Grid grid, View oldView, View newView, int column)
        {
            // If both arguments are the same reference, including both null, nothing is done.
            // Without this check the same view would be removed and then added again.
            if (oldView == newView)
                return;
            
            if (oldView != null)
                grid.Children.Remove(oldView);

            if (newView != null)
            {
                Grid.SetColumn(newView, column);
                grid.Children.Add(newView);
            }
        }
    }
}
