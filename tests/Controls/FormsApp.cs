/*
 * Builds the small app that the Forms tests run against. A test collection turns off parallel
 * runs, and TestStartup supplies environment settings to BaseStartup and registers the first view,
 * the menu, the OAuth2 configuration and the pages. The page and view model classes count their
 * lifecycle calls. Person acts as the user: it walks the element tree, reads popup texts, taps
 * buttons and waits for conditions. Start can be called by every test, because it makes an
 * Application only when none exists yet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Example;
using FormsPlatform;
using HttpLibs.Authentications;
using Microsoft.Extensions.DependencyInjection;
using ObviVik.Commons.Services;
using ObviVik.Controls;
using ObviVik.Controls.Pages;
using ObviVik.Controls.Services;
using ObviVik.Controls.ViewModels;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xunit;

namespace Tests.Controls
{
    /// <summary>
    /// Tests in this collection share Application.Current, BaseStartup.Services and the popup
    /// stack, so they must not run side by side.
    /// </summary>
    [CollectionDefinition("Forms", DisableParallelization = true)]
    public class FormsCollection
    {
    }

    /// <summary>An app's part: its startup, first page, menu, pages and navigation parameter.</summary>
    public class TestStartup : BaseStartup
    {
        private readonly string _baseUrl;

        public TestStartup(string baseUrl = "http://127.0.0.1:9/")
        {
            _baseUrl = baseUrl;
        }

        protected override string Environment => "Test";
        protected override string HttpClientName => "api";
        protected override string BaseUrl => _baseUrl;
        protected override string TargetHost => "test.host";
        protected override bool IsAlpha => true;

        public static void Start(string baseUrl = "http://127.0.0.1:9/")
        {
            // The platform is set up before any Application is made.
            StubPlatform.Init();
            if (Application.Current == null)
                new Application();

            // The callback adds the app's own services. The pages are transient, so each one
            // resolved is a new page with its own view model.
            new TestStartup(baseUrl).Init((_, services) =>
            {
                services.AddSingleton<IFirstViewService, FirstViews>();
                services.AddSingleton<IBurgerMenuViewModel, Menu>();
                services.AddSingleton<IOAuth2Configuration, TokenServerConfiguration>();
                services.AddTransient<FirstPage>();
                services.AddTransient<ParameterPage>();
            });
        }
    }

    public class FirstViews : IFirstViewService
    {
        /// <summary>
        /// The flag is kept on the page so a test can tell a page shown at app start from a later
        /// one.
        /// </summary>
        public Page FirstPage(bool isAppStarting) => new FirstPage { IsStarting = isAppStarting };
    }

    public class Menu : IBurgerMenuViewModel
    {
        public bool IsMenuOpened { get; set; }
    }

    public class FirstPage : BasePage
    {
        public FirstPage()
        {
            // Each page makes its own view model, so the counters start at zero for every page.
            BindingContext = new TestViewModel();
        }

        public bool IsStarting { get; set; }
    }

    public class TestViewModel : BaseViewModel
    {
        public int Appearing { get; private set; }
        public int Disappearing { get; private set; }

        /// <summary>
        /// Both overrides only count calls, so tests can check that each lifecycle step ran exactly
        /// once.
        /// </summary>
        public override Task OnAppearing()
        {
            Appearing++;
            return Task.CompletedTask;
        }

        public override Task OnDisappearing()
        {
            Disappearing++;
            return Task.CompletedTask;
        }
    }

    public class Parameter : INavigationParameter
    {
        public string Value { get; set; }
    }

    public class ParameterPage : BasePage
    {
        /// <summary>
        /// The Parameter is supplied by the container when the page is resolved from the services.
        /// </summary>
        public ParameterPage(Parameter parameter)
        {
            Parameter = parameter;
        }

        public Parameter Parameter { get; }
    }

    public static class Person
    {
        /// <summary>
        /// Walks the logical tree depth-first, each element before its children.
        /// </summary>
        public static IEnumerable<Element> Descendants(this Element element) =>
            ((IElementController)element).LogicalChildren.SelectMany(x => new[] { x }.Concat(x.Descendants()));

        /// <summary>
        /// The popup added last, or null when no popup is open.
        /// </summary>
        public static PopupPage TopPopup => PopupNavigation.Instance.PopupStack.LastOrDefault();

        /// <summary>
        /// Joins label and button texts in tree order with "|" and skips every other element, so a
        /// popup reads "title|message|button".
        /// </summary>
        public static string Texts(this Element page) =>
            string.Join("|", page.Descendants().Select(x => x is Label l ? l.Text : x is Button b ? b.Text : null).Where(x => x != null));

        /// <summary>Taps the button with that text on the popup on top.</summary>
        public static void Tap(string text) =>
            ((IButtonController)TopPopup.Descendants().OfType<Button>().Single(x => x.Text == text)).SendClicked();

        /// <summary>
        /// Lets the Forms tests pass a plain condition to the shared polling wait.
        /// </summary>
        public static async Task Eventually(Func<bool> condition) =>
            await Commons.CommonsTests.Eventually(() => Task.FromResult(condition()));
    }
}
