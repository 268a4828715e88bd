// Stand-in for Mono.Android's Android.Views, Android.Widget and Android.Webkit: the view types the renderers build on
// (mostly by signature), ViewConfiguration, and Toast shown on the stand-in device's screen.
using System;
using System.Collections.Generic;
using Android.Content;

namespace Android.Views
{
    public class View
    {
        public View(Context context) { Context = context; }

        public Context Context { get; }
        public int Left { get; private set; }
        public int Top { get; private set; }
        public int Width { get; private set; }
        public int Height { get; private set; }

        public event EventHandler<LayoutChangeEventArgs> LayoutChange;

        /// <summary>Places the view; a changed frame raises LayoutChange.</summary>
        public void Layout(int l, int t, int r, int b)
        {
            bool bChanged = l != Left || t != Top || r - l != Width || b - t != Height;
            Left = l; Top = t; Width = r - l; Height = b - t;
            if (bChanged)
                LayoutChange?.Invoke(this, new LayoutChangeEventArgs { Left = l, Top = t, Right = r, Bottom = b });
        }

        /// <summary>
        /// All four values are ignored; Android stores the padding and lays out the content inside
        /// it.
        /// </summary>
        public void SetPadding(int left, int top, int right, int bottom) { }
        protected virtual void OnDetachedFromWindow() { }
        protected virtual void DispatchDraw(Android.Graphics.Canvas canvas) { }

        public class LayoutChangeEventArgs : EventArgs
        {
            public int Left { get; set; }
            public int Top { get; set; }
            public int Right { get; set; }
            public int Bottom { get; set; }
        }
    }

    public class ViewGroup : View
    {
        public ViewGroup(Context context) : base(context) { }

        /// <summary>
        /// Gives null for every index, whereas Android returns the child at that position.
        /// </summary>
        public View GetChildAt(int index) => null;
    }

    public class ViewConfiguration
    {
        public static ViewConfiguration Get(Context context) => new ViewConfiguration();
        public bool HasPermanentMenuKey => false;
    }
}

namespace Android.Widget
{
    public enum ToastLength { Short = 0, Long = 1 }

    public class Toast
    {
        private readonly string _sText;

        private Toast(string sText) { _sText = sText; }

        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);

        public void Show() => Stubs.StandInDevice.Show("toast: " + _sText);
    }

    public class TextView : Android.Views.View
    {
        public TextView(Context context) : base(context) { }

        public string Text { get; set; }
        public Android.Graphics.PaintFlags PaintFlags { get; set; }
        public Android.Text.TextUtils.TruncateAt Ellipsize { get; set; }
        /// <summary>
        /// Fixed at 1, whereas Android computes it from the font and line spacing.
        /// </summary>
        public int LineHeight => 1;
        public void SetMaxLines(int maxLines) { }
        public void SetSingleLine(bool singleLine) { }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { }

        public void SetRawInputType(Android.Text.InputTypes type) { }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }

        public void SetAllCaps(bool allCaps) { }
    }

    public class ImageView : Android.Views.View
    {
        public ImageView(Context context) : base(context) { }

        public void SetScaleType(ScaleType scaleType) { }

        public sealed class ScaleType
        {
            public static readonly ScaleType CenterCrop = new ScaleType();
        }
    }

    public class LinearLayout : Android.Views.ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }
    }
}

namespace Android.Webkit
{
    public class WebView : Android.Views.ViewGroup
    {
        public WebView(Context context) : base(context) { }

        public WebSettings Settings { get; } = new WebSettings();
        /// <summary>
        /// Loads nothing and the URL is dropped; Android's WebView fetches and renders it.
        /// </summary>
        public void LoadUrl(string url) { }
    }

    public class WebSettings
    {
        public bool AllowUniversalAccessFromFileURLs { get; set; }
    }
}
