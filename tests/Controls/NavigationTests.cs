/*
 * Drives the navigation service against the app's root NavigationPage and reads the page stacks
 * back to check each move. It also checks that token storage round-trips a record through secure
 * storage. Each Forms test first calls TestStartup.Start and then resolves both the navigation
 * service and the NavigationPage from BaseStartup.Services, so the assertions look at the same
 * page the service moves. The Forms collection keeps these tests from running in parallel with the
 * other tests that share those static services.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using HttpLibs.Authentications;
using Microsoft.Extensions.DependencyInjection;
using ObviVik.Controls;
using ObviVik.Controls.Services;
using ObviVik.Controls.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace Tests.Controls
{
    [Collection("Forms")]
    public class NavigationTests
    {
        /// <summary>
        /// A FlyoutPage that also carries the IRootFlyoutPage property; the flyout test reads
        /// DetailViewModelType back to see which view model went with the page shown as detail.
        /// </summary>
        private class RootFlyout : FlyoutPage, IRootFlyoutPage
        {
            public Type DetailViewModelType { get; set; }
        }

        [Fact]
        public async Task NavigationPushesPopsAndGoesBackModalFirst()
        {
            TestStartup.Start();
            var navigation = BaseStartup.Services.GetService<INavigationService>();
            var page = BaseStartup.Services.GetService<NavigationPage>();

            // Stack count trace: the startup root plus FirstPage plus ParameterPage gives the
            // three entries expected once the modal is gone.
            await navigation.Push<FirstPage>();
            await navigation.Push<ParameterPage, Parameter>(new Parameter { Value = "pushed" });
            Assert.Equal("pushed", Assert.IsType<ParameterPage>(page.CurrentPage).Parameter.Value);
            await navigation.PushModal<ParameterPage, Parameter>(new Parameter { Value = "modal" });
            Assert.Equal("modal", ((ParameterPage)page.Navigation.ModalStack.Single()).Parameter.Value);

            // Back closes the modal first and leaves the navigation stack alone, so the three
            // pages stay.
            await navigation.Back();
            Assert.Empty(page.Navigation.ModalStack);
            Assert.Equal(3, page.Navigation.NavigationStack.Count);
            // Here Back pops ParameterPage and Pop removes FirstPage, which leaves only the root.
            await navigation.Back();
            await navigation.Pop();
            Assert.Single(page.Navigation.NavigationStack);

            await navigation.PushModal<FirstPage>();
            await navigation.PopModal();
            Assert.Empty(page.Navigation.ModalStack);

            // ReplaceFirstView is expected to drop every page and install a fresh FirstPage as the
            // single root. That page differs from the root kept here and has IsStarting false,
            // unlike the root built at startup.
            var root = page.RootPage;
            await navigation.Push<FirstPage>();
            await navigation.ReplaceFirstView();
            var first = Assert.IsType<FirstPage>(Assert.Single(page.Navigation.NavigationStack));
            Assert.NotSame(root, first);
            Assert.False(first.IsStarting);
        }

        [Fact]
        public async Task FlyoutPageShowsItsDetailAndBackOpensTheMenu()
        {
            TestStartup.Start();
            var navigation = BaseStartup.Services.GetService<INavigationService>();
            var page = BaseStartup.Services.GetService<NavigationPage>();
            var flyout = new RootFlyout { Flyout = new ContentPage { Title = "menu" }, Detail = new ContentPage() };
            // Registering the flyout before ShowInMasterDetail gives the service the page whose
            // Detail it will replace.
            navigation.RegisterMasterDetail(flyout);
            await page.PushAsync(flyout);
            // Removing the startup root leaves the flyout as the only page, so Back has nothing to
            // pop. The test expects Back to open the burger menu instead while the flyout stays
            // current.
            page.Navigation.RemovePage(page.RootPage);

            await navigation.ShowInMasterDetail<FirstPage>();
            Assert.IsType<FirstPage>(flyout.Detail);
            Assert.Equal(typeof(TestViewModel), flyout.DetailViewModelType);

            await navigation.Back();
            Assert.True(BaseStartup.Services.GetService<IBurgerMenuViewModel>().IsMenuOpened);
            Assert.Same(flyout, page.CurrentPage);
        }

        /// <summary>
        /// Runs without TestStartup and uses only TokenStorageService and Xamarin.Essentials
        /// SecureStorage.
        /// </summary>
        [Fact]
        public void TokenStorageKeepsTheRecordInSecureStorageAndReadsAnUnreadableOneAsNull()
        {
            var storage = new TokenStorageService();
            storage.Store(new StorageModel { AccessToken = "a", RefreshToken = "r", ExpireDate = new DateTime(2030, 1, 2) });

            Assert.True(storage.Has());
            // A second instance reads the same record, so the data lives in secure storage under
            // the key checked below, not in the instance.
            Assert.Equal("r", new TokenStorageService().Get().RefreshToken);
            Assert.Equal(new DateTime(2030, 1, 2), storage.Get().ExpireDate);

            // The stored value is JSON text that holds the fields under their property names.
            Assert.Contains("\"RefreshToken\":\"r\"", SecureStorage.GetAsync("TokenStorageKey").Result);
            // The key is overwritten with text that is not JSON: Has still sees a value, while Get
            // yields null instead of throwing.
            SecureStorage.SetAsync("TokenStorageKey", "{not json").Wait();
            Assert.True(storage.Has());
            Assert.Null(storage.Get());

            // After Delete, both checks report that nothing is stored.
            storage.Delete();
            Assert.False(storage.Has());
            Assert.Null(storage.Get());
        }
    }
}
