/*
 * Checks what TestStartup.Start leaves in BaseStartup.Services: the concrete class behind each
 * service interface, the debug log level, the settings of the named api HTTP client, and one
 * shared NavigationPage whose root is a starting FirstPage.
 */
using System;
using System.Linq;
using System.Net.Http;
using HttpLibs;
using HttpLibs.Authentications;
using Microsoft.Extensions.DependencyInjection;
using ObviVik.Commons.Services;
using ObviVik.Controls;
using ObviVik.Controls.Pages.Popups;
using ObviVik.Controls.Services;
using ObviVik.Controls.ViewModels.Popups;
using Xamarin.Forms;
using Xunit;

namespace Tests.Controls
{
    [Collection("Forms")]
    public class StartupTests
    {
        [Fact]
        public void InitBuildsEveryServiceAndStartsOnTheFirstPage()
        {
            TestStartup.Start();
            var services = BaseStartup.Services;

            Assert.IsType<RequestService>(services.GetService<IRequestService>());
            Assert.IsType<AuthenticationService>(services.GetService<IAuthenticationService>());
            Assert.IsType<TokenStorageService>(services.GetService<IUserStorageService>());
            Assert.IsType<DebugLogService>(services.GetService<IDebugLogService>());
            Assert.Equal(LogLevel.Debug, services.GetService<IDebugLogService>().MinLogLevel);
            Assert.IsType<KeyValueStorageService>(services.GetService<IStorageService>());
            Assert.IsType<NavigationService>(services.GetService<INavigationService>());
            Assert.NotNull(services.GetService<ClassicPopupViewModel>());
            Assert.NotNull(services.GetService<YesNoPopupViewModel>());
            Assert.NotNull(services.GetService<INavigationParameterService>());

            // The test expects the api client to carry the base address, a TARGET-HOST default
            // header and a one-minute timeout.
            var client = services.GetService<IHttpClientFactory>().CreateClient("api");
            Assert.Equal(new Uri("http://127.0.0.1:9/"), client.BaseAddress);
            Assert.Equal("test.host", client.DefaultRequestHeaders.GetValues("TARGET-HOST").Single());
            Assert.Equal(TimeSpan.FromMinutes(1), client.Timeout);

            // Resolving NavigationPage twice must return the same instance, so the navigation
            // service and the tests act on one page. Its root FirstPage has IsStarting set.
            var navigation = services.GetService<NavigationPage>();
            Assert.True(Assert.IsType<FirstPage>(navigation.RootPage).IsStarting);
            Assert.Same(navigation, services.GetService<NavigationPage>());
        }
    }
}
