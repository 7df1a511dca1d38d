/*
 * Code-behind for an accordion list cell that shows the bound item's Content view only when that
 * item is selected.
 */
using Xamarin.Forms;

namespace ResourceManagement
{
	public partial class XamlAccordionCell : ViewCell
	{
		public XamlAccordionCell()
		{
			InitializeComponent();
		}
		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();

			var dataSource = BindingContext as AccordionDataSource;

			if (dataSource != null)
			{
				// For an unselected item, the content view is left unchanged.
				if (dataSource.IsSelected == true)
				{
					ContentViewAccordionContents.Content = dataSource.Content;
				}
			}
		}
	}
}
