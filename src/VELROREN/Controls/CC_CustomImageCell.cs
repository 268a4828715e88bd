/*
 * Makes image cells in lists crop their picture to fill its frame. The renderer lets the base
 * build the cell's layout, then sets center-crop scaling on that layout's first child.
 */
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.Widget;

[assembly: ExportCell(typeof(VELROREN.Controls.CustomImageCell), typeof(VELROREN.Controls.CustomImageCellRenderer))]
namespace VELROREN.Controls
{
    public class CustomImageCell : Xamarin.Forms.ImageCell
    {
    }
    public class CustomImageCellRenderer : ImageCellRenderer
    {
        protected override Android.Views.View GetCellCore(Xamarin.Forms.Cell item, Android.Views.View convertView, Android.Views.ViewGroup parent, global::Android.Content.Context context)
        {
            var linearLayout = (LinearLayout)base.GetCellCore(item, convertView, parent, context);
            // The cast assumes the base cell layout keeps the ImageView as its first child.
            ImageView imageView = (ImageView)linearLayout?.GetChildAt(0);
             imageView.SetScaleType(ImageView.ScaleType.CenterCrop);
            return linearLayout;
        }
    }
}
