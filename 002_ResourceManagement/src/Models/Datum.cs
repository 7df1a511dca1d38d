using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ResourceManagement.Models
{
	/// <summary>
	/// A notification group found by the group search, with its tick state and checkbox image.
	/// </summary>
	public class Datum : NotificationGroup, INotifyPropertyChanged
	{
		private bool _isChecked;
		private string _imagePath;

		public event PropertyChangedEventHandler PropertyChanged;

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

		protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
