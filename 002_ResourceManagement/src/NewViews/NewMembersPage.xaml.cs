/*
 * Runs a popup for picking members. Typing or searching fetches matches through
 * SearchMembersViewModel and shows them in the available list. Ticking a result moves it to the
 * selected list, and deleting a selected item moves it back. The selected collection is shared
 * with the view model, and with the caller when the caller passes a non-empty one. Done closes all
 * popups and sends that collection through MessagingCenter.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;
using ResourceManagement.ViewModels;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using ResourceManagement.Models;

namespace ResourceManagement.NewViews
{
    public partial class NewMembersPage : PopupPage
    {
        public TrulyObservableCollection<SearchMembersDatum> SelectedDataitems;
        public TrulyObservableCollection<SearchMembersDatum> SearchMembersList;
        public SearchMembersViewModel SearchMembersVm { get; set; }

        public NewMembersPage(TrulyObservableCollection<SearchMembersDatum> selectedMembersList = null)
        {
            InitializeComponent();
            // A null or empty list is replaced by a new collection, so the caller's instance is
            // shared only when it already holds at least one member.
            SelectedDataitems = selectedMembersList != null && selectedMembersList.Any() ? selectedMembersList : new TrulyObservableCollection<SearchMembersDatum>();
            SearchMembersVm = new SearchMembersViewModel(null, SelectedDataitems);
            SearchMembersList = new TrulyObservableCollection<SearchMembersDatum>();
            AvailableMembers.ItemsSource = SearchMembersList;
            SelectedMemberslistView.ItemsSource = SelectedDataitems;
            // Typing and the search button both run the same filter with the current text.
            SearchFor.TextChanged += (sender, e) => FilterMembers(SearchFor.Text);
            SearchFor.SearchButtonPressed += (sender, e) => FilterMembers(SearchFor.Text);


            // Background taps don't dismiss the popup, so only the close button or Done closes it.
            CloseWhenBackgroundIsClicked = false;
            HasSystemPadding = true;
        }

        public void TapGestureRecognizer_Tapped(object imageRemoveSender, EventArgs imageRemoveEvent)
        {
            // The sender is cast straight to StackLayout, which is only hidden; no collection
            // changes.
            var gesture = (StackLayout)imageRemoveSender;
            gesture.IsVisible = false;
        }

        public async void FilterMembers(string filter)
        {
            await SearchMembersVm.GetMembersAsync(filter);
            // Each search result is shown sorted by first name, in the list that ticks and removals change.
            SearchMembersList = SearchMembersVm.MembersList = new TrulyObservableCollection<SearchMembersDatum>(SearchMembersVm.MembersList?.OrderBy(t => t.FirstName) ?? Enumerable.Empty<SearchMembersDatum>());
            // The list is replaced rather than updated, so ItemsSource must be reassigned for the
            // view to show the new results.
            AvailableMembers.ItemsSource = SearchMembersList;
        }

        public void OnDoneBtnClicked(object sender, EventArgs e)
        {
            CloseAllPopup();
            // Subscribers get the same collection instance this page edited, not a copy.
            MessagingCenter.Send(this, "SelectedMembersPopupListInfo", SelectedDataitems);

        }

        public void OnCheckBoxImageTapped(object sender, EventArgs e)
        {
            var btn = sender as Image;
            var grid = btn.Parent as Grid;
            if (grid != null)
            {
                var _dataItem = grid.BindingContext as SearchMembersDatum;
                if (_dataItem != null)
                {
                    _dataItem.ImagePath = "checkboxWithCheck.png";
                    _dataItem.IsChecked = true;
                    SearchMembersList.Remove(_dataItem);

                    // Members are matched by Id, so a result that is already selected leaves the
                    // available list without being added twice.
                    if (!SelectedDataitems.Any(x => x.Id == _dataItem.Id))
                    {
                        SelectedDataitems.Add(_dataItem);
                    }
                }
            }
        }

        void OnDeleteImageTapped(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                var btn = sender as Image;
                var stack = btn.Parent as StackLayout;
                var _dataItem = stack.BindingContext as SearchMembersDatum;
                var removeItem = SelectedDataitems.FirstOrDefault(x => x.Id == _dataItem.Id);
                removeItem.IsChecked = false;
                removeItem.ImagePath = "checkbox_no.png";
                // A returned member is appended to the end of the available list, outside the
                // first-name order.
                SearchMembersList.Add(removeItem);
                SelectedDataitems.Remove(_dataItem);
            });
        }

        private void OnCloseButtonTapped(object sender, EventArgs e)
        {
            CloseAllPopup();
        }

        /// <summary>
        /// Being async void, this returns before the popups finish closing, so callers cannot await
        /// it.
        /// </summary>
        private async void CloseAllPopup()
        {
            await Navigation.PopAllPopupAsync();
        }
    }
}
