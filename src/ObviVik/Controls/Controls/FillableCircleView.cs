/*
 * Adds a progress ring on top of CircleView. After the base circle is drawn, an arc in
 * FilledBorderColor starts at the top and sweeps clockwise by Percent of a full turn, with round
 * dots at both ends once the arc is long enough. Percent is read as a fraction, so 1 is 360
 * degrees. The arc uses the same radius as the base circle, so it covers the border ring.
 */
using System;
using Xamarin.Forms;
using SkiaSharp.Views.Forms;
using ObviVik.Controls.Extensions;
using SKCanvas = SkiaSharp.SKCanvas;
using SKPath = SkiaSharp.SKPath;
using SKPaint = SkiaSharp.SKPaint;
using SKRect = SkiaSharp.SKRect;
using SKPaintStyle = SkiaSharp.SKPaintStyle;
using SKImageInfo = SkiaSharp.SKImageInfo;

namespace ObviVik.Controls.Controls
{
    public class FillableCircleView : CircleView
    {
        public static readonly BindableProperty FilledBorderColorProperty = BindableProperty.Create(nameof(FilledBorderColor), typeof(Color), typeof(FillableCircleView), Color.Default, BindingMode.TwoWay, null, InvalidateSurfaceOnPropertyChanged);

        public static readonly BindableProperty PercentProperty = BindableProperty.Create(nameof(Percent), typeof(float), typeof(FillableCircleView), default(float), BindingMode.TwoWay, null, InvalidateSurfaceOnPropertyChanged);

        public Color FilledBorderColor
        {
            get => (Color)GetValue(FilledBorderColorProperty);
            set => SetValue(FilledBorderColorProperty, value);
        }

        public float Percent
        {
            get => (float)GetValue(PercentProperty);
            set => SetValue(PercentProperty, value);
        }

        public static void DrawOn(SKImageInfo imageInfo, SKCanvas canvas, float scaledStrokeWidth, Color filledBorderColor, float percent)
        {
            if (filledBorderColor.IsDisplayableColor())
            {
                var radius = System.Math.Min(imageInfo.Width, imageInfo.Height) / 2f - scaledStrokeWidth / 2;

                var centerX = imageInfo.Width / 2f;
                var centerY = imageInfo.Height / 2f;

                // Maps an angle measured clockwise from the top onto the circle: 90 minus the
                // angle gives a standard counterclockwise angle from the x axis, and sine is
                // negated because canvas y grows downward. Angle 0 gives (centerX, centerY -
                // radius), the top; angle 90 gives (centerX + radius, centerY), the right.
                void DrawSmallCircle(SKPaint paint, float angle)
                {
                    var angleInRadians = ((90 - angle + 360) % 360) * Math.PI / 180;
                    var cos = (float)Math.Cos(angleInRadians);
                    var sin = (float)-Math.Sin(angleInRadians);

                    // The dot's radius is half the stroke, so its diameter matches the ring's
                    // width.
                    canvas.DrawCircle(centerX + radius * cos, centerY + radius * sin, scaledStrokeWidth / 2, paint);
                }

                var rect = new SKRect(centerX - radius, centerY - radius, centerX + radius, centerY + radius);

                using (var borderPaint = new SKPaint
                {
                    IsAntialias = true,
                    StrokeWidth = scaledStrokeWidth,
                    Color = filledBorderColor.ToSKColor(),
                    Style = SKPaintStyle.Stroke
                })
                {
                    using (var path = new SKPath())
                    {
                        // Skia treats -90 degrees as straight up, and a positive sweep runs
                        // clockwise; Percent 0.25 sweeps 90 degrees, from the top to the right.
                        path.AddArc(rect, -90, 360 * percent);

                        canvas.DrawPath(path, borderPaint);

                        // Below 0.005 (1.8 degrees) no end dots are drawn.
                        if (percent > 0.005)
                        {
                            using (var smallCircle = new SKPaint
                            {
                                IsAntialias = true,
                                StrokeWidth = 0,
                                Color = filledBorderColor.ToSKColor(),
                                Style = SKPaintStyle.Fill
                            })
                            {
                                DrawSmallCircle(smallCircle, 359.5f);
                                DrawSmallCircle(smallCircle, 360 * percent);
                            }
                        }
                    }
                }
            }
        }

        protected override void DrawView(SKImageInfo imageInfo, SKCanvas canvas)
        {
            // The base circle is drawn first so the arc lies over it.
            base.DrawView(imageInfo, canvas);

            DrawOn(imageInfo, canvas, ScaledStrokeWidth, FilledBorderColor, Percent);
        }
    }
}
