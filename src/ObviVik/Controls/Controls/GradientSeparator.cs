/*
 * Fills its whole Skia surface with a symmetric linear gradient: OuterColor at both ends and
 * InnerColor in the middle. It runs top to bottom when Orientation is Vertical and left to right
 * otherwise. Each property change calls InvalidateSurfaceOnPropertyChanged, and every paint clears
 * the canvas and redraws from the current values.
 */
using Xamarin.Forms;
using SkiaSharp.Views.Forms;
using SKShader = SkiaSharp.SKShader;
using SKPaintSurfaceEventArgs = SkiaSharp.Views.Forms.SKPaintSurfaceEventArgs;
using SKShaderTileMode = SkiaSharp.SKShaderTileMode;
using SKPaint = SkiaSharp.SKPaint;
using SKRect = SkiaSharp.SKRect;
using SKPoint = SkiaSharp.SKPoint;

namespace ObviVik.Controls.Controls
{
    public class GradientSeparator : BaseSkiaView
    {
        public static readonly BindableProperty OrientationProperty = BindableProperty.Create(nameof(Orientation), typeof(LinearGradientOrientation), typeof(GradientSeparator), LinearGradientOrientation.Vertical, BindingMode.TwoWay, null, InvalidateSurfaceOnPropertyChanged);

        public static readonly BindableProperty OuterColorProperty = BindableProperty.Create(nameof(OuterColor), typeof(Color), typeof(GradientSeparator), Color.Default, BindingMode.TwoWay, null, InvalidateSurfaceOnPropertyChanged);

        public static readonly BindableProperty InnerColorProperty = BindableProperty.Create(nameof(InnerColor), typeof(Color), typeof(GradientSeparator), Color.Default, BindingMode.TwoWay, null, InvalidateSurfaceOnPropertyChanged);

        public LinearGradientOrientation Orientation
        {
            get => (LinearGradientOrientation)GetValue(OrientationProperty);
            set => SetValue(OrientationProperty, value);
        }

        public Color OuterColor
        {
            get => (Color)GetValue(OuterColorProperty);
            set => SetValue(OuterColorProperty, value);
        }

        public Color InnerColor
        {
            get => (Color)GetValue(InnerColorProperty);
            set => SetValue(InnerColorProperty, value);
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

                // Any value other than Vertical takes the horizontal branch; Vertical is also the
                // default.
                if (Orientation == LinearGradientOrientation.Vertical)
                {
                    // The line runs down the center column, and because a linear gradient only
                    // varies along its line, the x position does not change the colors.
                    start = new SKPoint(info.Width / 2f, 0);
                    end = new SKPoint(start.X, info.Height);
                }
                else
                {
                    start = new SKPoint(0, info.Height / 2f);
                    end = new SKPoint(info.Width, start.Y);
                }

                // Stops at 0, 0.5 and 1 put InnerColor at the midpoint. For a surface 100 px tall
                // in Vertical, y = 0 and y = 100 get OuterColor and y = 50 gets InnerColor. The
                // gradient spans exactly the rectangle, so Repeat tiling never shows inside it.
                paint.Shader = SKShader.CreateLinearGradient(start,
                    end,
                    new[] { OuterColor.ToSKColor(), InnerColor.ToSKColor(), OuterColor.ToSKColor() },
                    new float[] { 0, 0.5f, 1 },
                    SKShaderTileMode.Repeat);

                canvas.DrawRect(rect, paint);
            }
        }
    }
}
