/*
 * Fluent layout helpers for views built in code. Each one sets both horizontal and vertical
 * options and returns the same view typed as T, so calls can be chained.
 */
using Xamarin.Forms;

namespace ObviVik.Controls.Extensions
{
    public static class ViewExtensions
    {
        public static T FillAndExpand<T>(this T view) where T : View
        {
            view.HorizontalOptions = LayoutOptions.FillAndExpand;
            view.VerticalOptions = LayoutOptions.FillAndExpand;
            return view;
        }

        public static T Center<T>(this T view) where T : View
        {
            view.HorizontalOptions = LayoutOptions.Center;
            view.VerticalOptions = LayoutOptions.Center;
            return view;
        }
    }
}
