/*
 * Builds and shows message, error and choice popups through Rg.Plugins.Popup. Each helper uses
 * Create to get a ClassicPopupViewModel from BaseStartup.Services and fill in its title, message
 * and button labels. The helper then either shows the popup or awaits ShowAndWaitForResult, whose
 * Index is the zero-based position of the pressed button in the array passed in. Default labels
 * are French strings passed through TranslateFromFrToCurrentLocale.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using ObviVik.Commons.Extensions;
using ObviVik.Controls.ViewModels.Popups;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms.Xaml;

namespace ObviVik.Controls.Extensions
{
    public static class PopupExtensions
    {
        public static async Task Show(this PopupPage page, bool animated = true)
        {
            await PopupNavigation.Instance.PushAsync(page, animated);
        }

        public static async Task Hide(this PopupPage page, bool animated = true)
        {
            await PopupNavigation.Instance.RemovePageAsync(page, animated);
        }

        public static async Task ShowNotImplemented(this object c)
        {
            var popup = Create("La prochaine fois".TranslateFromFrToCurrentLocale(), "Cette fonctionnalité n'est pas encore disponible".TranslateFromFrToCurrentLocale(), new[] { "Ok".TranslateFromFrToCurrentLocale() });
            await popup.Show(true);
        }

        /// <summary>
        /// The string the method is called on becomes the message. A null title falls back to the
        /// translated default title.
        /// </summary>
        public static async Task ShowErrorPopup(this string errorMessage, string title = null, bool waitForResult = false)
        {
            var popup = Create(title ?? "Erreur".TranslateFromFrToCurrentLocale(), errorMessage, new[] { "Ok".TranslateFromFrToCurrentLocale() });
            await Show(popup, waitForResult);
        }

        public static async Task ShowMessagePopup(this string message, string title = null, bool waitForResult = false)
        {
            var popup = Create(title ?? "Info".TranslateFromFrToCurrentLocale(), message, new[] { "Ok".TranslateFromFrToCurrentLocale() });
            await Show(popup, waitForResult);
        }

        /// <summary>
        /// Returns the Index reported by the popup, which is the position of the pressed label in
        /// buttons.
        /// </summary>
        public static async Task<int> ShowPopupWithButtons(string title, string message, params string[] buttons)
        {
            var popup = Create(title, message, buttons);
            var result = await popup.ShowAndWaitForResult(true);
            return result.Index;
        }

        /// <summary>
        /// Labels and values stay paired by position. For example, with buttons (("A", x), ("B",
        /// y)), a result Index of 1 returns y.
        /// </summary>
        public static async Task<TResult> ShowPopupWithButtons<TResult>(string title, string message, params (string Label, TResult Value)[] buttons)
        {
            var popup = Create(title, message, buttons.Select(x => x.Label).ToArray());
            var result = await popup.ShowAndWaitForResult(true);
            return buttons[result.Index].Value;
        }

        public static async Task<bool> ShowOkCancelPopup(string title, string message, string ok = null, string cancel = null)
        {
            // Cancel is placed first and Ok second, so the result is true only when Index is 1,
            // the second button.
            var popup = Create(title, message, new[] {cancel ?? "Annuler".TranslateFromFrToCurrentLocale(), ok ?? "Ok".TranslateFromFrToCurrentLocale()});
            var result = await popup.ShowAndWaitForResult(true);

            return result.Index == 1;
        }

        public static Task<bool> ShowYesNoPopup(string title, string message, string yes = null, string no = null)
        {
            // Reuses the Ok/Cancel popup with translated defaults. yes takes the Ok slot, so true
            // means the user chose yes.
            return ShowOkCancelPopup(title, message, yes ?? "Oui".TranslateFromFrToCurrentLocale(), no ?? "Non".TranslateFromFrToCurrentLocale());
        }

        private static ClassicPopupViewModel Create(string title, string message, params string[] buttons)
        {
            // Whether each call gets a new instance depends on how ClassicPopupViewModel is
            // registered in BaseStartup.Services.
            var popup = BaseStartup.Services.GetService<ClassicPopupViewModel>();
            popup.Title = title;
            popup.Message = message;
            popup.SetButtons(buttons);

            return popup;
        }

        /// <summary>
        /// When true, the returned task completes only once ShowAndWaitForResult finishes. When
        /// false, the view model's own Show is used and its result is not read.
        /// </summary>
        private static Task Show(ClassicPopupViewModel popup, bool waitForResult)
        {
            return waitForResult ? popup.ShowAndWaitForResult(true) : popup.Show(true);
        }

        public static Task HideIfCreated(this Lazy<ClassicPopupViewModel> popup)
        {
            // Only a popup that was actually created gets hidden, so a Lazy that was never read is
            // not made to build a popup just to close it.
            if(popup.IsValueCreated)
            {
                return popup.Value.Hide(true);
            }

            return Task.CompletedTask;
        }
    }
}
