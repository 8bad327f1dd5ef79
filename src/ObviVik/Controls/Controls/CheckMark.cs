/*
 * Draws a check mark on a SkiaSharp canvas as a short stroke down to the right followed by a
 * longer stroke up to the right. The long stroke is solid, or broken into two pieces when Styled
 * is set. The view clears its canvas and passes its own properties to the static DrawOn, scaling
 * StrokeWidth by the factor the base class computed in the same paint call. Because DrawOn takes
 * pixel sizes, it can also draw onto another canvas.
 */
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;

namespace ObviVik.Controls.Controls
{
    public class CheckMark : BaseSkiaView
    {
        public static readonly BindableProperty StrokeWidthProperty =
            BindableProperty.Create("StrokeWidth", typeof(float), typeof(CheckMark), 2f, BindingMode.OneWay,
                propertyChanged: InvalidateSurfaceOnPropertyChanged);

        public static readonly BindableProperty ColorProperty =
            BindableProperty.Create("Color", typeof(Color), typeof(CheckMark), Color.White, BindingMode.OneWay,
                propertyChanged: InvalidateSurfaceOnPropertyChanged);

        public static readonly BindableProperty StyledProperty =
            BindableProperty.Create("Styled", typeof(bool), typeof(CheckMark), false, BindingMode.OneWay,
                propertyChanged: InvalidateSurfaceOnPropertyChanged);

        public Color Color
        {
            get => (Color) GetValue(ColorProperty);
            set => SetValue(ColorProperty, value);
        }

        public bool Styled
        {
            get => (bool) GetValue(StyledProperty);
            set => SetValue(StyledProperty, value);
        }

        public float StrokeWidth
        {
            get => (float) GetValue(StrokeWidthProperty);
            set => SetValue(StrokeWidthProperty, value);
        }

        protected override void OnPaintSurface(SKPaintSurfaceEventArgs args)
        {
            // Must run first so that PixelScaleFactor reflects this surface before the stroke
            // width is scaled.
            base.OnPaintSurface(args);

            var imageInfo = args.Info;
            var canvas = args.Surface.Canvas;
            canvas.Clear();

            // StrokeWidth is in device-independent units; at a factor of 3 the default of 2
            // becomes 6 pixels.
            DrawOn(imageInfo, canvas, Color, StrokeWidth * PixelScaleFactor, Styled);
        }

        public static void DrawOn(
            SKImageInfo imageInfo,
            SKCanvas canvas,
            Color color,
            float scaledStrokeWidth,
            bool styled)
        {
            using (var strokePaint = new SKPaint
            {
                Style = SKPaintStyle.Stroke,
                Color = color.ToSKColor(),
                StrokeWidth = scaledStrokeWidth,
                StrokeCap = SKStrokeCap.Square,
                IsAntialias = true
            })
            using (var outlinePaint = new SKPaint
            {
                Style = SKPaintStyle.Stroke,
                Color = SKColors.Red,
                StrokeWidth = scaledStrokeWidth,
                StrokeCap = SKStrokeCap.Square,
                IsAntialias = true
            })
            {
                // Every offset comes from the width, vertical ones included, so both strokes run
                // at 45 degrees; only the starting height uses Height. On a 120 by 120 surface the
                // short stroke runs from (30, 60) to (50, 80).
                var left = imageInfo.Width / 4f;
                var top = imageInfo.Height / 2f;

                var diameter = (imageInfo.Width / 6f);

                var innerCircleRight = left + diameter;
                var innerCircleBottom = top + diameter;

                canvas.DrawLine(left, top, innerCircleRight, innerCircleBottom, strokePaint);

                if (!styled)
                {
                    // Plain form: the long stroke rises W/3 in each direction, which in the 120
                    // example runs from (50, 80) to (90, 40).
                    var bottomLineLength = imageInfo.Width / 3f;
                    var lineRight = innerCircleRight + bottomLineLength;
                    var lineTop = innerCircleBottom - bottomLineLength;
                    canvas.DrawLine(innerCircleRight, innerCircleBottom, lineRight, lineTop,
                        strokePaint);

                    return;
                }

                // The styled form splits the same W/3 rise into 4/9, 3/9 and 2/9 and draws only
                // the first and last parts, leaving a gap; at width 120 the pieces run from (50,
                // 80) to about (67.8, 62.2) and from about (81.1, 48.9) to (90, 40).
                var checkHeight = imageInfo.Width / 3f;
                var topLineLength = checkHeight * 4 / 9;
                var bottomSideLength = checkHeight * 3 / 9;
                var topSideLength = checkHeight * 2 / 9;

                var topLineRight = innerCircleRight + topLineLength;
                var topLineTop = innerCircleBottom - topLineLength;
                var bottomLineRight = topLineRight + bottomSideLength;
                var bottomLineTop = topLineTop - bottomSideLength;
                var topLineRight2 = bottomLineRight + topSideLength;
                var topLineTop2 = bottomLineTop - topSideLength;

                canvas.DrawLine(innerCircleRight, innerCircleBottom, topLineRight, topLineTop, strokePaint);
                canvas.DrawLine(bottomLineRight, bottomLineTop, topLineRight2, topLineTop2, strokePaint);
            }
        }
    }
}
