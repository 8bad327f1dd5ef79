/*
 * Drives the error handling, loader, refresh and view model parts of the controls layer against a
 * real Forms app that TestStartup.Start builds. The tests belong to the "Forms" collection because
 * they share the application, the service provider and the popup stack. Loader builds the
 * component under test from an ErrorComponent and a RefreshComponent, and the given action becomes
 * the refresh, which lets tests count retries. Popups are read and tapped through the Person
 * helpers, in the way a user would.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using HttpLibs.Exceptions;
using Microsoft.Extensions.DependencyInjection;
using ObviVik.Controls;
using ObviVik.Controls.Errors;
using ObviVik.Controls.Pages.Popups;
using ObviVik.Controls.Services;
using ObviVik.Controls.ViewModels;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xunit;
using static Tests.Controls.Person;
using ErrorType = HttpLibs.Exceptions.AccessDataException.ErrorType;

namespace Tests.Controls
{
    [Collection("Forms")]
    public class ErrorAndViewModelTests
    {
        private static LoaderComponent Loader(Action refresh) => new LoaderComponent(new ErrorComponent(), new RefreshComponent(refresh));

        [Fact]
        public async Task ErrorHandlerPrefersItsHandlerThenTheLoaderThenAPopupAndTracksEachError()
        {
            TestStartup.Start();
            var reports = new StringWriter();
            var standardError = Console.Error;
            // Standard error is captured to count the crash reports and is put back in the finally
            // block even if an assertion fails.
            Console.SetError(reports);
            try
            {
                Func<Task> notFound = () => throw new AccessDataException(ErrorType.NotFound);
                var loader = Loader(() => { });
                AccessDataException handled = null;

                // A HandleAccessData handler wins over the loader: it receives the exception and
                // the loader stays Refreshing instead of showing the error.
                await ErrorHandler.With(notFound).HandleAccessData(e => handled = e).WithLoader(loader).Execute();
                Assert.Equal(ErrorType.NotFound, handled.Type);
                Assert.Equal(LoaderComponent.LoaderState.Refreshing, loader.State);

                // Without a handler, the loader takes the error and shows the message for its
                // category.
                await ErrorHandler.With(notFound).WithLoader(loader).Execute();
                Assert.Equal(LoaderComponent.LoaderState.Error, loader.State);
                Assert.Equal("Nous ne trouvons pas cet élément", loader.Error.ErrorString);

                // With neither a handler nor a loader, a popup is shown. Its task only ends once
                // the popup is answered, so it is kept, Ok is tapped, and then it is awaited.
                var popup = ErrorHandler.With(notFound).Execute();
                Assert.Equal("Erreur|Nous ne trouvons pas cet élément|Ok", TopPopup.Texts());
                Tap("Ok");
                await popup;

                // An exception that is not an AccessDataException gets the generic message.
                popup = ErrorHandler.With(() => throw new InvalidOperationException()).Execute();
                Assert.Equal("Erreur|Une erreur est survenue, veuillez réessayer|Ok", TopPopup.Texts());
                Tap("Ok");
                await popup;

                Exception other = null;
                // Handle takes any exception type and is preferred over the loader.
                await ErrorHandler.With(() => throw new InvalidOperationException())
                    .Handle(e => { other = e; }).WithLoader(loader).Execute();
                Assert.IsType<InvalidOperationException>(other);

                var indicator = new ActivityIndicatorComponent();
                var shownWhileRunning = false;
                // The indicator is on while the action runs and off after it, even when the action
                // throws.
                await ErrorHandler.With(() => { shownWhileRunning = indicator.IsEnabled; throw new Exception(); })
                    .WithActivityIndicator(indicator).WithLoader(loader).Execute();
                Assert.True(shownWhileRunning);
                Assert.False(indicator.IsEnabled);
                Assert.Equal("Une erreur est survenue, veuillez réessayer", loader.Error.ErrorString);

                // All six Execute calls above write one crash report each, the handled ones
                // included.
                Assert.Equal(6, Regex.Matches(reports.ToString(), @"\[crash report\]").Count);
            }
            finally
            {
                Console.SetError(standardError);
            }
        }

        [Fact]
        public void EachAccessDataCategoryShowsItsMessage()
        {
            // Forbidden and UnAuthorized share a message, and so do StatusCodeError, ServerError
            // and Unknown. The loop visits every enum value, so a category missing from this table
            // throws KeyNotFoundException.
            var expected = new Dictionary<ErrorType, string>
            {
                [ErrorType.NoInternetConnexion] = "Aucune connexion internet disponible",
                [ErrorType.Timeout] = "Impossible de se connecter, veuillez réessayer",
                [ErrorType.Forbidden] = "Vous n'avez pas le droit d'accéder à cet élément",
                [ErrorType.UnAuthorized] = "Vous n'avez pas le droit d'accéder à cet élément",
                [ErrorType.InvalidAppVersion] = "Votre application nécessite une mise à jour",
                [ErrorType.NotFound] = "Nous ne trouvons pas cet élément",
                [ErrorType.StatusCodeError] = "Une erreur est survenue, veuillez réessayer",
                [ErrorType.ServerError] = "Une erreur est survenue, veuillez réessayer",
                [ErrorType.Unknown] = "Une erreur est survenue, veuillez réessayer",
            };
            var loader = Loader(() => { });

            foreach (var type in Enum.GetValues<ErrorType>())
            {
                new AccessDataException(type).ShowError(loader);
                Assert.Equal(expected[type], loader.Error.ErrorString);
            }
        }

        [Fact]
        public async Task LoaderGoesThroughItsStatesAndAnErrorRetriesWithARefresh()
        {
            var refreshes = 0;
            var loader = Loader(() => refreshes++);

            loader.NormalState();
            Assert.Equal(LoaderComponent.LoaderState.Normal, loader.State);
            loader.EmptyState();
            Assert.Equal(LoaderComponent.LoaderState.Empty, loader.State);

            // WrapForError catches the throw, shows the message it was given, and marks the error
            // as retryable.
            await loader.WrapForError(() => throw new Exception(), "Raté");
            Assert.Equal(LoaderComponent.LoaderState.Error, loader.State);
            Assert.True(loader.Error.HasError);
            Assert.True(loader.Error.CanRetry);
            Assert.Equal("Raté", loader.Error.ErrorString);

            // Retry clears the error, moves to Refreshing and calls the refresh action once.
            loader.Error.RetryCommand.Execute(null);
            Assert.Equal(LoaderComponent.LoaderState.Refreshing, loader.State);
            Assert.False(loader.Error.HasError);
            Assert.Equal(1, refreshes);

            // The indicator's refresh goes through the same loader refresh, so the count reaches
            // 2.
            await new ActivityIndicatorComponent().ExecuteRefreshWithIndicator(loader);
            Assert.Equal(2, refreshes);
        }

        [Fact]
        public async Task RefreshIgnoresARefreshWhileOneRuns()
        {
            var gate = new TaskCompletionSource<bool>();
            var runs = new List<bool>();
            // The gate keeps the first refresh running so that the next calls arrive while it is
            // busy.
            var refresh = new RefreshComponent(async force => { runs.Add(force); await gate.Task; });

            var first = refresh.ExecuteRefresh();
            Assert.True(refresh.IsRefreshing);
            // Both the forced call and the command are ignored while the first refresh runs: runs
            // gains nothing from them.
            await refresh.ExecuteRefresh(force: true);
            refresh.Command.Execute(null);
            gate.SetResult(true);
            await first;
            Assert.False(refresh.IsRefreshing);

            // The second entry in runs is true, so the command refreshes with force set. The
            // forced call at the earlier step added nothing.
            refresh.Command.Execute(null);
            await Eventually(() => runs.Count == 2);
            Assert.Equal(new[] { false, true }, runs);
        }

        [Fact]
        public async Task ViewModelsGoBackOpenTheMenuAndGetTheirPageOnAppearing()
        {
            TestStartup.Start();
            var navigation = BaseStartup.Services.GetService<NavigationPage>();
            var page = new FirstPage();
            var viewModel = (TestViewModel)page.BindingContext;

            await navigation.PushAsync(page);
            // Appearing hands the page to its view model and calls OnAppearing once.
            page.SendAppearing();
            Assert.Same(page, viewModel.Page);
            Assert.Equal(1, viewModel.Appearing);

            viewModel.BackCommand.Execute(null);
            // Going back is asynchronous, so the stack is polled until one page is left.
            await Eventually(() => navigation.Navigation.NavigationStack.Count == 1);

            viewModel.OpenMenuCommand.Execute(null);
            // The command opens the menu on the singleton registered by TestStartup.
            Assert.True(BaseStartup.Services.GetService<IBurgerMenuViewModel>().IsMenuOpened);

            var popup = new ClassicPopup { BindingContext = viewModel };
            await PopupNavigation.Instance.PushAsync(popup);
            // A popup bound to the view model becomes its Page, and removing it calls
            // OnDisappearing once.
            Assert.Same(popup, viewModel.Page);
            await PopupNavigation.Instance.RemovePageAsync(popup);
            Assert.Equal(1, viewModel.Disappearing);
        }
    }
}
