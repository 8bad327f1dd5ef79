/*
 * Publishes the device's safe-area insets as the application resources SafeAreaInsets,
 * TopSafeAreaInsets and BottomSafeAreaInsets, which styles can reference. On iOS it listens for a
 * page's SafeAreaInsets changes and copies the platform insets. On other platforms, each Subscribe
 * writes a fixed inset of 36 at the top and bottom.
 */
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ObviVik.Controls.Pages
{
    public static class SafeArea
    {
        public static void Subscribe(Page page)
        {
            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                // Removing the handler before adding it keeps a single handler per page, even when
                // Subscribe runs more than once.
                page.PropertyChanged -= OnPropertyChanged;
                page.PropertyChanged += OnPropertyChanged;
            }
            else
            {
                // Thickness(0, 36) means 0 on the left and right and 36 on the top and bottom, so
                // all three resources are set to 36.
                SetInsets(new Thickness(0, 36));
            }
        }

        public static void Unsubscribe(Page page)
        {
            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                page.PropertyChanged -= OnPropertyChanged;
            }
        }

        private static void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only a change of SafeAreaInsets triggers a copy, and the value is read from the
            // page's iOS-specific configuration.
            if (e.PropertyName == "SafeAreaInsets")
            {
                if (sender is Page page)
                {
                    SetInsets(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SafeAreaInsets(page.On<Xamarin.Forms.PlatformConfiguration.iOS>()));
                }
            }
        }

        /// <summary>
        /// Only positive sides are written, so a zero inset never overwrites an earlier value. For
        /// example, top 47 and bottom 0 set SafeAreaInsets to (0,47,0,0) and update
        /// TopSafeAreaInsets, but leave BottomSafeAreaInsets unchanged. Left and right are always
        /// written as 0.
        /// </summary>
        private static void SetInsets(Thickness insets)
        {
            // safe area style
            if (insets.Top > 0 || insets.Bottom > 0) Application.Current.Resources["SafeAreaInsets"] = new Thickness(0, insets.Top, 0, insets.Bottom);

            // top safe area style
            if (insets.Top > 0) Application.Current.Resources["TopSafeAreaInsets"] = new Thickness(0, insets.Top, 0, 0);

            // bottom safe area style
            if (insets.Bottom > 0) Application.Current.Resources["BottomSafeAreaInsets"] = new Thickness(0, 0, 0, insets.Bottom);
        }
    }
}
