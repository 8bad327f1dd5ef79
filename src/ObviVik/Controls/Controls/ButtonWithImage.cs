/*
 * A tappable three-column grid: an optional image in the auto-width left column, a label in the
 * star-width middle column and an optional image in the auto-width right column. Child views
 * written as content go into Views, and every change to that collection sorts its contents by
 * count, type and order into LeftImage, Label and RightImage. Each of those property callbacks
 * hands the old view, the new view and a column index to ReplaceChildInColumn. Command and
 * CommandParameter are passed to one tap gesture recognizer, which is attached to the grid only
 * while a command is set.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows.Input;
using ObviVik.Controls.Extensions;
using Xamarin.Forms;

namespace ObviVik.Controls.Controls
{
    [ContentProperty(nameof(Views))]
    public class ButtonWithImage : Grid
    {
        /// <summary>
        /// One recognizer is reused across command changes, so attaching and detaching always act
        /// on the same instance.
        /// </summary>
        private readonly TapGestureRecognizer _tapGestureRecognizer;
        /// <summary>
        /// Backing store for Views; its CollectionChanged handler drives the placement of the
        /// images and the label.
        /// </summary>
        private readonly ObservableCollection<View> _views = new ObservableCollection<View>();

        public static BindableProperty LabelProperty =
            BindableProperty.Create("Label", typeof(Label), typeof(ButtonWithImage), defaultBindingMode: BindingMode.OneWay,
                propertyChanged: OnLabelChanged);

        public static BindableProperty LeftImageProperty =
            BindableProperty.Create("LeftImage", typeof(Image), typeof(ButtonWithImage), defaultBindingMode: BindingMode.OneWay,
                propertyChanged: OnLeftImageChanged);

        public static BindableProperty RightImageProperty =
            BindableProperty.Create("RightImage", typeof(Image), typeof(ButtonWithImage), defaultBindingMode: BindingMode.OneWay,
                propertyChanged: OnRightImageChanged);

        public static BindableProperty CommandProperty =
            BindableProperty.Create("Command", typeof(ICommand), typeof(ButtonWithImage), defaultBindingMode: BindingMode.OneWay,
                propertyChanged: OnCommandChanged);

        public static BindableProperty CommandParameterProperty =
            BindableProperty.Create("CommandParameter", typeof(object), typeof(ButtonWithImage), defaultBindingMode: BindingMode.OneWay,
                propertyChanged: OnCommandParameterChanged);

        public Label Label
        {
            get => (Label) GetValue(LabelProperty);
            set => SetValue(LabelProperty, value);
        }

        public Image LeftImage
        {
            get => (Image) GetValue(LeftImageProperty);
            set => SetValue(LeftImageProperty, value);
        }

        public Image RightImage
        {
            get => (Image) GetValue(RightImageProperty);
            set => SetValue(RightImageProperty, value);
        }

        public ICommand Command
        {
            get => (ICommand) GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }

        public IList<View> Views => _views;

        public ButtonWithImage()
        {
            _views.CollectionChanged += OnViewsChanged;
            _tapGestureRecognizer = new TapGestureRecognizer();

            // The column order fixes the slots used below: 0 for the left image, 1 for the label,
            // 2 for the right image.
            ColumnDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition {Width = GridLength.Auto},
                new ColumnDefinition {Width = GridLength.Star},
                new ColumnDefinition {Width = GridLength.Auto}
            };
        }

        private void OnLabelChanged(Label oldValue, Label newValue)
        {
            this.ReplaceChildInColumn(oldValue, newValue, 1);
        }

        private void OnLeftImageChanged(Image oldValue, Image newValue)
        {
            this.ReplaceChildInColumn(oldValue, newValue, 0);
        }

        private void OnRightImageChanged(Image oldValue, Image newValue)
        {
            this.ReplaceChildInColumn(oldValue, newValue, 2);
        }

        private void OnCommandChanged(ICommand command)
        {
            // Checks the recognizer's current command before overwriting it, so the recognizer is
            // added only on the change from no command to a command, and replacing one non-null
            // command with another does not add it again.
            if (command != null && _tapGestureRecognizer.Command == null)
            {
                GestureRecognizers.Add(_tapGestureRecognizer);
            }

            _tapGestureRecognizer.Command = command;

            // A null command detaches the recognizer, so the grid stops reacting to taps.
            if (command == null)
            {
                GestureRecognizers.Remove(_tapGestureRecognizer);
            }
        }

        private void OnCommandParameterChanged(object commandParameter)
        {
            // Stored even while no command is set, so it is already in place when a command
            // arrives.
            _tapGestureRecognizer.CommandParameter = commandParameter;
        }

        /// <summary>
        /// Runs on each single change, so adding three views in markup passes through counts one,
        /// two and three: an image, then a label, then an image fill the left slot, then left and
        /// centre, then all three.
        /// </summary>
        private void OnViewsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // An emptied collection returns early and leaves the current images and label in
            // place.
            if (_views.Count == 0)
            {
                return;
            }

            Image left = null;
            Label center = null;
            Image right = null;

            switch (_views.Count)
            {
                case 1:
                    // A lone image always goes to the left slot, never the right.
                    if (_views[0] is Image image)
                    {
                        left = image;
                    }
                    else if (_views[0] is Label label)
                    {
                        center = label;
                    }
                    else
                    {
                        throw new ArgumentException("Invalid number or types or position of views");
                    }

                    break;
                case 2:

                    // Two views must be image then label, label then image, or two images; any
                    // other pair, such as two labels, throws.
                    if (_views[0] is Image image1 && _views[1] is Label label2)
                    {
                        left = image1;
                        center = label2;
                    }
                    else if (_views[0] is Label label3 && _views[1] is Image image2)
                    {
                        center = label3;
                        right = image2;
                    }
                    else if (_views[0] is Image image3 && _views[1] is Image image4)
                    {
                        left = image3;
                        right = image4;
                    }
                    else
                    {
                        throw new ArgumentException("Invalid number or types or position of views");
                    }

                    break;
                case 3:
                    // Three views must be image, label and image, in that order.
                    if (_views[0] is Image image5
                        && _views[1] is Label label5
                        && _views[2] is Image image6)
                    {
                        left = image5;
                        center = label5;
                        right = image6;
                    }
                    else
                    {
                        throw new ArgumentException("Invalid number or types or position of views");
                    }

                    break;
                default:
                    throw new ArgumentException("Invalid number or types or position of views");
            }

            // Slots not chosen above are set to null, which reaches the change callbacks as a null
            // new value for that column.
            LeftImage = left;
            Label = center;
            RightImage = right;
        }

        /// <summary>
        /// Casts with as, so a value of another type reaches the instance method as null.
        /// </summary>
        private static void OnLabelChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            ((ButtonWithImage)bindable).OnLabelChanged(oldvalue as Label, newvalue as Label);
        }

        private static void OnLeftImageChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            ((ButtonWithImage)bindable).OnLeftImageChanged(oldvalue as Image, newvalue as Image);
        }

        private static void OnRightImageChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            ((ButtonWithImage)bindable).OnRightImageChanged(oldvalue as Image, newvalue as Image);
        }

        private static void OnCommandChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            ((ButtonWithImage)bindable).OnCommandChanged(newvalue as ICommand);
        }

        private static void OnCommandParameterChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            ((ButtonWithImage)bindable).OnCommandParameterChanged(newvalue);
        }
    }
}
