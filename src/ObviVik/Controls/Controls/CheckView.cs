/*
 * Draws a filled circle with an optional ring around it and a check mark inside, sized to the
 * smaller side of the canvas and centred on it. Every color and size property repaints through the
 * base class callback. BorderSize and the check's stroke width of 5 are used as raw pixels,
 * without PixelScaleFactor.
 */
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;

namespace ObviVik.Controls.Controls
{
    public class CheckView : BaseSkiaView
    {
        public static readonly BindableProperty BorderColorProperty =
            BindableProperty.Create("BorderColor", typeof(Color), typeof(CheckView), Color.Blue,
                BindingMode.OneWay,
                propertyChanged: InvalidateSurfaceOnPropertyChanged);

        public static readonly BindableProperty BorderSizeProperty =
            BindableProperty.Create("BorderSize", typeof(int), typeof(CheckView), 5,
                BindingMode.OneWay,
                propertyChanged: InvalidateSurfaceOnPropertyChanged);

        public static readonly BindableProperty CheckColorProperty =
            BindableProperty.Create("CheckColor", typeof(Color), typeof(CheckView), Color.White,
                BindingMode.OneWay,
                propertyChanged: InvalidateSurfaceOnPropertyChanged);

        public static readonly BindableProperty CheckBackgroundColorProperty =
            BindableProperty.Create("CheckBackgroundColor", typeof(Color), typeof(CheckView), Color.Blue,
                BindingMode.OneWay,
                propertyChanged: InvalidateSurfaceOnPropertyChanged);

        public int BorderSize
        {
            get => (int) GetValue(BorderSizeProperty);
            set => SetValue(BorderSizeProperty, value);
        }

        public Color BorderColor
        {
            get => (Color) GetValue(BorderColorProperty);
            set => SetValue(BorderColorProperty, value);
        }

        public Color CheckBackgroundColor
        {
            get => (Color) GetValue(CheckBackgroundColorProperty);
            set => SetValue(CheckBackgroundColorProperty, value);
        }

        public Color CheckColor
        {
            get => (Color) GetValue(CheckColorProperty);
            set => SetValue(CheckColorProperty, value);
        }

        protected override void OnPaintSurface(SKPaintSurfaceEventArgs args)
        {
            base.OnPaintSurface(args);

            var imageInfo = args.Info;
            var canvas = args.Surface.Canvas;
            canvas.Clear();

            // The circle fits the smaller side: a 100 by 60 canvas gives a radius of 30.
            var radius = System.Math.Min(imageInfo.Width, imageInfo.Height) / 2f;

            var cx = imageInfo.Width / 2f;
            var cy = imageInfo.Height / 2f;

            // A BorderSize of 0 skips the ring and lets the fill reach the full radius.
            if (BorderSize > 0)
            {
                using (var path = new SKPath())
                {
                    using var border = new SKPaint
                    {
                        Style = SKPaintStyle.Stroke,
                        StrokeWidth = BorderSize,
                        Color = BorderColor.ToSKColor(),
                        IsAntialias = true
                    };

                    // A stroke is centred on its path, so the arc's bounds are inset by half the
                    // border width to keep the ring's outer edge on the circle; for 100 by 100
                    // with BorderSize 5 the bounds run from 2.5 to 97.5.
                    var rect = new SKRect(cx - radius + (BorderSize / 2f), cy - radius + (BorderSize / 2f),
                        cx + radius - (BorderSize / 2f), cy + radius - (BorderSize / 2f));

                    // Starts at the top (-90 degrees) and sweeps a full turn.
                    path.AddArc(rect, -90, 360);

                    canvas.DrawPath(path, border);
                }
            }

            using var background = new SKPaint
            {
                Style = SKPaintStyle.Fill,
                Color = CheckBackgroundColor.ToSKColor(),
                IsAntialias = true,
            };

            // The fill meets the ring's inner edge: radius 50 with a border of 5 gives a fill
            // radius of 45.
            canvas.DrawCircle(cx, cy, radius - BorderSize, background);

            using var checkPaint = new SKPaint
            {
                Style = SKPaintStyle.Stroke,
                Color = CheckColor.ToSKColor(),
                StrokeWidth = 5,
                StrokeCap = SKStrokeCap.Round,
                IsAntialias = true
            };

            // The check's points are fractions of the inner radius r: from (cx - r/2, cy) down to
            // (cx - r/10, cy + r/3), then up to (cx + r/2, cy - r/2). With r of 45 and centre (50,
            // 50) these are (27.5, 50), (45.5, 65) and (72.5, 27.5).
            var x = cx - ((radius - BorderSize) / 10);
            var y = cy + ((radius - BorderSize) / 3);
            canvas.DrawLine(cx - ((radius - BorderSize) / 2), cy, x, y, checkPaint);
            canvas.DrawLine(x, y, cx + ((radius - BorderSize) / 2), cy - ((radius - BorderSize) / 2), checkPaint);
        }
    }
}
