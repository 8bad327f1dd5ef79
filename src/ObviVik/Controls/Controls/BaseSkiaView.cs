/*
 * Base for SkiaSharp canvas views that records, on each paint, how many canvas pixels match one
 * device-independent unit, so subclasses can scale their sizes.
 */
using SkiaSharp.Views.Forms;
using Xamarin.Forms;

namespace ObviVik.Controls.Controls
{
    public class BaseSkiaView : SKCanvasView
    {
        protected float PixelScaleFactor { get; private set; }

        protected override void OnPaintSurface(SKPaintSurfaceEventArgs e)
        {
            base.OnPaintSurface(e);

            if (Width <= 0)
            {
                // Occurs between view instantiation and layout pass
                PixelScaleFactor = 1;
                return;
            }

            // Canvas pixel width over layout width: a 300-pixel surface on a view 100 units wide
            // gives 3.
            PixelScaleFactor = (float) (e.Info.Width / Width);
        }

        /// <summary>
        /// Used as a propertyChanged callback so a change to a drawing property repaints the view.
        /// </summary>
        protected static void InvalidateSurfaceOnPropertyChanged(BindableObject bindable, object oldValue,
            object newValue)
        {
            ((SKCanvasView) bindable).InvalidateSurface();
        }
    }
}
