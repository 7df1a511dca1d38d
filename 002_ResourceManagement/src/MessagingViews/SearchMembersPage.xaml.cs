/*
 * Page for choosing members: it shows an available list and a selected list and moves a member
 * between them as the user taps. OnAppearing builds the view model from the selection passed in,
 * wires the search box to refilter and loads the first results. Each later change re-binds both
 * list views to fresh sequences sorted by DisplayName. Updates that may finish off the UI thread
 * go through Device.BeginInvokeOnMainThread whenever ThreadHelper reports another thread. Done
 * pops the page and publishes the view model's selected list on MessagingCenter under
 * "SelectedMembersPopupListInfo".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ResourceManagement.Extensions;
using ResourceManagement.Models;
using ResourceManagement.ViewModels;
using Telerik.XamarinForms.DataControls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ResourceManagement.MessagingViews
{
    public partial class SearchMembersPage : ContentPage, IPageHook
    {
        public TrulyObservableCollection<SearchMembersDatum> SelectedDataitems;
        public TrulyObservableCollection<SearchMembersDatum> SearchMembersList;

        private readonly TrulyObservableCollection<SearchMembersDatum> SelectedMembersList;

        public SearchMembersViewModel SearchMembersVm { get; set; }

        public SearchMembersPage(TrulyObservableCollection<SearchMembersDatum> selectedMembersList = null)
        {
            InitializeComponent();
            SelectedMembersList = selectedMembersList;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // A non-empty list passed to the constructor is used itself, not copied; a null or
            // empty one is replaced by a fresh collection.
            SelectedDataitems = SelectedMembersList != null && SelectedMembersList.Any()
                ? SelectedMembersList
                : new TrulyObservableCollection<SearchMembersDatum>();
            SearchMembersVm = new SearchMembersViewModel(SelectedDataitems);
            BindingContext = SearchMembersVm;

            // Typing and the search button both refilter with the box's full current text.
            SearchFor.TextChanged += (sender, e) => { FilterMembers(SearchFor.Text); };
            SearchFor.SearchButtonPressed += (sender, e) => { FilterMembers(SearchFor.Text); };

            if (ThreadHelper.IsOnMainThread)
            {
                InitLoad();
            }
            else
            {
                Device.BeginInvokeOnMainThread(InitLoad);
            }
        }

        private async void InitLoad()
        {
            // ConfigureAwait(false) may resume on a worker thread, which is why the UI assignments
            // below check the thread first.
            await SearchMembersVm.SetInitLoad("Jordan").ConfigureAwait(false);
            // now assign the data
            if (ThreadHelper.IsOnMainThread)
            {
                SearchMembersList = SearchMembersVm.MembersList;

                // OrderBy yields a new sequence object, and reassigning ItemsSource is what
                // refreshes the list view after the view model's lists change.
                AvailableMembers.ItemsSource = SearchMembersVm.MembersList?.OrderBy(t => t.DisplayName);
                SelectedMemberslistView.ItemsSource = SearchMembersVm.SelectedMembersList?.OrderBy(t => t.DisplayName);
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    SearchMembersList = SearchMembersVm.MembersList;

                    AvailableMembers.ItemsSource = SearchMembersVm.MembersList?.OrderBy(t => t.DisplayName);
                    SelectedMemberslistView.ItemsSource = SearchMembersVm.SelectedMembersList?.OrderBy(t => t.DisplayName);
                });
            }
        }

        /// <summary>
        /// Only hides the tapped StackLayout; no list or view model data changes.
        /// </summary>
        public void TapGestureRecognizer_Tapped(object imageRemoveSender, EventArgs imageRemoveEvent)
        {
            ((StackLayout)imageRemoveSender).IsVisible = false; //Remove bullet StackView
        }

        public async void FilterMembers(string filter)
        {
            // Only the available list is re-bound here; the selected list is left as it is.
            await SearchMembersVm.GetMembersAsync(filter);
            // now set the data
            if (ThreadHelper.IsOnMainThread)
            {
                AvailableMembers.ItemsSource = SearchMembersVm.MembersList?.OrderBy(t => t.DisplayName);
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    AvailableMembers.ItemsSource = SearchMembersVm.MembersList?.OrderBy(t => t.DisplayName);
                });
            }
        }

        public void OnDoneBtnClicked(object sender, EventArgs e)
        {
            CloseAllPopup();
            // CloseAllPopup is not awaited, so the message is sent while the pop may still be in
            // progress.
            MessagingCenter.Send(this, "SelectedMembersPopupListInfo", SearchMembersVm.SelectedMembersList);
        }

        public void OnCheckBoxImageTapped(object sender, EventArgs e)
        {
            if (ThreadHelper.IsOnMainThread)
            {
                HandleOnCheckBoxImageTapped(sender, e);
            }
            else
            {
                Device.BeginInvokeOnMainThread(() => { HandleOnCheckBoxImageTapped(sender, e); });
            }
        }

        private void HandleOnCheckBoxImageTapped(object sender, EventArgs e)
        {
            // The tapped checkbox must be an Image. If its parent is not a Grid, or the Grid's
            // binding context is not a SearchMembersDatum, nothing happens.
            var gridCell = ((Image)sender).Parent as Grid;
            if (gridCell == null) return;
            {
                var item = gridCell.BindingContext as SearchMembersDatum;
                if (item == null) return;
                {
                    item.IsChecked = false;
                    item.ImagePath = "checkbox_no.png";
                    // The member leaves the available list before the duplicate check, so it is
                    // removed even when it is not added to the selection.
                    SearchMembersVm.MembersList.Remove(item);
                    // An Id already in SelectedDataitems returns here, skipping both the add and
                    // the re-binding below.
                    if (SelectedDataitems.Any(x => x.Id == item.Id)) return;
                    SearchMembersVm.SelectedMembersList.Add(item);
                    AvailableMembers.ItemsSource = SearchMembersVm.MembersList?.OrderBy(t => t.DisplayName);
                    SelectedMemberslistView.ItemsSource = SearchMembersVm.SelectedMembersList?.OrderBy(t => t.DisplayName);
                }
            }
        }

        private void OnDeleteImageTapped(object sender, EventArgs e)
        {
            if (ThreadHelper.IsOnMainThread)
            {
                HandleOnDeleteImageTapped(sender, e);
            }
            else
            {
                Device.BeginInvokeOnMainThread(() => { HandleOnDeleteImageTapped(sender, e); });
            }
        }

        private void HandleOnDeleteImageTapped(object sender, EventArgs e)
        {
            // Expects the delete Image to sit directly in a StackLayout whose binding context is
            // the member.
            SearchMembersDatum searchstate = (((Image)sender).Parent as StackLayout).BindingContext as SearchMembersDatum;
            if (searchstate != null)
            {
                // Resets the member's check state and icon before it moves back to the available
                // list.
                searchstate.IsChecked = true;
                searchstate.ImagePath = "checkbox_n.png";
                // A search that found nothing new leaves no list, so the member gets a new one.
                SearchMembersVm.MembersList = SearchMembersVm.MembersList ?? new TrulyObservableCollection<SearchMembersDatum>();
                SearchMembersVm.MembersList.Add(searchstate);
                SearchMembersVm.SelectedMembersList.Remove(searchstate);
                AvailableMembers.ItemsSource = SearchMembersVm.MembersList?.OrderBy(t => t.DisplayName);
                SelectedMemberslistView.ItemsSource = SearchMembersVm.SelectedMembersList?.OrderBy(t => t.DisplayName);
            }
        }

        private void OnCloseButtonTapped(object sender, EventArgs e)
        {
            CloseAllPopup();
        }

        /// <summary>
        /// Because this is async void, callers cannot await the pop or observe its exceptions.
        /// </summary>
        private async void CloseAllPopup()
        {
            await Navigation.PopAsync();
        }

        /// <summary>
        /// Empty: this page subscribes to no messages in its code.
        /// </summary>
        public void UnsubscribeFromMessages()
        {
        }
    }
}
