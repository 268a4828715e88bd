/*
 * Makes a Xamarin.Forms label on Android end with an ellipsis when its text is cut off. With a
 * positive MaxLines, the line limit is set once when the element attaches. Otherwise a
 * layout-change handler recomputes the limit from the view's height after every layout, so the
 * text fills the space it has and is cut at the last whole line.
 */
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.Runtime;
using Android.Text;
using Android.Widget;

[assembly: ExportRenderer(typeof(VELROREN.Controls.WrappedTruncatedLabel), typeof(VELROREN.Controls.WrappedTruncatedLabelRenderer))]
namespace VELROREN.Controls
{
    public class WrappedTruncatedLabel : Xamarin.Forms.Label
    {

    }
    public class WrappedTruncatedLabelRenderer : LabelRenderer
    {
        public WrappedTruncatedLabelRenderer()
        {
        }

        public WrappedTruncatedLabelRenderer(Android.Content.Context context) : base(context)
        {
        }
        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Label> e)
        {
            // Exceptions during setup are swallowed, including the one thrown when NewElement is
            // null. The label then keeps whatever was applied before the failure.
            try
            {
                base.OnElementChanged(e);
                if (Control != null)
                {
                    // A renderer reused for another element drops the handler added for the last one.
                    Control.LayoutChange -= Control_LayoutChange;
                    // A limit of 1 keeps the platform's single-line setting; only limits above 1
                    // switch multi-line on explicitly.
                    if (((WrappedTruncatedLabel)e.NewElement).MaxLines > 0)
                    {
                        Control.Ellipsize = TextUtils.TruncateAt.End;
                        Control.SetMaxLines(((WrappedTruncatedLabel)e.NewElement).MaxLines);
                        if (((WrappedTruncatedLabel)e.NewElement).MaxLines > 1)
                        {
                            Control.SetSingleLine(false);
                        }
                    }
                    else
                    {
                        // MaxLines of 0, or the unset -1, fits as many whole lines as the laid-out
                        // height allows, e.g. 100 px high with 24 px lines gives 4 lines.
                        Control.LayoutChange += Control_LayoutChange;
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Runs after each layout pass. The integer division drops any partial line, so the last
        /// visible line is always a whole one.
        /// </summary>
        void Control_LayoutChange(object s, Android.Views.View.LayoutChangeEventArgs args)
        {
            Control.Ellipsize = TextUtils.TruncateAt.End;
            Control.SetMaxLines((args.Bottom - args.Top) / Control.LineHeight);
        }
    }
}
