/*
 * Registers an Android renderer for BorderedEditor, an Editor subclass with no members of its own.
 * The renderer only hands each step to the stock EditorRenderer, so the control looks and behaves
 * like a plain Editor.
 */
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.Content;
using Android.Graphics.Drawables;
using Java.Lang;

[assembly: ExportRenderer(typeof(VELROREN.Controls.BorderedEditor), typeof(VELROREN.Controls.BorderedEditorRenderer))]
namespace VELROREN.Controls
{
    public class BorderedEditor : Xamarin.Forms.Editor
    {

    }
    public class BorderedEditorRenderer : EditorRenderer
    {
        public BorderedEditorRenderer()
        {
        }

        /// <summary>
        /// Passes the Android context on to the base renderer, which creates the native text view
        /// from it.
        /// </summary>
        public BorderedEditorRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Editor> e)
        {
            base.OnElementChanged(e);
        }
    }
}
