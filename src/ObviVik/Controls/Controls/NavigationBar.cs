/*
 * Builds a three-column top bar: a left icon button in column 0, a title Label in column 1 and a
 * horizontal stack of right-side buttons in column 2. Bindable properties drive it, and their
 * change callbacks swap the title, pick the icon image, set column widths for centred or
 * left-aligned text, pass the command to the left button, and refresh padding from the safe area.
 * The safe area follows the "TopSafeAreaInsets" dynamic resource. RightButtons is an observable
 * list, and every change to it rebuilds the right-hand stack. NavigationBarButton is a tappable
 * padded image used for both sides.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows.Input;
using ObviVik.Controls.Extensions;
using ObviVik.Controls.MarkupExtensions;
using Xamarin.Forms;

namespace ObviVik.Controls.Controls
{
    [ContentProperty(nameof(Title))]
    public partial class NavigationBar : Grid
    {
        /// <summary>
        /// Fixed width of column 0 while the title is centred.
        /// </summary>
        private const int BUTTON_SIZE = 48;

        /// <summary>
        /// Exposed through RightButtons as IList; its CollectionChanged handler rebuilds
        /// _rightContainer.
        /// </summary>
        private readonly ObservableCollection<NavigationBarButton> _rightButtons;

        private readonly NavigationBarButton _leftButton;

        private readonly StackLayout _rightContainer;

        /// <summary>
        /// Kept alongside SafeArea for UpdatePadding, which runs at construction and on every
        /// SafeArea change.
        /// </summary>
        private readonly Thickness _basePadding;

        public Label Title
        {
            get => (Label)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public NavigationIcon Icon
        {
            get => (NavigationIcon)GetValue(IconProperty);
            set => SetValue(IconProperty, value);
        }

        public NavigationBarTextPosition TextPosition
        {
            get => (NavigationBarTextPosition)GetValue(TextPositionProperty);
            set => SetValue(TextPositionProperty, value);
        }

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public Thickness SafeArea
        {
            get => (Thickness)GetValue(SafeAreaProperty);
            set => SetValue(SafeAreaProperty, value);
        }

        /// <summary>
        /// Callers change buttons by editing this list; replacing the list is not possible.
        /// </summary>
        public IList<NavigationBarButton> RightButtons => _rightButtons;

        public NavigationBar()
        {
            _rightButtons = new ObservableCollection<NavigationBarButton>();
            _basePadding = new Thickness(12, 24, 12, 0);
            _rightButtons.CollectionChanged += OnRightButtonsChanged;

            // Matches the Center layout in OnTextPositionChanged, because a property-changed
            // callback does not run for the default TextPosition (Center), so the constructor must
            // set these widths itself.
            ColumnDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition {Width = new GridLength(BUTTON_SIZE)},
                new ColumnDefinition {Width = GridLength.Auto},
                new ColumnDefinition {Width = GridLength.Star}
            };

            VerticalOptions = LayoutOptions.Start;
            HorizontalOptions = LayoutOptions.FillAndExpand;

            UpdatePadding();

            _rightContainer = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.End
            };

            _leftButton = new NavigationBarButton
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.Start
            };

            // Left button and right container take fixed columns 0 and 2; column 1 is left for the
            // title set through OnTitleChanged.
            this.ReplaceChildInColumn(null, _leftButton, 0);
            this.ReplaceChildInColumn(null, _rightContainer, 2);

            // Links SafeArea to the "TopSafeAreaInsets" resource, so a change to that resource
            // flows through OnSafeAreaChanged into UpdatePadding.
            SetDynamicResource(SafeAreaProperty, "TopSafeAreaInsets");
        }

        private void OnTitleChanged(Label oldValue, Label newValue)
        {
            // The new label is centred vertically before it replaces the old title in column 1.
            newValue.VerticalOptions = LayoutOptions.Center;

            this.ReplaceChildInColumn(oldValue, newValue, 1);
        }

        /// <summary>
        /// Center gives 48 / Auto / Star, so the title sits right after the fixed button column and
        /// the right buttons take the rest. Left gives Auto / Star / Auto, so the title column
        /// stretches and both button columns shrink to their content. Any other value leaves the
        /// widths as they are.
        /// </summary>
        private void OnTextPositionChanged(NavigationBarTextPosition position)
        {
            if (position == NavigationBarTextPosition.Center)
            {
                ColumnDefinitions[0].Width = new GridLength(BUTTON_SIZE);
                ColumnDefinitions[1].Width = GridLength.Auto;
                ColumnDefinitions[2].Width = GridLength.Star;

                return;
            }

            if (position == NavigationBarTextPosition.Left)
            {
                ColumnDefinitions[0].Width = GridLength.Auto;
                ColumnDefinitions[1].Width = GridLength.Star;
                ColumnDefinitions[2].Width = GridLength.Auto;
            }
        }

        private void OnRightButtonsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Any change, whether add, remove, move or replace, clears and re-adds every button in
            // list order.
            _rightContainer.Children.Clear();

            if (_rightButtons.Count == 0)
            {
                return;
            }

            foreach (var button in _rightButtons)
            {
                _rightContainer.Children.Add(button);
            }
        }

        private static void OnTitleChanged(BindableObject bindable, object oldValue, object newValue)
        {
            (bindable as NavigationBar)?.OnTitleChanged(oldValue as Label, newValue as Label);
        }

        private static void OnIconChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is NavigationBar view)
            {
                var button = view._leftButton;
                var icon = (NavigationIcon)newValue;

                // Each icon maps to a fixed image name, turned into an ImageSource by implicit
                // conversion from string; None or an unlisted value gives a null source.
                button.Source = (icon switch
                {
                    NavigationIcon.Back => "icon_back",
                    NavigationIcon.BackWhite => "icon_back_white",
                    NavigationIcon.Close => "icon_close",
                    NavigationIcon.Menu => "icon_menu",
                    NavigationIcon.MenuWhite => "icon_menu_white",
                    _ => null
                });

                // With None the button is both disabled and hidden; ForceLayout then re-measures
                // the bar so the Auto columns adjust.
                button.IsEnabled = icon != NavigationIcon.None;
                button.IsVisible = icon != NavigationIcon.None;
                view.ForceLayout();
            }
        }

        private static void OnTextPositionChanged(BindableObject bindable, object oldValue, object newValue)
        {
            (bindable as NavigationBar)?.OnTextPositionChanged((NavigationBarTextPosition)newValue);
        }

        private static void OnCommandChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is NavigationBar view)
            {
                // The bar's Command only drives the left button; right buttons carry their own
                // commands.
                view._leftButton.Command = newValue as ICommand;
            }
        }

        private static void OnSafeAreaChanged(BindableObject bindable, object oldValue, object newValue)
        {
            (bindable as NavigationBar)?.UpdatePadding();
        }

        public static readonly BindableProperty TitleProperty = BindableProperty.Create(
            nameof(Title),
            typeof(Label),
            typeof(NavigationBar),
            defaultBindingMode: BindingMode.OneWay,
            propertyChanged: OnTitleChanged);

        public static readonly BindableProperty IconProperty = BindableProperty.Create(
            nameof(Icon),
            typeof(NavigationIcon),
            typeof(NavigationBar),
            defaultBindingMode: BindingMode.OneWay,
            propertyChanged: OnIconChanged);

        public new static readonly BindableProperty CommandProperty = BindableProperty.Create(
            nameof(Command),
            typeof(ICommand),
            typeof(NavigationBar),
            defaultBindingMode: BindingMode.OneWay,
            propertyChanged: OnCommandChanged);

        public static readonly BindableProperty TextPositionProperty = BindableProperty.Create(
            nameof(TextPosition),
            typeof(NavigationBarTextPosition),
            typeof(NavigationBar),
            NavigationBarTextPosition.Center,
            BindingMode.OneWay,
            propertyChanged: OnTextPositionChanged);

        public static readonly BindableProperty SafeAreaProperty = BindableProperty.Create(
            nameof(SafeArea),
            typeof(Thickness),
            typeof(NavigationBar),
            default(Thickness),
            BindingMode.OneWay,
            propertyChanged: OnSafeAreaChanged);
    }

    /// <summary>
    /// Padded StackLayout holding one Image; tapping it runs Command through the SetTap extension.
    /// </summary>
    public class NavigationBarButton : StackLayout
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(
            nameof(Source),
            typeof(ImageSource),
            typeof(NavigationBarButton),
            defaultBindingMode: BindingMode.OneWay,
            propertyChanged: OnSourceChanged);

        public static readonly BindableProperty CommandProperty = BindableProperty.Create(
            nameof(Command),
            typeof(ICommand),
            typeof(NavigationBarButton),
            defaultBindingMode: BindingMode.OneWay,
            propertyChanged: OnCommandChanged);

        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(
            nameof(CommandParameter),
            typeof(object),
            typeof(NavigationBarButton),
            defaultBindingMode: BindingMode.OneWay,
            propertyChanged: OnCommandParameterChanged);

        private readonly Image _image;

        public ImageSource Source
        {
            get => (ImageSource)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public new ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }

        public NavigationBarButton()
        {
            // Padding of 12 on every side enlarges the tap area around the image.
            Padding = new Thickness(12);

            _image = new Image();
            _image.SetSizeRequest(24);

            Children.Add(_image);
        }

        private static void OnSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is NavigationBarButton view)
            {
                view._image.Source = newValue as ImageSource;
            }
        }

        private static void OnCommandChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // Command and parameter are set through separate extension calls, so they can change
            // independently.
            bindable.SetTap(newValue as ICommand);
        }

        private static void OnCommandParameterChanged(BindableObject bindable, object oldValue, object newValue)
        {
            bindable.SetTapParameter(newValue);
        }
    }
}
