/*
 * Places the grid's children in a row-major flow of MaxColumns star-width columns, adding
 * auto-height rows as children spill over. Each child takes its slot from its index when it is
 * added. Changing MaxColumns resizes the column definitions and re-places every existing child by
 * the same index arithmetic.
 */
using System;
using Xamarin.Forms;

namespace ObviVik.Controls.Controls
{
    public class AutoArrangeGrid : Grid
    {
        public static readonly BindableProperty MaxColumnsProperty =
            BindableProperty.Create("MaxColumns", typeof(int), typeof(AutoArrangeGrid), 1, BindingMode.OneWay,
                propertyChanged: OnMaxColumnsChanged);

        public int MaxColumns
        {
            get => (int) GetValue(MaxColumnsProperty);
            set => SetValue(MaxColumnsProperty, value);
        }

        protected override void OnChildAdded(Element child)
        {
            base.OnChildAdded(child);

            // The new child is taken to be the last entry in Children, so its index is the count
            // minus one.
            SetPositionForChild(child, Children.Count - 1);
        }

        private void SetPositionForChild(Element child, int index)
        {
            // Row-major placement: with MaxColumns 3, index 7 gives row 2 and column 1.
            var row = index / MaxColumns;
            var column = index % MaxColumns;

            // Adds at most one row per call, which keeps up as long as children are placed in
            // index order.
            if (row >= RowDefinitions.Count)
            {
                RowDefinitions.Add(new RowDefinition {Height = GridLength.Auto});
            }

            SetRow((BindableObject) child, row);
            SetColumn((BindableObject) child, column);
        }

        private void OnMaxColumnsChanged(int newValue)
        {
            if (ColumnDefinitions.Count > newValue)
            {
                // Removes from the end so the remaining indexes stay valid while the count drops.
                for (var i = ColumnDefinitions.Count - 1; i >= newValue; i--)
                {
                    ColumnDefinitions.RemoveAt(i);
                }
            }

            while (ColumnDefinitions.Count < newValue)
            {
                ColumnDefinitions.Add(new ColumnDefinition {Width = GridLength.Star});
            }

            if (Children.Count == 0)
            {
                return;
            }

            for (int i = 0; i < Children.Count; i++)
            {
                var child = Children[i];
                SetPositionForChild(child, i);
            }
        }

        private static void OnMaxColumnsChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((AutoArrangeGrid) bindable).OnMaxColumnsChanged((int) newValue);
        }
    }
}
