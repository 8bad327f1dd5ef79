/*
 * Drives navigation on the single NavigationPage held in the container, resolving each target page
 * from the service provider as it is pushed. Parameterised pushes hand the parameter to the
 * parameter service first, then push as usual. A flyout page registered through
 * RegisterMasterDetail acts as the root whose detail ShowInMasterDetail swaps. Back uses that
 * flyout to open the burger menu instead of popping.
 */
using System;
using System.Threading.Tasks;
using ObviVik.Commons.Services;
using ObviVik.Controls.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Xamarin.Forms;

namespace ObviVik.Controls.Services
{
    public class NavigationService : INavigationService
    {
        private readonly IServiceProvider _services;
        private readonly INavigationParameterService _parameterService;
        private FlyoutPage _masterDetail;

        public NavigationService(IServiceProvider services, INavigationParameterService parameterService)
        {
            _services = services;
            _parameterService = parameterService;
        }


        public async Task Push<TPage>() where TPage : Page
        {
            await NavigationPage().PushAsync(_services.GetService<TPage>(), true);
        }

        public Task Push<TPage, TNavigationParameter>(TNavigationParameter parameter) where TNavigationParameter : INavigationParameter where TPage : Page
        {
            // Added before the page is resolved, so anything constructed with the page can already
            // find it in the parameter service.
            _parameterService.Add(parameter);
            return Push<TPage>();
        }

        public async Task Pop()
        {
            await NavigationPage().PopAsync();
        }

        public async Task PushModal<TPage>() where TPage : Page
        {
            await NavigationPage().Navigation.PushModalAsync(_services.GetService<TPage>(), true);
        }

        public Task PushModal<TPage, TNavigationParameter>(TNavigationParameter parameter) where TNavigationParameter : INavigationParameter where TPage : Page
        {
            _parameterService.Add(parameter);
            return PushModal<TPage>();
        }

        public async Task PopModal()
        {
            await NavigationPage().Navigation.PopModalAsync();
        }


        public async Task Back()
        {
            var navigationPage = NavigationPage();
            // Back closes the top modal first; on the flyout root it opens the menu rather than
            // popping; otherwise it pops one page.
            if (navigationPage.Navigation.ModalStack.Count > 0)
            {
                await PopModal();
            }
            else if (navigationPage.CurrentPage == _masterDetail)
            {
                _services.GetService<IBurgerMenuViewModel>().IsMenuOpened = true;
            }
            else
            {
                await Pop();
            }
        }

        public async Task ReplaceFirstView()
        {
            var navigationPage = NavigationPage();
            // Pops without animation, pushes a fresh first page, then removes the old root,
            // leaving the new page alone on the stack as root.
            await navigationPage.PopToRootAsync(false);
            var main = navigationPage.CurrentPage;
            await navigationPage.PushAsync(_services.GetService<IFirstViewService>().FirstPage(false));

            navigationPage.Navigation.RemovePage(main);
        }

        public async Task ShowInMasterDetail(Type pageType)
        {
            // Requires RegisterMasterDetail to have run; a type that is not registered, or is not
            // a Page, leaves Detail null and records a null view model type.
            _masterDetail.Detail = _services.GetService(pageType) as Page;
            if (_masterDetail is IRootFlyoutPage root)
                root.DetailViewModelType = _masterDetail.Detail?.BindingContext?.GetType();

            await NavigationPage().PopToRootAsync();
        }

        public Task ShowInMasterDetail<TPage>()
        {
            return ShowInMasterDetail(typeof(TPage));
        }

        public void RegisterMasterDetail(FlyoutPage masterDetailPage)
        {
            _masterDetail = masterDetailPage;
        }


        /// <summary>
        /// Resolved on every call, and the container holds it as a singleton, so all methods act on
        /// the same stack.
        /// </summary>
        private NavigationPage NavigationPage()
        {
            return _services.GetService<NavigationPage>();
        }
    }
}
