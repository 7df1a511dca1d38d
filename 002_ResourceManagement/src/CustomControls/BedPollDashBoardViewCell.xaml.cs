/*
 * Renders one row of a bed-census accordion list and handles its expand and collapse. When a row
 * model is bound, the cell copies its texts, colors and icon visibility into the XAML labels; a
 * selected row also gets a two-column grid of its remaining bed types. Tapping the expand image
 * finds the owning ListView through the visual tree and flips IsSelected on the matching row,
 * collapsing any other open row. The edit image only forwards its tap through OnEditClicked.
 */
namespace ResourceManagement.CustomControls
{
	using ResourceManagement.Models;
	using System;
	using System.Linq;
	using Telerik.XamarinForms.DataControls;
	using Xamarin.Forms;

	public partial class BedPollDashBoardViewCell : ViewCell
	{
		public BedPollDashBoardViewCell()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// Overide for Binding Context
		/// </summary>
		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();
			// A binding context of any other type, including null, leaves the labels as they were.
			var accordionRow = this.BindingContext as AccordionBedPollCensusDataSource;
			if (accordionRow != null)
			{
				this.LabelPrimaryText.Text = accordionRow.PrimaryText;
				this.LabelSecondaryText.Text = accordionRow.SecondaryText;
				this.LabelFirstStateBedTypeName.Text = accordionRow.FirstStateBedTypeName;
				this.LabelFirstAvailableBedsSum.Text = accordionRow.FirstAvailableBedsSum;
				this.LabelSecondStateBedTypeName.Text = accordionRow.SecondStateBedTypeName;
				this.LabelSecondAvailableBedsSum.Text = accordionRow.SecondAvailableBedsSum ?? string.Empty;
				this.ImageExpandCollapse.IsVisible = accordionRow.IsExpandable;
				// A null color string falls back to white; otherwise it must be a hex string
				// Color.FromHex accepts.
				this.LabelFirstAvailableBedsSum.TextColor = accordionRow.FirstStateBedTypeNameTextColor != null ? (Color.FromHex(accordionRow.FirstStateBedTypeNameTextColor)) : Color.White;
				this.LabelSecondAvailableBedsSum.TextColor = accordionRow.SecondStateBedTypeNameTextColor != null ? (Color.FromHex(accordionRow.SecondStateBedTypeNameTextColor)) : Color.White;
				// The expanded area is rebuilt on every binding change, so a reused cell never
				// keeps another row's grid.
				if (accordionRow.IsSelected)
				{
					var grid = new Grid();
					grid.Padding = 5; grid.RowSpacing = 5; grid.HorizontalOptions = LayoutOptions.FillAndExpand; grid.VerticalOptions = LayoutOptions.FillAndExpand;
					grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.55, GridUnitType.Star) });
					grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.45, GridUnitType.Star) });
					// i picks the column by parity; j is the grid row and advances only after the
					// right column is filled.
					int i = 0; int j = 0;
					// The first two bed types already appear in the header labels. Five remaining
					// items land at (0,0), (1,0), (0,1), (1,1) and (0,2), leaving the last right
					// cell empty.
					foreach (var stateBedTypeitem in accordionRow.StateBedTypesAndAvailableBedSum.Skip(2))
					{
						if (i % 2 == 0)
						{
							grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
							var stackLayout = new StackLayout { Spacing = 0, Orientation = StackOrientation.Vertical };
							stackLayout.Children.Add(new Label { Text = stateBedTypeitem.StateBedTypeName, TextColor = Color.FromHex("#364f6b"), Style = (Style)Application.Current.Resources["NormalLabelFont"] });
							stackLayout.Children.Add(new Label { Text = stateBedTypeitem.AvailableBedsSum, TextColor = Color.FromHex(stateBedTypeitem.Color), Style = (Style)Application.Current.Resources["NormalLabelFontSmall"] });
							BoxView boxview = new BoxView { BackgroundColor = Color.White, HeightRequest = 10 };
							stackLayout.Children.Add(boxview);
							grid.Children.Add(stackLayout, 0, j);
						}
						else
						{
							var stackLayout = new StackLayout { Spacing = 0, Orientation = StackOrientation.Vertical };
							stackLayout.Children.Add(new Label { Text = stateBedTypeitem.StateBedTypeName, TextColor = Color.FromHex("#364f6b"), Style = (Style)Application.Current.Resources["NormalLabelFont"] });
							stackLayout.Children.Add(new Label { Text = stateBedTypeitem.AvailableBedsSum + "", TextColor = Color.FromHex(stateBedTypeitem.Color), Style = (Style)Application.Current.Resources["NormalLabelFontSmall"] });
							BoxView boxview = new BoxView { BackgroundColor = Color.White, HeightRequest = 10 };
							stackLayout.Children.Add(boxview);
							grid.Children.Add(stackLayout, 1, j);
							j++;
						}

						i++;
					}

					this.ContentViewAccordionContents.Content = grid;
				}
				else
				{
					this.ContentViewAccordionContents.Content = null;
				}
			}
		}

		/// <summary>
		/// Occupancy is total census over total capacity as an integer percent. Census 17 and
		/// capacity 20 give 1700 / 20 = 85, which is yellow; below 85 is green, 99 or more red.
		/// </summary>
		Color PopulateAvailableBedSumColor(StateBedTypesAndAvailableBedSum stateBedTypeitem)
		{
			var capacitySum = stateBedTypeitem.CensusData.Sum(totalcap => totalcap.Capacity);
			var censusSum = stateBedTypeitem.CensusData.Sum(totalcen => totalcen.Census);
			int censusPercentage;
			// Zero capacity counts as 0 percent, and so green, instead of dividing by zero.
			if (capacitySum == 0)
			{
				censusPercentage = 0;
			}
			else
			{
				censusPercentage = (censusSum * 100) / capacitySum;
			}

			if (censusPercentage < 85)
			{
				return Color.Green;
			}
			else if (censusPercentage >= 85 && censusPercentage < 99)
			{
				return Color.Yellow;
			}
			else if (censusPercentage >= 99)
			{
				return Color.Red;
			}

			return Color.Default;
		}

		void OnExpandTapped(object sender, EventArgs e)
		{
			// Needs the image directly inside a Grid whose third ancestor is the ListView and
			// whose first child is the label holding the row's PrimaryText.
			var grid = (sender as Image).Parent as Grid;
			var listView = grid.Parent.Parent.Parent as ListView;
			var selectedFacilityLabel = grid.Children[0] as Label;
			var originalSource = listView.ItemsSource as TrulyObservableCollection<AccordionBedPollCensusDataSource>;
			// Rows are matched by PrimaryText, so duplicate texts resolve to the first row.
			var row = originalSource.FirstOrDefault(t => t.PrimaryText == selectedFacilityLabel.Text);
			if (selectedFacilityLabel != null)
			{
				if (originalSource.FirstOrDefault(t => t.PrimaryText == selectedFacilityLabel.Text).IsSelected)
				{
					this.ToggleExpandCollapge(originalSource, selectedFacilityLabel.Text, false);
					// Collapsing resets the icon after ToggleExpandCollapge has set it to
					// expand_f.png.
					row.EditImage = "expand_n.png";
				}
				else
				{
					this.ToggleExpandCollapge(originalSource, selectedFacilityLabel.Text, true);
					listView.ScrollTo(row, ScrollToPosition.MakeVisible, true);
				}
			}
		}

		async void OnEditImageTapped(object sender, EventArgs e)
		{
			if (this.OnEditClicked != null)
			{
				this.OnEditClicked.Invoke(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Sets the named row's IsSelected and icon; when expanding, every other selected row is
		/// collapsed, so opening B while A is open leaves only B selected. A null source, empty
		/// name or unmatched name changes nothing.
		/// </summary>
		void ToggleExpandCollapge(TrulyObservableCollection<AccordionBedPollCensusDataSource> source, string selectedFacility, bool toggle)
		{
			if (source != null && !string.IsNullOrEmpty(selectedFacility) && source.Any(t => t.PrimaryText == selectedFacility))
			{
				var row = source.FirstOrDefault(t => t.PrimaryText == selectedFacility);
				if (row != null)
				{
					row.IsSelected = toggle;
					row.EditImage = "expand_f.png";
				}

				if (toggle && source.Any(t => t.PrimaryText != selectedFacility && t.IsSelected))
				{
					foreach (var item in source.Where(t => t.PrimaryText != selectedFacility && t.IsSelected))
					{
						item.IsSelected = false;
						item.EditImage = "expand_n.png";
					}
				}
			}
		}

		public event EventHandler OnEditClicked;
	}
}
