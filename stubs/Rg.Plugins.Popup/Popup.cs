// Stand-in for the Rg.Plugins.Popup members the app calls, for running it here.
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
	/// <summary>A page shown above the current one.</summary>
	public class PopupPage : ContentPage
	{
		public bool CloseWhenBackgroundIsClicked { get; set; } = true;
		public bool HasSystemPadding { get; set; } = true;
	}
}

namespace Rg.Plugins.Popup.Extensions
{
	using System.Linq;
	using Rg.Plugins.Popup.Pages;

	public static class NavigationExtension
	{
		/// <summary>Closes every popup page open above the navigation's pages.</summary>
		public static async Task PopAllPopupAsync(this INavigation sender, bool animate = true)
		{
			while (sender.ModalStack.LastOrDefault() is PopupPage)
				await sender.PopModalAsync(animate);
		}
	}
}
