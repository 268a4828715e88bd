/*
 * Paints a content page's background with a horizontal two-colour gradient on Android. The page
 * exposes StartColor and EndColor, and the renderer copies them when a page attaches with no
 * previous one. On every draw it fills the canvas with a left-to-right gradient before the child
 * views are drawn over it. These are plain properties, so changing them after attach does not
 * change the drawing.
 */
using Android.Content;
using Android.Graphics;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Color = Xamarin.Forms.Color;


[assembly: ExportRenderer(typeof(VELROREN.Controls.GradientContentPage), typeof(VELROREN.Controls.GradientContentPageRenderer))]
namespace VELROREN.Controls
{
    public class GradientContentPage : ContentPage
    {
        public GradientContentPage()
        {
        }
        public Color StartColor { get; set; }
        public Color EndColor { get; set; }
    }
    public class GradientContentPageRenderer : PageRenderer
    {
        /// <summary>
        /// Renderer-side copies of the page colours; until a page attaches they keep their default
        /// value.
        /// </summary>
        private Color StartColor { get; set; }
        private Color EndColor { get; set; }
        public GradientContentPageRenderer() { }

        public GradientContentPageRenderer(Context context) : base(context) { }



        protected override void DispatchDraw(Android.Graphics.Canvas canvas)
        {
            // The gradient runs from x 0 to the view width at y 0, so the colour changes only
            // across the width. Mirror mode only matters outside that span.
            LinearGradient gradient = new LinearGradient(0, 0, Width, 0,
                StartColor.ToAndroid(), EndColor.ToAndroid(), Shader.TileMode.Mirror);
            Paint paint = new Paint() { Dither = true };
            paint.SetShader(gradient);
            // Filling before base.DispatchDraw keeps the gradient under the child views; drawing
            // it afterwards would cover them.
            canvas.DrawPaint(paint);
            base.DispatchDraw(canvas);
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Page> e)
        {
            base.OnElementChanged(e);
            // Returns when a previous element is being replaced or no element is attached, so
            // colours are read only on a first attach.
            if (e.OldElement != null || this.Element == null)
            {
                return;
            }

            try
            {
                // If the element is not a GradientContentPage, page is null; the exception is
                // swallowed and the colours stay as they were.
                GradientContentPage page = e.NewElement as GradientContentPage;
                StartColor = page.StartColor;
                EndColor = page.EndColor;
            }
            catch (Exception)
            { }
        }
    }

}
