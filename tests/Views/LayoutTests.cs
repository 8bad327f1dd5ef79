/*
 * Builds the library's layout controls in memory, drives them through their view models, commands
 * and simulated taps, and checks the visibility, bindings, padding and grid positions that result.
 * Each test makes its own views, but all of them share Application.Current, its resource
 * dictionary and the OBVIVIK_PLATFORM environment variable. The Forms collection keeps xUnit from
 * running these tests in parallel with the rest of that collection, and the constructor calls
 * TestStartup.Start on every new instance, which xUnit creates once per test. Taps go through Tap,
 * which needs the view to carry exactly one TapGestureRecognizer.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using ObviVik.Controls.Controls;
using ObviVik.Controls.Pages;
using ObviVik.Controls.ViewModels;
using Tests.Controls;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using IOSPage = Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page;
using Xunit;
using State = ObviVik.Controls.ViewModels.LoaderComponent.LoaderState;

namespace Tests.Views
{
    [Collection("Forms")]
    public class LayoutTests
    {
        public LayoutTests()
        {
            TestStartup.Start();
        }

        /// <summary>
        /// Single throws when the view has no tap recognizer or more than one, so the test fails at
        /// once if a control wires its taps differently; SendTapped then runs the recognizer's
        /// command and Tapped event.
        /// </summary>
        internal static void Tap(View view) =>
            view.GestureRecognizers.OfType<TapGestureRecognizer>().Single().SendTapped(view);

        /// <summary>
        /// Runs once with a plain layout and once with HasNestedScrollView set, and the assertions
        /// expect different initial visibility and refresh wiring in the two cases.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void LoaderLayoutShowsContentEmptyOrErrorViewByState(bool nested)
        {
            var refreshes = 0;
            // The refresh delegate returns this task, so the loader stays in Refreshing until
            // gate.SetResult is called; that gap lets the test see IsRefreshing true before
            // completion and false after.
            var gate = new TaskCompletionSource<bool>();
            var loader = new LoaderComponent(new ErrorComponent(), new RefreshComponent(() => { refreshes++; return gate.Task; }));
            var content = new Label();
            var layout = new LoaderLayout { HasNestedScrollView = nested, Loader = loader, ContentView = content };
            // Making the layout a ContentPage's Content gives it a parent; the page itself is not
            // kept.
            new ContentPage { Content = layout };
            // Single also asserts that the layout built exactly one EmptyView and one ErrorView
            // among its descendants.
            var empty = layout.Descendants().OfType<EmptyView>().Single();
            var error = layout.Descendants().OfType<ErrorView>().Single();

            (bool, bool, bool) Shown() => (content.IsVisible, empty.IsVisible, error.IsVisible);
            // The tuple reads content, empty and error visibility in that order; before any state
            // is set only the nested layout shows content, so nested=true expects (true, false,
            // false) and nested=false expects (false, false, false).
            Assert.Equal((nested, false, false), Shown());
            loader.NormalState();
            Assert.Equal((true, false, false), Shown());
            // Each of the three state calls leaves exactly one of the three views visible.
            loader.EmptyState();
            Assert.Equal((false, true, false), Shown());
            loader.ErrorState("Raté");
            Assert.Equal((false, false, true), Shown());

            Assert.Equal("Raté", error.Descendants().OfType<Label>().Single().Text);
            var retry = error.Descendants().OfType<Button>().Single();
            Assert.True(retry.IsVisible);
            ((IButtonController)retry).SendClicked();
            // Clicking retry called the refresh delegate once and put the loader in Refreshing,
            // and visibility falls back to the same tuple as before any state was set.
            Assert.Equal(1, refreshes);
            Assert.Equal(State.Refreshing, loader.State);
            Assert.Equal((nested, false, false), Shown());

            // Only the non-nested layout contains a RefreshView; SingleOrDefault gives null for
            // the nested one, and the ?. comparisons count that null as not refreshing.
            var refreshView = layout.Descendants().OfType<RefreshView>().SingleOrDefault();
            Assert.Equal(nested, refreshView == null);
            Assert.Equal(!nested, refreshView?.IsRefreshing == true);
            gate.SetResult(true);
            Assert.False(refreshView?.IsRefreshing == true);
            // When nested both sides are null; otherwise the RefreshView's Command must be the
            // same instance as the loader's refresh command.
            Assert.Same(refreshView?.Command, nested ? null : loader.Refresh.Command);
        }

        [Fact]
        public void ListViewContentGetsItsOwnPullToRefreshAndErrorViewFollowsCanRetry()
        {
            var gate = new TaskCompletionSource<bool>();
            var loader = new LoaderComponent(new ErrorComponent(), new RefreshComponent(() => gate.Task));
            var list = new ListView();
            // The layout is not kept, because the assertions below read the pull-to-refresh
            // settings it pushed onto the ListView.
            new LoaderLayout { Loader = loader, ContentView = list };

            Assert.True(list.IsPullToRefreshEnabled);
            Assert.Same(loader.Refresh.Command, list.RefreshCommand);
            // RefreshState is called directly rather than through the command, and the list's
            // IsRefreshing tracks the loader until the gate completes.
            loader.RefreshState();
            Assert.True(list.IsRefreshing);
            gate.SetResult(true);
            Assert.False(list.IsRefreshing);

            // This ErrorView stands alone, bound straight to the loader's ErrorComponent, so its
            // visibility follows SetError and ClearError with no LoaderLayout involved.
            var error = new ErrorView { BindingContext = loader.Error };
            loader.Error.SetError("Sans retry");
            Assert.True(error.IsVisible);
            // SetError with only a message leaves the retry button hidden, whereas the ErrorState
            // path in the previous test showed it.
            Assert.False(error.Descendants().OfType<Button>().Single().IsVisible);
            loader.Error.ClearError();
            Assert.False(error.IsVisible);
        }

        /// <summary>
        /// Minimal BasePage whose only content is a NavigationBar with a title label; constructing
        /// one is what fills the safe-area resources checked in the next test.
        /// </summary>
        private class Bar : BasePage
        {
            public NavigationBar NavigationBar { get; } = new NavigationBar { Title = new Label { Text = "Titre" } };

            public Bar()
            {
                Content = NavigationBar;
            }
        }

        [Fact]
        public void NavigationBarShowsItsPartsAndPadsForTheSafeArea()
        {
            var page = new Bar();
            Application.Current.MainPage = page;
            var bar = page.NavigationBar;
            var left = (NavigationBarButton)bar.Children[0];
            var backs = 0;

            // Side padding is 12 and the top is 24 plus the top safe-area inset: with the default
            // inset of 36 that gives 60, and after the resource changes to 50 it becomes 24 + 50 =
            // 74. The changed resource stays in the shared dictionary after this test.
            Assert.Equal(new Thickness(12, 24 + 36, 12, 0), bar.Padding);
            Application.Current.Resources["TopSafeAreaInsets"] = new Thickness(0, 50, 0, 0);
            Assert.Equal(new Thickness(12, 74, 12, 0), bar.Padding);

            // The title sits in grid column 1, the left button is the first child, and the right
            // buttons live in the StackLayout at child index 1.
            Assert.Equal("Titre", ((Label)bar.Children.Single(x => Grid.GetColumn(x) == 1)).Text);
            bar.Icon = NavigationIcon.Back;
            bar.Command = new Command(() => backs++);
            // Icon Back gives the left button the icon_back file image, and tapping it runs
            // bar.Command.
            Assert.Equal("icon_back", ((FileImageSource)left.Source).File);
            Tap(left);
            Assert.Equal(1, backs);

            // Icon None both hides and disables the left button.
            bar.Icon = NavigationIcon.None;
            Assert.False(left.IsVisible);
            Assert.False(left.IsEnabled);

            // Moving the text to the left makes the title column star-sized.
            bar.TextPosition = NavigationBarTextPosition.Left;
            Assert.Equal(GridUnitType.Star, bar.ColumnDefinitions[1].Width.GridUnitType);

            // The command parses its string parameter, so this tap adds 10 and backs goes from 1
            // to 11.
            var right = new NavigationBarButton { Source = "icon_close", Command = new Command<string>(x => backs += int.Parse(x)), CommandParameter = "10" };
            bar.RightButtons.Add(right);
            Assert.Same(right, ((StackLayout)bar.Children[1]).Children.Single());
            Tap(right);
            Assert.Equal(11, backs);
            Assert.Equal(24, right.Children[0].WidthRequest);
        }

        [Fact]
        public void SafeAreaFillsTheInsetResourcesOnAndroidAndFollowsThePageOnIOS()
        {
            var resources = Application.Current.Resources;
            // With the platform variable unset, constructing a page fills the whole insets with 36
            // top and bottom and splits them into top-only and bottom-only resources.
            new Bar();
            Assert.Equal(new Thickness(0, 36, 0, 36), resources["SafeAreaInsets"]);
            Assert.Equal(new Thickness(0, 36, 0, 0), resources["TopSafeAreaInsets"]);
            Assert.Equal(new Thickness(0, 0, 0, 36), resources["BottomSafeAreaInsets"]);

            // With the variable set to iOS, the insets come from the page's iOS safe-area property
            // instead, and 44 top and 34 bottom split into the same three resources.
            Environment.SetEnvironmentVariable("OBVIVIK_PLATFORM", "iOS");
            try
            {
                var page = new Bar();
                IOSPage.SetSafeAreaInsets(page.On<iOS>(), new Thickness(0, 44, 0, 34));
                Assert.Equal(new Thickness(0, 44, 0, 34), resources["SafeAreaInsets"]);
                Assert.Equal(new Thickness(0, 44, 0, 0), resources["TopSafeAreaInsets"]);
                Assert.Equal(new Thickness(0, 0, 0, 34), resources["BottomSafeAreaInsets"]);
            }
            finally
            {
                // Clearing the variable in finally keeps later tests on the default path even when
                // an assertion fails.
                Environment.SetEnvironmentVariable("OBVIVIK_PLATFORM", null);
            }
        }

        [Fact]
        public void LayoutsPlaceTheirChildren()
        {
            // Enabling adds a Grid that holds an ActivityIndicator, and disabling leaves the
            // layout with no children.
            var indicator = new ActivityIndicatorLayout();
            indicator.IsIndicatorEnabled = true;
            Assert.IsType<ActivityIndicator>(((Grid)indicator.Children.Single()).Children.Single());
            indicator.IsIndicatorEnabled = false;
            Assert.Empty(indicator.Children);

            // With MaxColumns 2 the three cells fill row 0 left to right and wrap: (0,0), (0,1),
            // (1,0). Raising it to 3 re-places the existing cells on one row and grows the grid to
            // three column definitions.
            var grid = new AutoArrangeGrid { MaxColumns = 2 };
            var cells = Enumerable.Range(0, 3).Select(_ => new BoxView()).ToList();
            cells.ForEach(grid.Children.Add);
            Assert.Equal(new[] { (0, 0), (0, 1), (1, 0) }, cells.Select(x => (Grid.GetRow(x), Grid.GetColumn(x))));
            grid.MaxColumns = 3;
            Assert.Equal(new[] { (0, 0), (0, 1), (0, 2) }, cells.Select(x => (Grid.GetRow(x), Grid.GetColumn(x))));
            Assert.Equal(3, grid.ColumnDefinitions.Count);

            // Children go along row 0 by default, and after Orientation becomes Vertical they go
            // down column 0 with one row definition per item.
            var bindable = new BindableGrid();
            var items = Enumerable.Range(0, 2).Select(_ => new BoxView()).ToList();
            items.ForEach(bindable.Children.Add);
            Assert.Equal(new[] { (0, 0), (0, 1) }, items.Select(x => (Grid.GetRow(x), Grid.GetColumn(x))));
            bindable.Orientation = ItemsLayoutOrientation.Vertical;
            Assert.Equal(new[] { (0, 0), (1, 0) }, items.Select(x => (Grid.GetRow(x), Grid.GetColumn(x))));
            Assert.Equal(2, bindable.RowDefinitions.Count);

            var taps = 0;
            // Each view added to Views takes the next column (0, 1, 2) and becomes a child of the
            // button, and the button itself carries the tap recognizer that runs Command.
            var button = new ButtonWithImage { Command = new Command(() => taps++) };
            var views = new View[] { new Image(), new Label(), new Image() };
            foreach (var view in views)
                button.Views.Add(view);
            Assert.Equal(new[] { 0, 1, 2 }, views.Select(Grid.GetColumn));
            Assert.Equal(3, button.Children.Count);
            Tap(button);
            Assert.Equal(1, taps);

            var wrong = new ButtonWithImage();
            wrong.Views.Add(new Label());
            // A second Label makes Add throw ArgumentException, while the image, label, image
            // sequence above was accepted.
            Assert.Throws<ArgumentException>(() => wrong.Views.Add(new Label()));
        }
    }
}
