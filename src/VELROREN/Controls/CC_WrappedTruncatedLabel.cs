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
            try
            {
                base.OnElementChanged(e);
                if (Control != null)
                {
                    // A positive MaxLines truncates at that count with an ellipsis at the end.
                    if (((WrappedTruncatedLabel)((object)e.NewElement)).MaxLines != 0)
                    {
                        Control.Ellipsize = TextUtils.TruncateAt.End;
                        Control.SetMaxLines(((WrappedTruncatedLabel)((object)e.NewElement)).MaxLines);
                        if (((WrappedTruncatedLabel)((object)e.NewElement)).MaxLines > 1)
                        {
                            Control.SetSingleLine(false);
                        }
                    }
                    else
                    {
                        // MaxLines of 0 fits as many whole lines as the laid-out height allows,
                        // e.g. 100 px high with 24 px lines gives 4 lines.
                        Control.LayoutChange += (s, args) =>
                        {
                            Control.Ellipsize = TextUtils.TruncateAt.End;
                            Control.SetMaxLines((args.Bottom - args.Top) / Control.LineHeight);
                        };
                    }
                }
            }
            catch { }
        }
    }
}
