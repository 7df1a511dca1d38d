using Xamarin.Forms;

namespace ResourceManagement
{
	/// <summary>
	/// Also targets 180 degrees, so running it after the In action leaves the image unchanged.
	/// </summary>
	public class ButtonClickedTriggerActionOut : TriggerAction<Image>
    {
        protected override void Invoke(Image sender)
        {            
            sender.RotateTo(180, 200, Easing.Linear);

        }
    }
}
