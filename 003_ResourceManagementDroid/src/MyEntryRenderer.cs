using Android.Graphics.Drawables;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.Text;
using ResourceManagement.Droid;
using Android.Content;
using ResourceManagement.Renderers;
using Android.Graphics;

[assembly: ExportRenderer(typeof(Entry), typeof(MyEntryRenderer))]
namespace ResourceManagement.Droid
{
	public class MyEntryRenderer : EntryRenderer
	{
		public MyEntry ValidateEntry;
		public MyEntry ValidateEntry2;
		protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
		{
			base.OnElementChanged(e);
			if (Control != null)
			{

				Control.SetTextColor(Android.Graphics.Color.Black);
				Control.SetBackgroundResource(Resource.Drawable.entry);
				Control.SetHintTextColor(Android.Graphics.Color.Gray);

				// Every Entry uses this renderer; a plain Entry gives null and is not validated.
				ValidateEntry = e.NewElement as MyEntry;
				// Validation runs on each text change, not on first display, so an untouched
				// required field shows no warning. Hooked once, whatever the element changes.
				Control.TextChanged -= Control_TextChanged;
				Control.TextChanged += Control_TextChanged;
			}
		}

		public void Control_TextChanged(object sender, Android.Text.TextChangedEventArgs e)
			{
			if ((this.ValidateEntry != null && this.ValidateEntry.IsRequried) && (Control != null))
			{

				// Empty text sets the warning background and error message; any text brings back
				// the normal background, and Android clears the error itself once the text is
				// edited.
				if (Control.Text.Length == 0)
				{
					Control.SetBackgroundResource(Resource.Drawable.entryValidation);
					Control.SetError(ValidateEntry.ErrorMessage, null);
				}
				else
				{
					Control.SetBackgroundResource(Resource.Drawable.entry);
				}
			}
		}
	}
}
