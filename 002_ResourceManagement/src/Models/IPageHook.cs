namespace ResourceManagement.Models
{
	/// <summary>
	/// A page that drops its MessagingCenter subscriptions when the menu leaves it.
	/// </summary>
	public interface IPageHook
	{
		void UnsubscribeFromMessages();
	}
}
