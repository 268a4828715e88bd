// Stand-in for Xamarin.Forms.Platform.Android's renderer and effect base classes: signatures only, since the
// stand-in device draws no native views (the screen is text, see stubs/Device/Screen.cs).
using System;
using System.ComponentModel;
using Android.Content;

namespace Xamarin.Forms.Platform.Android
{
    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement) { OldElement = oldElement; NewElement = newElement; }
        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public class VisualElementRenderer<TElement> : global::Android.Views.ViewGroup where TElement : VisualElement
    {
        public VisualElementRenderer(Context context) : base(context) { }
        /// <summary>
        /// Never assigned in this stub, and OnElementChanged below is never called, unlike
        /// Xamarin.Forms, where the renderer sets Element and raises OnElementChanged when a Forms
        /// element is attached.
        /// </summary>
        public TElement Element { get; private set; }
        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e) { }
    }

    public class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : global::Android.Views.View
    {
        public ViewRenderer(Context context) : base(context) { }
        /// <summary>
        /// Stays null here, whereas Xamarin.Forms sets it through SetNativeControl.
        /// </summary>
        public TNativeView Control { get; private set; }
    }

    public class EntryRenderer : ViewRenderer<Entry, global::Android.Widget.EditText>
    {
        public EntryRenderer() : base(global::Android.App.Application.Context) { }
        public EntryRenderer(Context context) : base(context) { }
    }

    public class EditorRenderer : ViewRenderer<Editor, global::Android.Widget.EditText>
    {
        public EditorRenderer() : base(global::Android.App.Application.Context) { }
        public EditorRenderer(Context context) : base(context) { }
    }

    public class ButtonRenderer : ViewRenderer<Button, global::Android.Widget.Button>
    {
        public ButtonRenderer() : base(global::Android.App.Application.Context) { }
        public ButtonRenderer(Context context) : base(context) { }
    }

    public class LabelRenderer : ViewRenderer<Label, global::Android.Widget.TextView>
    {
        public LabelRenderer() : base(global::Android.App.Application.Context) { }
        public LabelRenderer(Context context) : base(context) { }
    }

    public class WebViewRenderer : ViewRenderer<WebView, global::Android.Webkit.WebView>
    {
        public WebViewRenderer() : base(global::Android.App.Application.Context) { }
        public WebViewRenderer(Context context) : base(context) { }
    }

    public class PageRenderer : VisualElementRenderer<Page>
    {
        public PageRenderer() : base(global::Android.App.Application.Context) { }
        public PageRenderer(Context context) : base(context) { }
    }

    public class CellRenderer
    {
        protected virtual global::Android.Views.View GetCellCore(Cell item, global::Android.Views.View convertView, global::Android.Views.ViewGroup parent, Context context) => null;
    }

    public class TextCellRenderer : CellRenderer { }

    public class ImageCellRenderer : TextCellRenderer { }

    public abstract class PlatformEffect : PlatformEffect<global::Android.Views.ViewGroup, global::Android.Views.View> { }

    public static class ColorExtensions
    {
        public static global::Android.Graphics.Color ToAndroid(this Color color) =>
            new global::Android.Graphics.Color((byte)(color.R * 255), (byte)(color.G * 255), (byte)(color.B * 255), (byte)(color.A * 255));
    }
}
