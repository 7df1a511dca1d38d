/*
 * Restyles every Forms Picker on Android with the picker background drawable, a 15 dp text size
 * and black hint text once its native control exists.
 */
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using ResourceManagement.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(Picker), typeof(MyPickerRenderer))]
namespace ResourceManagement.Droid
{
    public class MyPickerRenderer : PickerRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Picker> e)
        {
            base.OnElementChanged(e);
            if (Control != null)
            {
                Control.SetBackgroundResource(Resource.Drawable.picker);
                // Dip scales the size by screen density, so 15 gives about the same physical size
                // on different devices.
                Control.SetTextSize(Android.Util.ComplexUnitType.Dip, 15);
                Control.SetHintTextColor(Android.Graphics.Color.Black);
            }
        }
    }
}
