namespace ResourceManagement.ViewModels
{
	public class NotificationHistoryViewModel : BaseViewModel
	{
		public NotificationHistoryViewModel(string ntfnId)
		{
		}

		public void SetInitLoad(string ntfnId)
		{
		}
	}
}
