using ResourceManagement.Models;
using Xamarin.Forms;

namespace ResourceManagement.Views
{
	public partial class StatusUpdateDashboardPage : ContentPage, IPageHook
	{
		public StatusUpdateDashboardPage()
		{
		}

		public void UnsubscribeFromMessages()
		{
		}
	}
}
