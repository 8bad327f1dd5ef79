/*
 * Fills its whole Skia surface with a two-color linear gradient from StartColor to EndColor. It
 * runs left to right when Orientation is Horizontal and top to bottom otherwise. Each property
 * change calls InvalidateSurfaceOnPropertyChanged, and each paint clears the canvas before drawing
 * the gradient over the full rectangle.
 */
using Xamarin.Forms;
using SkiaSharp.Views.Forms;
using SKPaintSurfaceEventArgs = SkiaSharp.Views.Forms.SKPaintSurfaceEventArgs;
using SKShader = SkiaSharp.SKShader;
using SKPaint = SkiaSharp.SKPaint;
using SKRect = SkiaSharp.SKRect;
using SKPoint = SkiaSharp.SKPoint;
using SKShaderTileMode = SkiaSharp.SKShaderTileMode;

namespace ObviVik.Controls.Controls
{
    public class LinearGradient : BaseSkiaView
    {
        public static readonly BindableProperty OrientationProperty = BindableProperty.Create(nameof(Orientation), typeof(LinearGradientOrientation), typeof(LinearGradient), LinearGradientOrientation.Vertical, BindingMode.TwoWay, null, InvalidateSurfaceOnPropertyChanged);

        public static readonly BindableProperty StartColorProperty = BindableProperty.Create(nameof(StartColor), typeof(Color), typeof(LinearGradient), Color.Default, BindingMode.TwoWay, null, InvalidateSurfaceOnPropertyChanged);

        public static readonly BindableProperty EndColorProperty = BindableProperty.Create(nameof(EndColor), typeof(Color), typeof(LinearGradient), Color.Default, BindingMode.TwoWay, null, InvalidateSurfaceOnPropertyChanged);

        public LinearGradientOrientation Orientation
        {
            get => (LinearGradientOrientation)GetValue(OrientationProperty);
            set => SetValue(OrientationProperty, value);
        }

        public Color StartColor
        {
            get => (Color)GetValue(StartColorProperty);
            set => SetValue(StartColorProperty, value);
        }

        public Color EndColor
        {
            get => (Color)GetValue(EndColorProperty);
            set => SetValue(EndColorProperty, value);
        }

        protected override void OnPaintSurface(SKPaintSurfaceEventArgs e)
        {
            base.OnPaintSurface(e);

            var info = e.Info;
            var canvas = e.Surface.Canvas;

            canvas.Clear();

            using (var paint = new SKPaint())
            {
                var rect = new SKRect(0, 0, info.Width, info.Height);

                SKPoint start;
                SKPoint end;

                // Only Horizontal is tested, so Vertical and any other value fall to the vertical
                // branch, the reverse of the check in GradientSeparator.
                if (Orientation == LinearGradientOrientation.Horizontal)
                {
                    // The line runs along the middle row; a linear gradient is constant across it,
                    // so the row chosen does not affect the colors.
                    start = new SKPoint(0, info.Height / 2f);
                    end = new SKPoint(info.Width, start.Y);
                }
                else
                {
                    start = new SKPoint(info.Width / 2f, 0);
                    end = new SKPoint(start.X, info.Height);
                }

                // StartColor sits at stop 0 and EndColor at stop 1, so on a surface 300 px wide in
                // Horizontal, x = 150 gets an even mix of the two. The gradient spans exactly the
                // rectangle, so Repeat tiling never appears inside it.
                paint.Shader = SKShader.CreateLinearGradient(start,
                    end,
                    new[] { StartColor.ToSKColor(), EndColor.ToSKColor() },
                    new[] { 0.0f, 1 },
                    SKShaderTileMode.Repeat);

                canvas.DrawRect(rect, paint);
            }
        }
    }
}
