/*
 * Lays a content view over an empty view and an error view in one grid cell and shows or hides
 * them as a LoaderComponent's state changes. Setting Loader subscribes to the loader and to its
 * Refresh object, copies their current values across, and applies the current state. Later
 * property changes from either object reach one handler, which forwards state, refreshing flag and
 * command by property name. Unless HasNestedScrollView is set, the grid is wrapped in a ScrollView
 * inside a RefreshView when the layout gets its parent. A ListView given as content gets its own
 * pull-to-refresh, wired to the same refresh values.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

using Xamarin.Forms;

using ObviVik.Controls.Extensions;
using ObviVik.Controls.ViewModels;

namespace ObviVik.Controls.Controls
{
    /// <summary>
    /// Markup children of this layout are assigned to ContentView rather than to the Grid's
    /// Children.
    /// </summary>
    [ContentProperty(nameof(ContentView))]
    public class LoaderLayout : Grid
    {
        /// <summary>
        /// OneTime binding: the loader is taken once, and later changes are followed through its
        /// PropertyChanged events rather than by rebinding.
        /// </summary>
        public static readonly BindableProperty LoaderProperty = BindableProperty.Create(
            nameof(Loader),
            typeof(LoaderComponent),
            typeof(LoaderLayout),
            defaultBindingMode: BindingMode.OneTime,
            propertyChanged: OnLoaderChanged);

        public static readonly BindableProperty ContentViewProperty = BindableProperty.Create(
            nameof(ContentView),
            typeof(View),
            typeof(LoaderLayout),
            defaultBindingMode: BindingMode.OneWay,
            propertyChanged: OnContentViewChanged);

        private readonly RefreshView _refreshView;

        private readonly ScrollView _scrollView;

        private readonly Grid _grid;

        private readonly ErrorView _errorView;

        private readonly EmptyView _emptyView;

        /// <summary>
        /// Set only when ContentView is a ListView; it then gets every IsRefreshing and Command
        /// update alongside _refreshView.
        /// </summary>
        private ListView _contentListView;

        public LoaderComponent Loader
        {
            get => (LoaderComponent)GetValue(LoaderProperty);

            set => SetValue(LoaderProperty, value);
        }

        public View ContentView
        {
            get => (View)GetValue(ContentViewProperty);

            set => SetValue(ContentViewProperty, value);
        }

        /// <summary>
        /// Read in OnParentSet and OnStateChanged, so it must be set before the layout is given a
        /// parent. When true, no ScrollView or RefreshView is built and the content must scroll by
        /// itself.
        /// </summary>
        public bool HasNestedScrollView { get; set; }

        public LoaderLayout()
        {
            this.FillAndExpand();

            _refreshView = new RefreshView();
            _scrollView = new ScrollView().FillAndExpand();
            _grid = new Grid().FillAndExpand();

            _emptyView = new EmptyView().FillAndExpand();

            // Empty view, error view and later the content all share row 0 and column 0, so they
            // overlap and only visibility decides which one shows; children added later are drawn
            // above earlier ones.
            Grid.SetRow(_emptyView, 0);
            Grid.SetColumn(_emptyView, 0);

            _grid.Children.Add(_emptyView);

            _errorView = new ErrorView().FillAndExpand();

            Grid.SetRow(_errorView, 0);
            Grid.SetColumn(_errorView, 0);

            _grid.Children.Add(_errorView);
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();

            // Nested mode adds the bare grid and returns early, so _scrollView and _refreshView
            // stay out of the tree and their refresh settings have no visible effect.
            if (HasNestedScrollView)
            {
                Children.Add(_grid);

                return;
            }

            _scrollView.Content = _grid;

            _refreshView.Content = _scrollView;

            Children.Add(_refreshView);
        }

        private void OnContentViewChanged(View oldValue, View newValue)
        {
            if (oldValue != null)
            {
                _grid.Children.Remove(oldValue);
            }

            if (newValue != null)
            {
                Grid.SetRow(newValue, 0);
                Grid.SetColumn(newValue, 0);

                newValue.FillAndExpand();

                // A ListView keeps pull-to-refresh inside its own scrolling; when a loader already
                // exists, its current refresh values are copied in here because the property
                // handlers only pass on later changes.
                if (newValue is ListView listView)
                {
                    _contentListView = listView;
                    _contentListView.IsPullToRefreshEnabled = true;

                    if (Loader?.Refresh is { } refreshComponent)
                    {
                        _contentListView.IsRefreshing = refreshComponent.IsRefreshing;
                        _contentListView.RefreshCommand = refreshComponent.Command;
                    }
                }

                // Starting visibility follows the current state, so content set after the loader
                // does not flash in a hidden state.
                if (Loader?.State is { } loaderState)
                {
                    OnStateChanged(loaderState);
                }

                _grid.Children.Add(newValue);
            }
        }

        private void OnStateChanged(LoaderComponent.LoaderState state)
        {
            if (ContentView != null)
            {
                // Nested mode shows the content for Normal or Refreshing; otherwise it shows only
                // for Normal. For example, with state Empty and no nesting, the content is hidden
                // and the empty view shown.
                if (HasNestedScrollView)
                {
                    ContentView.IsVisible = state == LoaderComponent.LoaderState.Normal || state == LoaderComponent.LoaderState.Refreshing;
                }
                else
                {
                    ContentView.IsVisible = state == LoaderComponent.LoaderState.Normal;
                }
            }

            _emptyView.IsVisible = state == LoaderComponent.LoaderState.Empty;
        }

        private void OnLoaderChanged(LoaderComponent oldValue, LoaderComponent newValue)
        {
            if (oldValue != null)
            {
                oldValue.PropertyChanged -= OnLoaderPropertyChanged;
                oldValue.Refresh.PropertyChanged -= OnLoaderPropertyChanged;
            }

            if (newValue != null)
            {
                // Both the loader and its Refresh object feed the same handler, which tells them
                // apart only by property name.
                newValue.PropertyChanged += OnLoaderPropertyChanged;
                newValue.Refresh.PropertyChanged += OnLoaderPropertyChanged;

                // Current values are pushed now because the subscriptions above fire only on later
                // changes.
                _refreshView.IsRefreshing = newValue.Refresh.IsRefreshing;
                _refreshView.Command = newValue.Refresh.Command;

                if (_contentListView != null)
                {
                    _contentListView.IsRefreshing = newValue.Refresh.IsRefreshing;
                    _contentListView.RefreshCommand = newValue.Refresh.Command;
                }

                // The error view binds against the loader's Error object rather than the loader
                // itself.
                _errorView.BindingContext = newValue.Error;

                OnStateChanged(newValue.State);
            }
            else
            {
                _errorView.BindingContext = null;
                _refreshView.BindingContext = null;
            }
        }

        private void OnLoaderPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Values are read through Loader rather than through sender, so both subscribed
            // objects resolve to the current loader's data.
            if (Loader is { } viewModel)
            {
                switch (e.PropertyName)
                {
                    case nameof(LoaderComponent.State):
                        OnStateChanged(viewModel.State);

                        break;

                    case nameof(RefreshComponent.IsRefreshing):
                        _refreshView.IsRefreshing = viewModel.Refresh.IsRefreshing;
                        if (_contentListView != null)
                        {
                            _contentListView.IsRefreshing = viewModel.Refresh.IsRefreshing;
                        }

                        break;

                    case nameof(RefreshComponent.Command):
                        _refreshView.Command = viewModel.Refresh.Command;
                        if (_contentListView != null)
                        {
                            _contentListView.RefreshCommand = viewModel.Refresh.Command;
                        }

                        break;
                }
            }
        }

        private static void OnLoaderChanged(BindableObject bindable, object oldValue, object newValue)
        {
            (bindable as LoaderLayout)?.OnLoaderChanged((LoaderComponent)oldValue, (LoaderComponent)newValue);
        }

        private static void OnContentViewChanged(BindableObject bindable, object oldValue, object newValue)
        {
            (bindable as LoaderLayout)?.OnContentViewChanged((View)oldValue, (View)newValue);
        }
    }
}
