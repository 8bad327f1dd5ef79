/*
 * Page navigation: pushes and pops on the stack or modally, optionally with a parameter, and shows
 * pages in the detail of a registered flyout.
 */
using System;
using System.Threading.Tasks;
using ObviVik.Commons.Services;
using Xamarin.Forms;

namespace ObviVik.Controls.Services
{
    public interface INavigationService
    {
        Task Push<TPage>() where TPage : Page;
        /// <summary>
        /// The parameter type is constrained to INavigationParameter, so only types marked with it
        /// can be passed.
        /// </summary>
        Task Push<TPage, TNavigationParameter>(TNavigationParameter parameter) where TNavigationParameter : INavigationParameter where TPage : Page;
        Task Pop();
        Task PushModal<TPage>() where TPage : Page;
        Task PushModal<TPage, TNavigationParameter>(TNavigationParameter parameter) where TNavigationParameter : INavigationParameter where TPage : Page;
        Task PopModal();
        Task Back();
        Task ReplaceFirstView();
        Task ShowInMasterDetail(Type pageType);
        Task ShowInMasterDetail<TPage>();
        void RegisterMasterDetail(FlyoutPage masterDetailPage);
    }
}
