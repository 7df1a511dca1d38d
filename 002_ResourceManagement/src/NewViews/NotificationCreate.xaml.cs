/*
 * Provides the code-behind for a notification-creation page, with a view model as its binding
 * context that holds the chosen members and groups. The page talks to the search pages and the
 * save logic only through MessagingCenter messages. Open and save handlers live from appearing to
 * disappearing. The selection-result handlers are added once in the constructor and are removed
 * only by UnsubscribeFromMessages. When a save message arrives, the page pops itself and then
 * broadcasts a closed message that carries the save flag.
 */
using ResourceManagement;
using ResourceManagement.MessagingViews;
using ResourceManagement.ViewModels;
using System;
using System.Linq;
using Xamarin.Forms;

namespace ResourceManagement.NewViews
{
	public partial class NotificationCreate : ContentPage, ResourceManagement.Models.IPageHook
	{
		/// <summary>
		/// Shared by every handler: its SelectedMembers and SelectedGroups are handed to the search
		/// pages when they open, and are replaced by the lists those pages send back.
		/// </summary>
		private readonly NotificationCreateViewModel _notificationCreateViewModel;

		public NotificationCreate()
		{
			InitializeComponent();
			_notificationCreateViewModel = new NotificationCreateViewModel();
			this.BindingContext = _notificationCreateViewModel;			
			_notificationCreateViewModel.SetInitLoad();
			// The search pages send their selection while this page is still hidden under them,
			// so these two handlers stay subscribed while the search pages are shown.
			SubscribeToSearchMembers();
			SubscribeToSearchGroups();
		}

        /// <summary>
        /// The save and open handlers are removed in OnDisappearing, so subscribing here pairs with that removal
        /// on every show.
        /// </summary>
        protected override void OnAppearing()
        {
            SubscribeToSave();
            SubscribeToSearchGroupsOpen();
            SubscribeToSearchMembersOpen();
            base.OnAppearing();
        }

        /// <summary>
        /// The save and open subscriptions live only while the page is shown. OnAppearing runs
        /// again on each return, so removing them here stops a handler from being added twice and
        /// running twice per message.
        /// </summary>
        protected override void OnDisappearing()
        {
            UnSubscribeFromSave();
            UnsubscribeFromSearchGroupsOpen();
            UnsubscribeFromSearchMembersOpen();
            base.OnDisappearing();
        }
        
        private void SubscribeToSearchMembers()
        {
            // The handler is keyed to both the sender type SearchMembersPage and the message name,
            // so a message from any other sender type with the same name is not delivered here.
            MessagingCenter.Subscribe<SearchMembersPage, TrulyObservableCollection<Models.SearchMembersDatum>>(this, "SelectedMembersPopupListInfo", (sender, info) =>
            {   
              // A null or empty list is ignored, so cancelling or clearing a search keeps the
              // earlier selection and entry text rather than blanking them.
              if (info?.Count > 0 )
                {
                   _notificationCreateViewModel.SelectedMembers = info;
                   // Display names are joined with "; ", so members named A and B show as "A; B".
                   MembersEntry.Text = String.Join("; ", info.Select(t=>t.DisplayName).ToArray());                
                }
             });
        }

        private void UnsubscribeFromSearchMembers()
        {
            MessagingCenter.Unsubscribe<SearchMembersPage, TrulyObservableCollection<Models.SearchMembersDatum>>(this, "SelectedMembersPopupListInfo");
        }


        private void SubscribeToSearchGroups()
        {
            MessagingCenter.Subscribe<SearchGroupsPage, TrulyObservableCollection<Models.Datum>>(this, "SelectedGroupsPopupListInfo", (sender, info) =>
            {
                if (info?.Count > 0)
                {
                    _notificationCreateViewModel.SelectedGroups = info;
                    GroupsEntry.Text = String.Join("; ", info.Select(t => t.GroupName).ToArray());
                }
            });
        }

        private void UnsubscribeFromSearchGroups()
        {
            MessagingCenter.Unsubscribe<SearchGroupsPage, TrulyObservableCollection<Models.Datum>>(this, "SelectedGroupsPopupListInfo");
        }

        private void SubscribeToSave()
        {
            MessagingCenter.Subscribe<Models.CreateNotificationSaved>(this, "CreateNotificationSaved", (sender) =>
            {
                // The navigation call is marshalled onto the UI thread because MessagingCenter
                // runs the handler on the sender's thread.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await this.Navigation.PopAsync();
                    // This is sent only after the pop has finished, so a receiver sees this page
                    // already off the stack, and IsSaved is copied from the save message.
                    MessagingCenter.Send<Models.CreateNotificationClosed>(new Models.CreateNotificationClosed() { IsSaved = sender.IsSaved }, "CreateNotificationClosed");
                });
            });
        }

        private void UnSubscribeFromSave()
        {
            MessagingCenter.Unsubscribe<Models.CreateNotificationSaved>(this, "CreateNotificationSaved");
        }

        private void SubscribeToSearchMembersOpen()
        {
            MessagingCenter.Subscribe<Models.SearchMemberOpen>(this, "SearchMemberOpen", (sender) =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // The current selection is passed in so the search page can start from what
                    // was picked before.
                    await this.Navigation.PushAsync(new MessagingViews.SearchMembersPage(_notificationCreateViewModel.SelectedMembers));
                });
            });
        }

        private void UnsubscribeFromSearchMembersOpen()
        {
            MessagingCenter.Unsubscribe<Models.SearchMemberOpen>(this, "SearchMemberOpen");
        }


        private void SubscribeToSearchGroupsOpen()
        {
            MessagingCenter.Subscribe<Models.SearchGroupOpen>(this, "SearchGroupOpen", (sender) =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await this.Navigation.PushAsync(new MessagingViews.SearchGroupsPage(_notificationCreateViewModel.SelectedGroups));
                });
            });
        }

        private void UnsubscribeFromSearchGroupsOpen()
        {
            MessagingCenter.Unsubscribe<Models.SearchGroupOpen>(this, "SearchGroupOpen");
        }

        /// <summary>
        /// This is public for the page-hook interface and is the only place the constructor's two
        /// selection handlers are removed. Without it, this page stays registered and keeps
        /// receiving selection messages after it is gone.
        /// </summary>
        public void UnsubscribeFromMessages()
        {                      
            UnSubscribeFromSave();
            UnsubscribeFromSearchGroups();
            UnsubscribeFromSearchMembers();
            UnsubscribeFromSearchGroupsOpen();
            UnsubscribeFromSearchMembersOpen();
        }

    }
}
