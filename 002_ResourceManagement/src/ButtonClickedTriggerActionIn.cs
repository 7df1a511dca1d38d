/*
 * A trigger action that rotates the target image to 180 degrees over 200 ms with linear easing.
 */
using Xamarin.Forms;

namespace ResourceManagement
{
    public class ButtonClickedTriggerActionIn : TriggerAction<Image>
    {
        protected override void Invoke(Image sender)
        {
            sender.RotateTo(180, 200, Easing.Linear);            
        }
    }
}
