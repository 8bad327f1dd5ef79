/*
 * Lays out children in a single row or a single column of equal star-sized cells, depending on
 * Orientation. Each added child goes into the cell matching its index, and row or column
 * definitions are created as needed. Changing Orientation clears all row and column definitions
 * and re-places every child from index 0 up, so the grid switches between a strip of columns and a
 * strip of rows.
 */
using System;
using Xamarin.Forms;

namespace ObviVik.Controls.Controls
{
    public class BindableGrid : Grid
    {
        public static readonly BindableProperty OrientationProperty =
            BindableProperty.Create("Orientation", typeof(ItemsLayoutOrientation), typeof(BindableGrid),
                ItemsLayoutOrientation.Horizontal, BindingMode.OneWay,
                propertyChanged: OnOrientationChanged);

        public ItemsLayoutOrientation Orientation
        {
            get => (ItemsLayoutOrientation) GetValue(OrientationProperty);
            set => SetValue(OrientationProperty, value);
        }

        protected override void OnChildAdded(Element child)
        {
            base.OnChildAdded(child);

            // The new child is assumed to be last in Children, so its index is the count minus
            // one.
            SetPositionForChild(child, Children.Count - 1);
        }

        private void OnOrientationChanged(ItemsLayoutOrientation newValue)
        {
            // Both collections are cleared so that definitions from the previous orientation do
            // not remain alongside the new ones.
            ColumnDefinitions.Clear();
            RowDefinitions.Clear();
            RelayoutChildren();
        }

        private void RelayoutChildren()
        {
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

        private void SetPositionForChild(Element child, int index)
        {
            if (Orientation == ItemsLayoutOrientation.Horizontal)
            {
                // Grows until the index fits: with no columns yet, index 2 adds three columns.
                while (ColumnDefinitions.Count <= index)
                {
                    ColumnDefinitions.Add(new ColumnDefinition {Width = GridLength.Star});
                }

                // Horizontal keeps every child in row 0; the vertical branch below keeps every
                // child in column 0.
                SetPosition(child, 0, index);
                return;
            }

            if (Orientation == ItemsLayoutOrientation.Vertical)
            {
                while (RowDefinitions.Count <= index)
                {
                    RowDefinitions.Add(new RowDefinition {Height = GridLength.Star});
                }

                SetPosition(child, index, 0);
                return;
            }
        }

        private void SetPosition(BindableObject child, int row, int column)
        {
            SetRow(child, row);
            SetColumn(child, column);
        }

        private static void OnOrientationChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((BindableGrid) bindable).OnOrientationChanged((ItemsLayoutOrientation) newValue);
        }
    }
}
