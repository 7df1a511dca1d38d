/*
 * Holds the state of one accordion row for data binding: header texts and colours, the expandable
 * content view and its height, and flags for selection and image visibility. IsSelected,
 * ImageVisible, Content and SelectedItemColor raise PropertyChanged on every set, even when the
 * value is unchanged. The other properties don't notify.
 */
using Xamarin.Forms;

namespace ResourceManagement
{
	public class AccordionDataSource : BindableObject
	{
		/// <summary>
		/// These backing fields are public, so writing them directly skips the change notification
		/// and bound views keep showing the old value.
		/// </summary>
		public bool _isSelected = false;
		public bool _imageVisible = false;
		public View _content;
		public Color _selectedItemColor { get; set; }
		public string PrimaryTextId { get; set; }
		public string PrimaryText { get; set; }
		public Color PrimaryTextColor { get; set; }
		public string SecondaryText { get; set; }
		public string SecondaryTextColor { get; set; }
		public Color SecondaryAccordionTextColor { get; set; }
		public bool IsSelected
		{
			get
			{
				return _isSelected;
			}
			set
			{
				_isSelected = value;
				OnPropertyChanged("IsSelected");
			}
		}
		public bool ImageVisible
		{
			get
			{
				return _imageVisible;
			}
			set
			{
				_imageVisible = value;
				OnPropertyChanged("ImageVisible");
			}
		}
		public AccordionContentType ContentType { get; set; }
		public View Content
		{
			get
			{
				return _content;
			}
			set
			{
				_content = value;
				OnPropertyChanged("Content");
			}
		}
		public int ContentHeight { get; set; }
		public Color SelectedItemColor
		{
			get
			{
				return _selectedItemColor;
			}
			set
			{
				_selectedItemColor = value;
				OnPropertyChanged("SelectedItemColor");
			}
		}
	}
}
