/*
 * Lets a Xamarin.Forms button on Android turn off automatic capitals and set its inner padding.
 * When the native control exists, the renderer reads AllCaps and Padding from the CustomButton and
 * applies them to that control.
 */
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.Content;

[assembly: ExportRenderer(typeof(VELROREN.Controls.CustomButton), typeof(VELROREN.Controls.CustomButtonRenderer))]
namespace VELROREN.Controls
{
    public class CustomButton : Xamarin.Forms.Button
    {
        public bool AllCaps { get; set; }
        public string Tag { get; set; } = "";
        public Thickness Padding { get; set; } = new Thickness(10, 10);
    }
    public class CustomButtonRenderer : ButtonRenderer
    {
        public CustomButtonRenderer()
        {
        }

        public CustomButtonRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Button> e)
        {
            base.OnElementChanged(e);

            if (Control != null)
            {
                // Only false changes anything; true leaves the platform's own capitalisation as it
                // is.
                if (((CustomButton)e.NewElement).AllCaps == false) Control.SetAllCaps(false);
                Thickness padding = ((CustomButton)e.NewElement).Padding;
                // Thickness holds doubles and each cast truncates toward zero, so a left of 10.7
                // becomes 10; Android's SetPadding takes the values as pixels.
                Control.SetPadding(((int)padding.Left), ((int)padding.Top), ((int)padding.Right), ((int)padding.Bottom));

            }
        }
    }

}
