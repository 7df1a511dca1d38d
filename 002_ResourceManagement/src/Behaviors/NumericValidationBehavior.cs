using ResourceManagement.Renderers;
using Xamarin.Forms;

namespace ResourceManagement.Behaviors
{
	/// <summary>
	/// On each text change, marks the entry valid only for a whole number within its MinValue and
	/// MaxValue, and gives an invalid entry the error background.
	/// </summary>
	public class NumericValidationBehavior : BindableBehavior<MyEntry>
	{
		public static Color InvalidBackgroundColor = Color.FromHex("#f8d7da");

		protected override void OnAttachedTo(MyEntry entry)
		{
			base.OnAttachedTo(entry);
			entry.TextChanged += OnEntryTextChanged;
		}

		protected override void OnDetachingFrom(MyEntry entry)
		{
			entry.TextChanged -= OnEntryTextChanged;
			base.OnDetachingFrom(entry);
		}

		void OnEntryTextChanged(object sender, TextChangedEventArgs e)
		{
			var entry = (MyEntry)sender;
			int value;
			entry.IsValid = int.TryParse(e.NewTextValue, out value)
				&& (entry.MinValue == null || value >= entry.MinValue)
				&& (entry.MaxValue == null || value <= entry.MaxValue);
			if (!entry.IsValid)
				entry.BackgroundColor = InvalidBackgroundColor;
		}
	}
}
