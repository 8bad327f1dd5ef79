/*
 * Builds the app's dependency-injection container once and publishes it through the static
 * Services property, which views and view models read directly. Init creates a generic host from
 * in-memory command-line style settings. It then runs the platform callback and the three
 * protected registration hooks, in that order. Subclasses supply the environment, HTTP client
 * name, base URL, target host header and alpha flag. They may override any hook to add or replace
 * registrations.
 */
using System;
using System.Net.Http;
using System.Reflection;
using ObviVik.Commons.Services;
using ObviVik.Controls.Pages.Popups;
using ObviVik.Controls.Services;
using ObviVik.Controls.ViewModels;
using ObviVik.Controls.ViewModels.Popups;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Plugin.Media;
using Polly;
using Rg.Plugins.Popup.Pages;
using Xamarin.Essentials;
using Xamarin.Forms;
using HttpLibs;
using HttpLibs.Authentications;

namespace ObviVik.Controls
{
    public abstract class BaseStartup
    {
        /// <summary>
        /// Stays null until Init has built the host, so every static lookup elsewhere requires Init
        /// to have completed first.
        /// </summary>
        public static IServiceProvider Services { get; private set; }
        protected abstract string Environment { get; }
        protected abstract string HttpClientName { get; }
        protected abstract string BaseUrl { get; }
        protected abstract string TargetHost { get; }
        protected abstract bool IsAlpha { get; }


        public virtual void Init(Action<HostBuilderContext, IServiceCollection> configureNativeServices)
        {
            Services = new HostBuilder().ConfigureHostConfiguration(c =>
                {
                    // ContentRoot and Environment are host setting keys, so the app data directory
                    // becomes the content root and the subclass's Environment becomes the hosting
                    // environment name.
                    c.AddCommandLine(new[]
                    {
                        $"ContentRoot={FileSystem.AppDataDirectory}",
                        $"Environment={Environment}",
                    });
                })
                .ConfigureServices((c, x) =>
                {
                    // Order matters when a service type is registered twice: a plain GetService
                    // returns the last registration, so the shared hooks below override platform
                    // registrations of the same type.
                    configureNativeServices(c, x);
                    ConfigureServices(c, x);
                    ConfigureViews(c, x);
                    ConfigureViewModels(c, x);
                })
                .Build().Services;
        }

        protected virtual void ConfigureServices(HostBuilderContext context, IServiceCollection services)
        {
            // The named client times out after one minute and sends a TARGET-HOST header on every
            // request; ConfigureHttpClient lets subclasses extend the builder further.
            ConfigureHttpClient(services.AddHttpClient(HttpClientName, client =>
                {
                    client.Timeout = TimeSpan.FromMinutes(1);
                    client.BaseAddress = new Uri(BaseUrl);
                    client.DefaultRequestHeaders.Add("TARGET-HOST", TargetHost);
                }).AddMobilePolicies().AddOAuth2Policy());
            services.AddSingleton<IRequestService>(s => new RequestService(s.GetService<IHttpClientFactory>(), HttpClientName));
            services.AddSingleton<IAuthenticationService, AuthenticationService>();
            services.AddSingleton<IUserStorageService, TokenStorageService>();
            // Alpha builds get Debug level and 10000 as the second argument, other builds get
            // Warning and 1000; the factory runs lazily, so registering IStorageService on the
            // next line is enough.
            services.AddSingleton<IDebugLogService>(s => new DebugLogService(IsAlpha ? LogLevel.Debug : LogLevel.Warning, IsAlpha ? 10000 : 1000, s.GetService<IStorageService>()));
            services.AddSingleton<IStorageService, KeyValueStorageService>();
            services.AddSingleton<INavigationService, NavigationService>();
        }

        protected virtual void ConfigureViews(HostBuilderContext context, IServiceCollection services)
        {
            services.AddTransient<ClassicPopup>();
            services.AddTransient<YesNoPopup>();
            // The first page comes from the static Services rather than the factory's provider,
            // which works because this singleton is only created after Init has assigned it.
            services.AddSingleton(s => new NavigationPage(Services.GetService<IFirstViewService>().FirstPage(true)));
        }

        protected virtual void ConfigureViewModels(HostBuilderContext context, IServiceCollection services)
        {
            services.AddNavigationParametersResolution(GetType().Assembly);

            services.AddTransient<ClassicPopupViewModel>();
            services.AddTransient<YesNoPopupViewModel>();
        }

        protected virtual IHttpClientBuilder ConfigureHttpClient(IHttpClientBuilder builder)
        {
            return builder;
        }
    }
}
