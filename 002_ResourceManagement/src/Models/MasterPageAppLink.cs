using System;
using Xamarin.Forms;

namespace ResourceManagement.Models
{
	/// <summary>
	/// One side-menu item: the page type it opens, its place in the menu, and whether it is the
	/// default and the active item. The icon and active state notify, since the menu swaps them.
	/// </summary>
	public class MasterPageAppLink : BindableObject
	{
		private string _iconSource;
		private bool _isActive;

		public string Title { get; set; }

		public string IconSource
		{
			get { return _iconSource; }
			set
			{
				_iconSource = value;
				OnPropertyChanged();
			}
		}

		public Type TargetType { get; set; }

		public bool IsActive
		{
			get { return _isActive; }
			set
			{
				_isActive = value;
				OnPropertyChanged();
				OnPropertyChanged(nameof(TextColor));
			}
		}

		public string TextColor => IsActive ? Constants.AppLinksActiveTextColor : Constants.AppLinksInActiveTextColor;

		public int Order { get; set; }

		public bool MakeAsDefault { get; set; }
	}
}
