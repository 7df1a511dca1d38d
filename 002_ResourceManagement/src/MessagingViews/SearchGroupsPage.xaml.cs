/*
 * Code-behind for a page that lets the user pick message groups: the user searches, moves groups
 * between a results list and a selected list, and sends the selection back. OnAppearing builds the
 * view model from the selection passed to the constructor and wires the search box. It then runs
 * InitLoad on the main thread to fill both list views. Every list change reassigns ItemsSource
 * with a fresh name-sorted sequence, and each UI update is routed to the main thread through
 * ThreadHelper or Device.BeginInvokeOnMainThread. OnDoneBtnClicked pops the page and publishes
 * SelectedDataitems through MessagingCenter.
 */
using ResourceManagement.Extensions;
using ResourceManagement.Models;
using ResourceManagement.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace ResourceManagement.MessagingViews
{
    public partial class SearchGroupsPage : ContentPage, IPageHook
    {
        /// <summary>
        /// Working selection used for duplicate checks and sent on Done; set in OnAppearing to the
        /// constructor's collection or a new one.
        /// </summary>
        public TrulyObservableCollection<Datum> SelectedDataitems;
        /// <summary>
        /// Assigned from the view model's GroupsList once the initial load finishes.
        /// </summary>
        public TrulyObservableCollection<Datum> SearchGroupsList;
        /// <summary>
        /// Collection handed in by the caller; OnAppearing reads it and nothing reassigns it.
        /// </summary>
        readonly TrulyObservableCollection<Datum> SelectedGroupList;

        public SearchGroupsViewModel SearchGroupsVm { get; set; }

        public SearchGroupsPage(TrulyObservableCollection<Datum> selectedDataitems)
        {
            InitializeComponent();
            // Only stored here; it is read again each time the page appears.
            SelectedGroupList = selectedDataitems;
        }
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // A null or empty collection from the caller is replaced by a new one, so later
            // additions go to that new instance and not the caller's.
            this.SelectedDataitems = SelectedGroupList != null && SelectedGroupList.Any() ? SelectedGroupList : new TrulyObservableCollection<Datum>();
            SearchGroupsVm = new SearchGroupsViewModel(null, SelectedDataitems);

            BindingContext = SearchGroupsVm;
            // Both typing and the search button run the same filter, so each keystroke starts a
            // new GetGroupsAsync call.
            SearchFor.TextChanged += (sender, e) => FilterGroups(SearchFor.Text);
            SearchFor.SearchButtonPressed += (sender, e) => FilterGroups(SearchFor.Text);

            if (ThreadHelper.IsOnMainThread)
            {
                InitLoad();
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    InitLoad();
                });
            }

        }

        private async void InitLoad()
        {
            // ConfigureAwait(false) lets the rest of the method resume on a worker thread, which
            // is why the thread check below is needed before touching the list views.
            await SearchGroupsVm.SetInitLoad("welbeza").ConfigureAwait(false);

            

            if (ThreadHelper.IsOnMainThread)
            {
                SearchGroupsList = SearchGroupsVm.GroupsList;
                // OrderBy yields a plain sorted sequence that does not track collection changes,
                // so later edits must reassign ItemsSource to show up.
                GroupslistView.ItemsSource = SearchGroupsVm.GroupsList?.OrderBy(t => t.GroupName);
                SelectedGroupslistView.ItemsSource = SearchGroupsVm.SelectedGroupsList?.OrderBy(t => t.GroupName);
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    SearchGroupsList = SearchGroupsVm.GroupsList;
                    GroupslistView.ItemsSource = SearchGroupsVm.GroupsList?.OrderBy(t => t.GroupName);
                    SelectedGroupslistView.ItemsSource = SearchGroupsVm.SelectedGroupsList?.OrderBy(t => t.GroupName);
                });
            }


        }

        /// <summary>
        /// Leaves SelectedGroupList null, so OnAppearing starts from an empty selection.
        /// </summary>
        public SearchGroupsPage()
        {
        }

        public void TapGestureRecognizer_Tapped(object imageRemoveSender, EventArgs imageRemoveEvent)
        {
            // The sender must be a StackLayout, or the cast throws; the tapped layout is only
            // hidden, and no list is changed.
            var imageRemove = (StackLayout)imageRemoveSender;
            imageRemove.IsVisible = false;
        }

        /// <summary>
        /// Reloads the view model's groups for the filter text and re-sorts only the results list;
        /// the selected list is left as it is.
        /// </summary>
        public async void FilterGroups(string filter)
        {
            await SearchGroupsVm.GetGroupsAsync(filter);

            if (ThreadHelper.IsOnMainThread)
            {
                GroupslistView.ItemsSource = SearchGroupsVm.GroupsList?.OrderBy(t => t.GroupName);
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    GroupslistView.ItemsSource = SearchGroupsVm.GroupsList?.OrderBy(t => t.GroupName);
                });
            }
        }

        public void OnDoneBtnClicked(object sender, EventArgs e)
        {
            CloseAllPopup();
            MessagingCenter.Send(this, "SelectedGroupsPopupListInfo", SelectedDataitems);
        }

        public void OnCheckBoxImageTapped(object sender, EventArgs e)
        {
            if (ThreadHelper.IsOnMainThread)
            {
                HandleOnCheckBoxImageTapped(sender, e);
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    HandleOnCheckBoxImageTapped(sender, e);
                });
            }
        }
        public void HandleOnCheckBoxImageTapped(object sender, EventArgs e)
        {
            // The tapped image must sit directly in a Grid whose BindingContext is a Datum;
            // otherwise the tap does nothing.
            if (((Image)sender).Parent is Grid childElement)
            {
                Datum item = childElement.BindingContext as Datum;
                if (item != null)
                {
                    item.IsChecked = false;
                    item.ImagePath = "checkbox_no.png";

                    // Removal happens before the duplicate check, so an item whose Id is already
                    // in SelectedDataitems is taken out of the results without being added or
                    // redrawn.
                    SearchGroupsVm.GroupsList.Remove(item);

                    // Compared by Id, not reference, because the bound item and the stored
                    // selection can be different instances.
                    if (SelectedDataitems.Any(x => x.Id == item.Id))
                        return;
                    SearchGroupsVm.SelectedGroupsList.Add(item);

                    GroupslistView.ItemsSource = SearchGroupsVm.GroupsList?.OrderBy(t => t.GroupName);
                    SelectedGroupslistView.ItemsSource = SearchGroupsVm.SelectedGroupsList?.OrderBy(t => t.GroupName);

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
                Device.BeginInvokeOnMainThread(() =>
                {
                    HandleOnDeleteImageTapped(sender, e);
                });
            }
        }
        /// <summary>
        /// Reverses the check-box handler: the item returns to the results list and leaves the
        /// selected list, and any entry in SelectedDataitems with the same Id is marked unchecked.
        /// </summary>
        private void HandleOnDeleteImageTapped(object sender, EventArgs e)
        {
            var childElement = ((Image)sender).Parent as StackLayout;
            Datum item = childElement.BindingContext as Datum;

            // Looked up by Id, so the matching entry in SelectedDataitems is updated even when it
            // is a separate instance from the bound item.
            Datum selected_item = item == null ? null : SelectedDataitems.FirstOrDefault(x => x.Id == item.Id);
            if (selected_item != null)
            {
                selected_item.IsChecked = false;
                selected_item.ImagePath = "checkbox_no.png";
            }

            if (item != null)
            {
                item.IsChecked = true;
                item.ImagePath = "checkbox_n.png";
                // A search that found nothing new leaves no list, so the group gets a new one.
                SearchGroupsVm.GroupsList = SearchGroupsVm.GroupsList ?? new TrulyObservableCollection<Datum>();
                SearchGroupsVm.GroupsList.Add(item);

                // Removal uses the collection's own equality, unlike the Id lookup above.
                SearchGroupsVm.SelectedGroupsList.Remove(item);

                GroupslistView.ItemsSource = SearchGroupsVm.GroupsList?.OrderBy(t => t.GroupName);
                SelectedGroupslistView.ItemsSource = SearchGroupsVm.SelectedGroupsList?.OrderBy(t => t.GroupName);

            }
        }
        private void OnCloseButtonTapped(object sender, EventArgs e)
        {
            CloseAllPopup();
        }

        /// <summary>
        /// async void, so callers continue without waiting for the pop to finish.
        /// </summary>
        private async void CloseAllPopup()
        {
            await Navigation.PopAsync();
        }

        /// <summary>
        /// Empty because the page only sends through MessagingCenter and never subscribes to it.
        /// </summary>
        public void UnsubscribeFromMessages() { }
    }
}
