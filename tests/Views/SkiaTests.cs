/*
 * Renders the library's SkiaSharp views at 100 by 100 and reads colours at chosen pixels to check
 * where fills, borders, arcs, checks and gradients land. Drawn lays each view out before a
 * snapshot is taken, and Pixel turns the snapshot into a bitmap to read a single pixel. The last
 * test attaches AnimatePercentageBehavior to a FillableCircleView and watches Percent move toward
 * the bound value. SKCanvasView.PixelScale is static state shared with other tests, so the test
 * that changes it restores it in finally.
 */
using System.Threading.Tasks;
using ObviVik.Controls.Controls;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Tests.Controls;
using Xamarin.Forms;
using Xunit;

namespace Tests.Views
{
    [Collection("Forms")]
    public class SkiaTests
    {
        public SkiaTests()
        {
            TestStartup.Start();
        }

        private static T Drawn<T>(T view) where T : View
        {
            // All pixel coordinates below are read against this 100 by 100 bounds.
            view.Layout(new Rectangle(0, 0, 100, 100));
            return view;
        }

        private static SKColor Pixel(SKCanvasView view, int x, int y)
        {
            // The bitmap is disposed after the read; SKColors.Empty at a pixel means nothing was
            // painted there.
            using (var bitmap = SKBitmap.FromImage(view.Snapshot))
                return bitmap.GetPixel(x, y);
        }

        [Fact]
        public void CirclesDrawTheirFillBorderAndFilledArcAtThePixelScale()
        {
            var circle = Drawn(new CircleView { CircleBackgroundColor = Color.Red, BorderColor = Color.Blue, StrokeWidth = 4 });
            Assert.Equal(SKColors.Red, Pixel(circle, 50, 50));
            // y 2 falls inside the 4-wide border at the top of the circle, while the corner (3,3)
            // lies outside the circle of radius 50.
            Assert.Equal(SKColors.Blue, Pixel(circle, 50, 2));
            Assert.Equal(SKColors.Empty, Pixel(circle, 3, 3));

            var arc = Drawn(new FillableCircleView { FilledBorderColor = Color.Lime, StrokeWidth = 4, Percent = 0.25f });
            // At Percent 0.25 the arc covers the top-right point (84,16) but not the bottom-left
            // (16,84); raising it to 0.75 extends the arc to the bottom-left as well.
            Assert.Equal(SKColors.Lime, Pixel(arc, 84, 16));
            Assert.Equal(SKColors.Empty, Pixel(arc, 16, 84));
            arc.Percent = 0.75f;
            Assert.Equal(SKColors.Lime, Pixel(arc, 16, 84));

            SKCanvasView.PixelScale = 2;
            try
            {
                circle.InvalidateSurface();
                // At scale 2 the snapshot doubles to 200 pixels wide, and the top border is now
                // read at (100, 6).
                Assert.Equal(200, circle.Snapshot.Width);
                Assert.Equal(SKColors.Blue, Pixel(circle, 100, 6));
            }
            finally
            {
                // Restoring the static scale in finally keeps other tests at 1 even when an
                // assertion fails.
                SKCanvasView.PixelScale = 1;
            }
        }

        [Fact]
        public void ChecksAndGradientsDrawTheirShapes()
        {
            var check = Drawn(new CheckView());
            // A default CheckView paints a blue shape with a white mark across it and leaves the
            // corner empty.
            Assert.Equal(SKColors.Blue, Pixel(check, 50, 25));
            Assert.Equal(SKColors.Blue, Pixel(check, 2, 50));
            Assert.Equal(SKColors.White, Pixel(check, 36, 57));
            Assert.Equal(SKColors.Empty, Pixel(check, 3, 3));

            var mark = Drawn(new CheckMark { Color = Color.Red, StrokeWidth = 4 });
            Assert.Equal(SKColors.Red, Pixel(mark, 33, 58));
            Assert.Equal(SKColors.Empty, Pixel(mark, 50, 10));

            var gradient = Drawn(new LinearGradient { StartColor = Color.Red, EndColor = Color.Blue });
            // Thresholds rather than exact colours are used at the edge rows and columns, and each
            // gradient is expected to run from StartColor to EndColor along its orientation.
            Assert.True(Pixel(gradient, 50, 0).Red > 250 && Pixel(gradient, 50, 99).Blue > 250);
            gradient.Orientation = LinearGradientOrientation.Horizontal;
            Assert.True(Pixel(gradient, 0, 50).Red > 250 && Pixel(gradient, 99, 50).Blue > 250);

            var separator = Drawn(new GradientSeparator { OuterColor = Color.Red, InnerColor = Color.Blue });
            // The separator goes from the outer colour at its edge to the inner colour at its
            // middle.
            Assert.True(Pixel(separator, 50, 0).Red > 250 && Pixel(separator, 50, 50).Blue > 245);
        }

        /// <summary>
        /// Binding source for the behavior test, with Value starting at 0.5.
        /// </summary>
        private class Progress
        {
            public float Value { get; set; } = 0.5f;
        }

        [Fact]
        public async Task AnimatePercentageBehaviorBringsPercentToItsBoundValueThroughTheTicker()
        {
            var view = Drawn(new FillableCircleView { FilledBorderColor = Color.Lime, StrokeWidth = 4 });
            var behavior = new AnimatePercentageBehavior();
            behavior.SetBinding(AnimatePercentageBehavior.PercentageProperty, nameof(Progress.Value));
            view.Behaviors.Add(behavior);

            // The view passes its BindingContext to the behavior, so the binding resolves Value to
            // 0.5.
            view.BindingContext = new Progress();
            Assert.Same(view.BindingContext, behavior.BindingContext);
            await Person.Eventually(() => view.Percent > 0);
            // A Percent above 0 but below 0.5 shows that the value passes through intermediate
            // steps instead of jumping to the target.
            Assert.True(view.Percent < 0.5f);
            await Person.Eventually(() => view.Percent == 0.5f);
            // At 0.5 the arc covers the right-hand point (98,50).
            Assert.Equal(SKColors.Lime, Pixel(view, 98, 50));

            // a value set before the behavior is attached is animated to once it is
            var preset = new AnimatePercentageBehavior { Percentage = 0.25f };
            view.Behaviors.Add(preset);
            // Percent then settles at the preset 0.25.
            await Person.Eventually(() => view.Percent == 0.25f);
            view.Behaviors.Remove(preset);
            // The test ends here, so it only requires that setting Percentage on a detached
            // behavior does not throw.
            preset.Percentage = 1;
        }
    }
}
