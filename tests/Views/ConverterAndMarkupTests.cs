/*
 * Checks the value converters, the thickness parser, the markup extensions, the attached
 * properties and small view helpers, either by calling them directly or by loading a XAML snippet
 * into a ContentView. Convert passes each converter an object target type and the invariant
 * culture, so results compare the same on any machine. The XAML test binds a Model's Flags and Tap
 * command to a checkbox and a tappable BoxView.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Input;
using ObviVik.Controls.Converters;
using ObviVik.Controls.Extensions;
using ObviVik.Controls.MarkupExtensions;
using Tests.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xunit;

namespace Tests.Views
{
    /// <summary>
    /// Power-of-two values, so each combination used in the tests is a distinct set of bits.
    /// </summary>
    [Flags]
    public enum Flags
    {
        A = 1,
        B = 2,
        C = 4
    }

    [Collection("Forms")]
    public class ConverterAndMarkupTests
    {
        private static object Convert(IValueConverter converter, object value, object parameter = null) =>
            converter.Convert(value, typeof(object), parameter, CultureInfo.InvariantCulture);

        [Fact]
        public void ConvertersConvert()
        {
            // 42 becomes 0.42 and 150 is capped at 1, so the result stays within 0 to 1.
            Assert.Equal(0.42f, Convert(new AsPercentageConverter(), 42));
            Assert.Equal(1f, Convert(new AsPercentageConverter(), 150));
            Assert.Equal("oui", Convert(new BoolToStringConverter(), true));
            // The parameter is a format string that receives the word for the value.
            Assert.Equal("Actif : non", Convert(new BoolToStringConverter(), false, "Actif : {0}"));
            // The parameter is the string 2, which is compared as a number against 3.
            Assert.Equal(true, Convert(new GreaterThanConverter(), 3, "2"));

            var hasElements = new CollectionHasElementsConverter();
            Assert.Equal(true, Convert(hasElements, new List<int> { 1 }));
            Assert.Equal(false, Convert(hasElements, new int[0]));
            // Lazy sequences from Select count too; an empty one and null both give false.
            Assert.Equal(true, Convert(hasElements, Enumerable.Range(0, 1).Select(x => x)));
            Assert.Equal(false, Convert(hasElements, Enumerable.Empty<int>().Select(x => x)));
            Assert.Equal(false, Convert(hasElements, null));

            Assert.Equal(true, Convert(new CollectionHasMoreThanOneElementConverter(), Enumerable.Range(0, 2).Select(x => x)));
            Assert.Equal(false, Convert(new CollectionHasMoreThanOneElementConverter(), new[] { 1 }));
            Assert.Equal(true, Convert(new MoreThanOneConverter(), new[] { 1, 2 }));
            // A plain number instead of a collection throws.
            Assert.Throws<InvalidOperationException>(() => Convert(new MoreThanOneConverter(), 2));

            var time = new TimeSpanToStringConverter();
            Assert.Equal("45 sec", Convert(time, TimeSpan.FromSeconds(45)));
            // Trace: below an hour only whole minutes show, so 10 min 5 s gives 10 min. Days fold
            // into hours, so 1 day 2 h 5 min gives 26h5min. The compact parameter drops the unit
            // letters, giving 2h5.
            Assert.Equal("10 min", Convert(time, new TimeSpan(0, 10, 5)));
            Assert.Equal("26h5min", Convert(time, new TimeSpan(1, 2, 5, 0)));
            Assert.Equal("2h5", Convert(time, new TimeSpan(2, 5, 0), "compact"));
            Assert.Throws<ArgumentException>(() => Convert(time, 5));
            // 125 seconds is shown in whole minutes as 2 min.
            Assert.Equal("2 min", Convert(new SecondsCountToStringConverter(), 125));

            var toggle = new ToggleFlagConverter();
            Assert.Equal(2, Convert(toggle, Flags.A | Flags.B, Flags.B));
            // The converter keeps the last value: Convert stored A|B, so true with C adds C and
            // gives A|B|C. Then false with A removes A from that value, giving B|C.
            Assert.Equal(Flags.A | Flags.B | Flags.C, toggle.ConvertBack(true, typeof(Flags), Flags.C, null));
            Assert.Equal(Flags.B | Flags.C, toggle.ConvertBack(false, typeof(Flags), Flags.A, null));

            // One number sets all four sides and two set horizontal and vertical. Four set left,
            // top, right and bottom, and three values throw.
            Assert.Equal(new Thickness(4), "4".ParseAsThickness());
            Assert.Equal(new Thickness(1, 2), "1,2".ParseAsThickness());
            Assert.Equal(new Thickness(1, 2, 3, 4), "1,2,3,4".ParseAsThickness());
            Assert.Throws<ArgumentException>(() => "1,2,3".ParseAsThickness());
        }

        private class Model
        {
            public Flags Flags { get; set; } = Flags.A;
            public ICommand Tap { get; set; }
        }

        [Fact]
        public void XamlUsesTheMarkupExtensionsAndAttachedProperties()
        {
            TestStartup.Start();
            var tapped = new List<object>();
            var model = new Model { Tap = new Command<object>(tapped.Add) };
            // The XAML sets a translated, upper-cased label with an escaped newline and a checkbox
            // bound to the B flag through the factory converter. It also sets a 30-unit BoxView
            // whose tap runs the model's command with p.
            var view = new ContentView { BindingContext = model }.LoadFromXaml(@"
<ContentView xmlns=""http://xamarin.com/schemas/2014/forms"" xmlns:x=""http://schemas.microsoft.com/winfx/2009/xaml""
             xmlns:m=""clr-namespace:ObviVik.Controls.MarkupExtensions;assembly=ObviVik.Controls""
             xmlns:e=""clr-namespace:ObviVik.Controls.Extensions;assembly=ObviVik.Controls""
             xmlns:t=""clr-namespace:Tests.Views;assembly=Tests"">
    <StackLayout>
        <Label Text=""{m:Tr 'bonjour\\nmonde', Transformation=ToUpper}"" m:ExtendedFont.Weight=""Bold"" />
        <CheckBox IsChecked=""{Binding Flags, Converter={m:ToggleFlagConverterFactory}, ConverterParameter={x:Static t:Flags.B}}"" />
        <BoxView e:SizeExtensions.SizeRequest=""30"" m:CommandExtensions.Tap=""{Binding Tap}"" m:CommandExtensions.TapParameter=""p"" />
    </StackLayout>
</ContentView>");
            var children = ((StackLayout)view.Content).Children;
            var label = (Label)children[0];
            var check = (CheckBox)children[1];
            var box = (BoxView)children[2];

            Assert.Equal("BONJOUR" + Environment.NewLine + "MONDE", label.Text);
            Assert.Equal(FontWeight.Bold, ExtendedFont.GetWeight(label));
            // The model starts as A only, so the B box starts unchecked; checking it adds B.
            Assert.False(check.IsChecked);
            check.IsChecked = true;
            Assert.Equal(Flags.A | Flags.B, model.Flags);
            // SizeRequest sets both width and height.
            Assert.Equal(30, box.WidthRequest);
            Assert.Equal(30, box.HeightRequest);
            // Tapping runs the command once, with the TapParameter text as its argument.
            LayoutTests.Tap(box);
            Assert.Equal(new object[] { "p" }, tapped);
        }

        [Fact]
        public void PluralConverterAndViewHelpers()
        {
            // Singular is used for 1 and plural otherwise. Int and long counts both work, a
            // non-number throws and null gives null, and the transformation upper-cases the
            // result.
            IMarkupExtension<IValueConverter> plural = new TranslatePluralConverterExtension
            {
                Singular = "{0} pomme",
                Plural = "{0} pommes",
                Transformation = StringTransformations.ToUpper
            };
            // The extension is used through its interface, and ProvideValue accepts a null service
            // provider here.
            var converter = plural.ProvideValue(null);
            Assert.Equal("1 POMME", Convert(converter, 1));
            Assert.Equal("3 POMMES", Convert(converter, 3L));
            Assert.Throws<ArgumentException>(() => Convert(converter, new object()));
            Assert.Null(Convert(converter, null));
            Assert.Equal("tout", StringTransformations.ToLower.Apply("TOUT"));

            var view = new Label().FillAndExpand();
            Assert.Equal(LayoutOptions.FillAndExpand, view.VerticalOptions);
            Assert.Equal(LayoutOptions.Center, view.Center().HorizontalOptions);
            Assert.Equal(FontWeight.Light, ExtendedFont.GetWeight(view.WithWeight(FontWeight.Light)));

            // Default and fully transparent colours count as not displayable.
            Assert.False(Color.Default.IsDisplayableColor());
            Assert.False(Color.Transparent.IsDisplayableColor());
            // The integer's bytes read as red, green and blue: 0xFF8000 gives 255, 128, 0.
            Assert.Equal(Color.FromRgb(255, 128, 0), 0xFF8000.ColorFromHexRGB());
        }
    }
}
