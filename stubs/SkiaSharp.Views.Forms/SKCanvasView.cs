/*
 * Stand-in for SkiaSharp.Views.Forms (not served here; on a phone a renderer draws the view).
 * InvalidateSurface draws through OnPaintSurface onto a raster surface of the real SkiaSharp, sized
 * to the view's laid-out size times PixelScale, and keeps the result in Snapshot, which SavePng
 * writes out. A view that is not laid out yet is not drawn; a new size draws it again.
 */
using System;
using System.IO;
using Xamarin.Forms;

namespace SkiaSharp.Views.Forms
{
    public class SKPaintSurfaceEventArgs : EventArgs
    {
        public SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info)
        {
            Surface = surface;
            Info = info;
        }

        public SKSurface Surface { get; }
        public SKImageInfo Info { get; }
    }

    public class SKCanvasView : View
    {
        /// <summary>Device pixels per layout unit.</summary>
        public static float PixelScale { get; set; } = 1;

        /// <summary>The last image drawn, or null.</summary>
        public SKImage Snapshot { get; private set; }

        public void InvalidateSurface()
        {
            var info = new SKImageInfo((int)Math.Round(Width * PixelScale), (int)Math.Round(Height * PixelScale));
            if (info.Width <= 0 || info.Height <= 0)
                return;

            using (var surface = SKSurface.Create(info))
            {
                OnPaintSurface(new SKPaintSurfaceEventArgs(surface, info));
                Snapshot?.Dispose();
                Snapshot = surface.Snapshot();
            }
        }

        public void SavePng(string path)
        {
            using (var data = Snapshot.Encode(SKEncodedImageFormat.Png, 100))
                File.WriteAllBytes(path, data.ToArray());
        }

        protected virtual void OnPaintSurface(SKPaintSurfaceEventArgs e)
        {
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            InvalidateSurface();
        }
    }

    public static class Extensions
    {
        /// <summary>Color.Default, which has no components, gives transparent.</summary>
        public static SKColor ToSKColor(this Color color) => color.IsDefault
            ? SKColors.Transparent
            : new SKColor((byte)(color.R * 255), (byte)(color.G * 255), (byte)(color.B * 255), (byte)(color.A * 255));
    }
}
