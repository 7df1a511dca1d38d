// Stand-in for the Telerik UI for Xamarin members the app calls, for running it here.
using System;
using System.Collections;
using Xamarin.Forms;

namespace Telerik.XamarinForms.Common.Android
{
	public static class TelerikForms
	{
		public static void Init() { }
	}
}

namespace Telerik.XamarinForms.DataControls
{
	using Telerik.XamarinForms.DataControls.ListView;

	/// <summary>A list of items drawn from ItemTemplate; tapping an item raises ItemTapped.</summary>
	public class RadListView : View
	{
		public IEnumerable ItemsSource { get; set; }
		public DataTemplate ItemTemplate { get; set; }
		public ListViewLayoutBase LayoutDefinition { get; set; }

		public event EventHandler<ItemTapEventArgs> ItemTapped;

		/// <summary>What a person's tap on the item's row does.</summary>
		public void TapItem(object item) => ItemTapped?.Invoke(this, new ItemTapEventArgs(item));
	}
}

namespace Telerik.XamarinForms.DataControls.ListView
{
	public class ItemTapEventArgs : EventArgs
	{
		public ItemTapEventArgs(object item) { Item = item; }

		public object Item { get; }
	}

	public class ListViewTemplateCell : ViewCell { }

	public abstract class ListViewLayoutBase
	{
		public double VerticalItemSpacing { get; set; }
		public double HorizontalItemSpacing { get; set; }
	}

	public class ListViewGridLayout : ListViewLayoutBase
	{
		public int SpanCount { get; set; }
	}
}
