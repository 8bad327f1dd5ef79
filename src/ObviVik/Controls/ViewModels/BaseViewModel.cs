/*
 * Base for view models bound to BasePage. It exposes the page, a busy indicator, back and menu
 * commands, and asynchronous appearing and disappearing hooks that derived classes override.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using ObviVik.Commons;
using ObviVik.Commons.Commands;
using ObviVik.Controls.Services;
using Microsoft.Extensions.DependencyInjection;
using Xamarin.Forms;

namespace ObviVik.Controls.ViewModels
{
    public abstract class BaseViewModel : NotifyPropertyChangedObject
    {
        private INavigationService _navigationService;
        /// <summary>
        /// Resolved on first use from the static container and then cached, so BaseStartup.Init
        /// must have run before this is read.
        /// </summary>
        protected INavigationService NavigationService => _navigationService ?? (_navigationService = BaseStartup.Services.GetService<INavigationService>());

        public Page Page { get; set; }

        public ActivityIndicatorComponent ActivityIndicator { get; }

        public ICommand BackCommand { get; }

        public ICommand OpenMenuCommand { get; }


        protected BaseViewModel()
        {
            BackCommand = new AsyncCommand(BackAction);
            OpenMenuCommand = new Command(OpenMenuAction);
            ActivityIndicator = new ActivityIndicatorComponent();
        }

        public virtual Task OnAppearing()
        {
            return Task.CompletedTask;
        }

        public virtual Task OnDisappearing()
        {
            return Task.CompletedTask;
        }

        protected virtual async Task BackAction()
        {
            await NavigationService.Back();
        }


        private void OpenMenuAction()
        {
            // Opens the menu through whichever IBurgerMenuViewModel the container returns.
            BaseStartup.Services.GetService<IBurgerMenuViewModel>().IsMenuOpened = true;
        }
    }
}
