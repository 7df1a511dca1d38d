using Xamarin.Forms;

namespace ResourceManagement.Models
{
	/// <summary>
	/// A person found by the member search; Id is the person id sent in SaveReqObjectData.MemberIds.
	/// </summary>
	public class SearchMembersDatum : BindableObject
	{
		private bool _isChecked;
		private string _imagePath;

		public int Id { get; set; }
		public string FirstName { get; set; }
		public string LastName { get; set; }

		public string DisplayName => FirstName + " " + LastName;

		public bool IsChecked
		{
			get { return _isChecked; }
			set
			{
				_isChecked = value;
				OnPropertyChanged();
			}
		}

		public string ImagePath
		{
			get { return _imagePath; }
			set
			{
				_imagePath = value;
				OnPropertyChanged();
			}
		}
	}
}
