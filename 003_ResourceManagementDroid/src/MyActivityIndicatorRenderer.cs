/*
 * Registers a renderer for every ActivityIndicator whose UpdateColor tints the spinner drawable
 * with the element's Color.
 */
using Android.Graphics;
using Android.OS;
using ResourceManagement.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(ActivityIndicator), typeof(MyActivityIndicatorRenderer))]
namespace ResourceManagement.Droid
{
    public class MyActivityIndicatorRenderer : ActivityIndicatorRenderer
    {
        private void UpdateColor()
        {
            // Newer versions keep their default tint; SrcIn keeps the drawable's shape but
            // replaces its color.
            if (Build.VERSION.SdkInt > BuildVersionCodes.Lollipop)
                return;
            var color = Element.Color;

            Control.IndeterminateDrawable.SetColorFilter(color.ToAndroid(), PorterDuff.Mode.SrcIn);
        }
    }
}
