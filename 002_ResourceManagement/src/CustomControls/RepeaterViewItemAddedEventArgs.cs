/*
 * Event data that pairs a view created for a repeater item with the model it came from. Both
 * values are set once in the constructor and exposed read-only.
 */
namespace ResourceManagement.CustomControls
{
	using System;
	using Xamarin.Forms;

	public class RepeaterViewItemAddedEventArgs : EventArgs
	{
		private readonly View view;
		private readonly object model;

		public RepeaterViewItemAddedEventArgs(View view, object model)
		{
			this.view = view;
			this.model = model;
		}

		public View View
		{
			get { return this.view; }
		}

		public object Model
		{
			get { return this.model; }
		}
	}

}
