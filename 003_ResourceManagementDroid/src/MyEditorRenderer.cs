/*
 * Gives every Forms Editor on Android black text, gray hint text and the shared entry background,
 * and fixes its size.
 */
using Android.Graphics.Drawables;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.Text;
using ResourceManagement.Droid;
using Android.Graphics;
[assembly: ExportRenderer(typeof(Editor), typeof(MyEditorRenderer))]
namespace ResourceManagement.Droid
{
	public class MyEditorRenderer:EditorRenderer
	{
		protected override void OnElementChanged(ElementChangedEventArgs<Editor> e)
		{
			base.OnElementChanged(e);
			// Control is null until a native view exists; SetHeight and SetWidth take pixels, so
			// 175 by 100 looks different across screen densities.
			if (Control != null)
			{
				Control.SetTextColor(Android.Graphics.Color.Black);
				Control.SetBackgroundResource(Resource.Drawable.entry);
				Control.SetMaxLines(20);
				Control.SetHintTextColor(Android.Graphics.Color.Gray);
				Control.SetHeight(175);
				Control.SetWidth(100);

			}
		}
	}
}
