/*
 * Shows one dashboard row bound to an AccordionDashboardDataSource in a list cell. The first two
 * services always appear in fixed labels, and when the row is selected the rest are laid out two
 * per row in a grid built in code. Tapping the expand image walks up the visual tree to the owning
 * ListView, finds the item whose PrimaryText matches the row's first label, and flips its
 * IsSelected through ToggleExpandCollapge. That method also collapses every other selected item,
 * so only one row stays expanded. Tapping the edit image raises OnEditClicked.
 */
namespace ResourceManagement.CustomControls
{
	using ResourceManagement.Models;
    using System;
    using System.Linq;
    using Xamarin.Forms;

	// Xaml Page
    public partial class DashboardViewCell : ViewCell
    {
        /// <summary>
        /// Raised with this cell as sender when the edit image is tapped, so listeners can tell
        /// which row asked.
        /// </summary>
        public event EventHandler OnEditClicked;

        public DashboardViewCell()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Runs each time the cell gets a new binding context, as when a list recycles cells. A
        /// context of any other type leaves the labels as they were.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            var dataSource = this.BindingContext as AccordionDashboardDataSource;

            if (dataSource != null)
            {
                this.LabelPrimaryText.Text = dataSource.PrimaryText;
                this.LabelSecondaryText.Text = dataSource.SecondaryText;
                this.LabelFirstServiceName.Text = dataSource.FirstServiceName;
                this.LabelFirstServiceStatus.Text = dataSource.FirstServiceStatus;
                this.LabelSecondServiceName.Text = dataSource.SecondServiceName;
                this.LabelSecondServiceStatus.Text = dataSource.SecondServiceStatus;
                this.ImageExpandCollapse.IsVisible = dataSource.IsExpandable;

                this.LabelFirstServiceStatus.TextColor = this.PopulateColor(dataSource.FirstServiceStatuscolor);
                this.LabelSecondServiceStatus.TextColor = this.PopulateColor(dataSource.SecondServiceStatuscolor);

                // The extra services are built only for a selected row. Otherwise the content is
                // cleared so a recycled cell does not keep another row's expanded services.
                if (dataSource.IsSelected)
                {
                    var repeaterGrid = new Grid
                    {
                        Padding = 5,
                        RowSpacing = 0,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand
                    };
                    repeaterGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) });
                    repeaterGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) });
                    // i counts every item, and j is the grid row that only advances after a
                    // right-hand item. Skip(2) leaves out the two services already in the fixed
                    // labels. For example, with five services, three remain: the first goes to
                    // column 0 row 0, the second to column 1 row 0 (j becomes 1), and the third
                    // adds a new row and goes to column 0 row 1.
                    var i = 0;
                    var j = 0;
                    foreach (var item in dataSource.ServiceAndStatuses.Skip(2))
                    {
                        if (i % 2 == 0)
                        {
                            // A row definition is added only on even items, which open a new pair.
                            // An odd total leaves the last row with its right column empty.
                            repeaterGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                            var serviceNameLeft = new StackLayout
                            {
                                Spacing = 0,
                                Orientation = StackOrientation.Vertical,
                                Children =
                                                        {
                                                            new Label { Text = item.ServiceName, TextColor = Color.FromHex("#364f6b"), Style = (Style)Application.Current.Resources["NormalLabelFont"] },
                                                            new Label { Text = item.CurrentStatus, TextColor = this.PopulateColor(item.CurrentStatusColor), Style = (Style)Application.Current.Resources["NormalLabelFontSmall"] },
                                                            new BoxView { HeightRequest = 10, BackgroundColor = Color.White }
                                                        }
                            };
                            repeaterGrid.Children.Add(serviceNameLeft, 0, j);
                        }
                        else
                        {
                            var serviceNameRight = new StackLayout
                            {
                                Spacing = 0,
                                Orientation = StackOrientation.Vertical,
                                Children =
                                                        {
                                                            new Label { Text = item.ServiceName, TextColor = Color.FromHex("#364f6b"), Style = (Style)Application.Current.Resources["NormalLabelFont"] },
                                                            new Label { Text = item.CurrentStatus, TextColor = this.PopulateColor(item.CurrentStatusColor), Style = (Style)Application.Current.Resources["NormalLabelFontSmall"] },
                                                            new BoxView { HeightRequest = 10, BackgroundColor = Color.White }
                                                        }
                            };

                            repeaterGrid.Children.Add(serviceNameRight, 1, j);
                            j++;
                        }

                        i++;
                    }

                    this.ContentViewAccordionContents.Content = repeaterGrid;
				}
                else
                {
                        this.ContentViewAccordionContents.Content = null;
                }
            }
        }

        /// <summary>
        /// Null gives Color.Default. Any other string goes through Xamarin's ColorTypeConverter,
        /// which accepts hex strings such as "#364f6b" as well as named colors.
        /// </summary>
        private Color PopulateColor(string lbltxtcolor)
        {
			if (lbltxtcolor != null)
			{
				var convertor = new ColorTypeConverter();    
				return (Color)convertor.ConvertFromInvariantString(lbltxtcolor);    
			}

			return Color.Default;
        }

        /// <summary>
        /// Relies on a fixed nesting: the image sits in a Grid whose third ancestor is the
        /// ListView, and that grid's first child is the primary-text label. Items are matched on
        /// PrimaryText, so if two share a name, the first one wins.
        /// </summary>
        private void OnExpandTapped(object sender, EventArgs e)
        {
			var image = (Image)sender;
			if (image != null && image.Parent != null)
			{
				var grid = image.Parent as Grid;
				if(grid != null	&& grid.Parent != null && 
				   grid.Parent.Parent != null && grid.Parent.Parent.Parent != null)
				{
					var listView = grid.Parent.Parent.Parent as ListView;
					if (listView != null)
					{
						var selectedFacilityLabel = grid.Children[0] as Label;
						var itemSource = listView.ItemsSource as TrulyObservableCollection<AccordionDashboardDataSource>;
						var selected = itemSource.FirstOrDefault (t => t.PrimaryText == selectedFacilityLabel.Text).IsSelected;
						var row = itemSource.FirstOrDefault(t => t.PrimaryText == selectedFacilityLabel.Text);
						if (selectedFacilityLabel != null)
						{
							// Collapsing goes through ToggleExpandCollapge, which sets
							// "expand_f.png", and then overrides it with "expand_n.png". Expanding
							// keeps "expand_f.png" and scrolls the row to the top with animation.
							if(selected)
							{
								this.ToggleExpandCollapge(itemSource, selectedFacilityLabel.Text, false);
								row.EditImage = "expand_n.png";
							}
							else
							{
								this.ToggleExpandCollapge(itemSource, selectedFacilityLabel.Text, true);
								listView.ScrollTo (row, ScrollToPosition.Start, true);
							}
						}
					}
				}
			}
        }

        private void OnEditImageTapped (object sender, EventArgs e)
        {
            // Copying the delegate to a local first means a listener removed between the check and
            // the call cannot cause a null invocation.
            var handler = OnEditClicked;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
        /// <summary>
        /// toggle is the new IsSelected value for the matching item. A null source, an empty name
        /// or no match changes nothing. When toggle is true, every other selected item is cleared
        /// and shown with "expand_n.png".
        /// </summary>
        private void ToggleExpandCollapge(TrulyObservableCollection<AccordionDashboardDataSource> source, 
            string selectedFacility, bool toggle)
        {
            if (source != null && !string.IsNullOrEmpty(selectedFacility) && source.Any(t => t.PrimaryText == selectedFacility))
            {
				var selectedCell = source.FirstOrDefault(t => t.PrimaryText == selectedFacility);
                if (selectedCell != null)
                {
					selectedCell.IsSelected = toggle;
					selectedCell.EditImage = "expand_f.png";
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
    }
}
