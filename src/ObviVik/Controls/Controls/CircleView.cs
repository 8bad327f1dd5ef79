/*
 * Draws an antialiased circle on a Skia surface, filled with CircleBackgroundColor and outlined
 * with BorderColor at StrokeWidth scaled by PixelScaleFactor. Each paint pass clears the canvas
 * and then calls the virtual DrawView, which subclasses override to draw more on top. The static
 * DrawOn and DrawCircle helpers take every value as an argument, so they can paint a canvas
 * without reading the view's properties.
 */
using Xamarin.Forms;
using SkiaSharp.Views.Forms;
using ObviVik.Controls.Extensions;
using SKCanvas = SkiaSharp.SKCanvas;
using SKPaint = SkiaSharp.SKPaint;
using SKPaintStyle = SkiaSharp.SKPaintStyle;
using SKImageInfo = SkiaSharp.SKImageInfo;
using SKPaintSurfaceEventArgs = SkiaSharp.Views.Forms.SKPaintSurfaceEventArgs;

namespace ObviVik.Controls.Controls
{
    public class CircleView : BaseSkiaView
    {
        /// <summary>
        /// Each of the three properties calls InvalidateSurfaceOnPropertyChanged when it changes.
        /// </summary>
        public static readonly BindableProperty StrokeWidthProperty = BindableProperty.Create(nameof(StrokeWidth), typeof(float), typeof(CircleView), 1f, BindingMode.TwoWay, null, InvalidateSurfaceOnPropertyChanged);

        public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(CircleView), Color.Default, BindingMode.TwoWay, null, InvalidateSurfaceOnPropertyChanged);

        public static readonly BindableProperty CircleBackgroundColorProperty = BindableProperty.Create(nameof(CircleBackgroundColor), typeof(Color), typeof(CircleView), Color.Default, BindingMode.TwoWay, null, InvalidateSurfaceOnPropertyChanged);

        public float StrokeWidth
        {
            get => (float)GetValue(StrokeWidthProperty);
            set => SetValue(StrokeWidthProperty, value);
        }

        public Color BorderColor
        {
            get => (Color)GetValue(BorderColorProperty);
            set => SetValue(BorderColorProperty, value);
        }

        public Color CircleBackgroundColor
        {
            get => (Color)GetValue(CircleBackgroundColorProperty);
            set => SetValue(CircleBackgroundColorProperty, value);
        }

        /// <summary>
        /// StrokeWidth times PixelScaleFactor, and all drawing uses this scaled value; for example,
        /// 2 with a factor of 3 gives 6.
        /// </summary>
        protected float ScaledStrokeWidth => StrokeWidth * PixelScaleFactor;

        protected override void OnPaintSurface(SKPaintSurfaceEventArgs e)
        {
            base.OnPaintSurface(e);

            var info = e.Info;
            var canvas = e.Surface.Canvas;

            // Clearing first means nothing from an earlier paint shows through.
            canvas.Clear();

            DrawView(info, canvas);
        }

        protected virtual void DrawView(SKImageInfo imageInfo, SKCanvas canvas)
        {
            DrawOn(imageInfo, canvas, CircleBackgroundColor, BorderColor, ScaledStrokeWidth);
        }

        protected void DrawCircle(SKImageInfo imageInfo, SKCanvas canvas, SKPaint paint)
        {
            DrawCircle(imageInfo, canvas, paint, ScaledStrokeWidth);
        }

        /// <summary>
        /// Sets antialiasing and stroke width on the caller's paint, so that paint stays changed
        /// after the call.
        /// </summary>
        protected static void DrawCircle(SKImageInfo imageInfo, SKCanvas canvas, SKPaint paint, float scaledStrokeWidth)
        {
            // Insets by half the stroke so a stroke centred on the circle stays inside the smaller
            // side. For example, 200x100 px with stroke 10 gives center (100, 50) and radius 45,
            // so the stroke's outer edge lands at 50.
            var radius = System.Math.Min(imageInfo.Width, imageInfo.Height) / 2f - scaledStrokeWidth / 2;

            var centerX = imageInfo.Width / 2f;
            var centerY = imageInfo.Height / 2f;

            paint.IsAntialias = true;
            paint.StrokeWidth = scaledStrokeWidth;

            canvas.DrawCircle(centerX, centerY, radius, paint);
        }

        public static void DrawOn(SKImageInfo imageInfo, SKCanvas canvas, Color circleBackgroundColor, Color borderColor, float scaledStrokeWidth)
        {
            // The fill goes first so the border, drawn second, lies over its edge; either pass is
            // skipped when IsDisplayableColor returns false for its color.
            if (circleBackgroundColor.IsDisplayableColor())
            {
                using (var fillPaint = new SKPaint
                {
                    Style = SKPaintStyle.Fill,
                    Color = circleBackgroundColor.ToSKColor(),
                    IsAntialias = true
                })
                {
                    DrawCircle(imageInfo, canvas, fillPaint, scaledStrokeWidth);
                }
            }

            if (borderColor.IsDisplayableColor())
            {
                using (var strokePaint = new SKPaint
                {
                    Style = SKPaintStyle.Stroke,
                    Color = borderColor.ToSKColor(),
                    IsAntialias = true
                })
                {
                    DrawCircle(imageInfo, canvas, strokePaint, scaledStrokeWidth);
                }
            }
        }
    }
}
