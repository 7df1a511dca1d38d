using ResourceManagement.Models;

namespace ResourceManagement.ViewModels
{
	public class NotificationCreateViewModel : BaseViewModel
	{
		public TrulyObservableCollection<SearchMembersDatum> SelectedMembers { get; set; }

		public TrulyObservableCollection<Datum> SelectedGroups { get; set; }

		public void SetInitLoad()
		{
		}
	}
}
