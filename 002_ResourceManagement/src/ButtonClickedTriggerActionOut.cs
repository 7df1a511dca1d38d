using Xamarin.Forms;

namespace ResourceManagement
{
	/// <summary>
	/// Rotates the arrow image back to 0 degrees over 200 ms, undoing the In action.
	/// </summary>
	public class ButtonClickedTriggerActionOut : TriggerAction<Image>
    {
        protected override void Invoke(Image sender)
        {            
            sender.RotateTo(0, 200, Easing.Linear);

        }
    }
}
