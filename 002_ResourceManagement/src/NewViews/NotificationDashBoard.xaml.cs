using Acr.UserDialogs;
using ResourceManagement.Extensions;
using ResourceManagement.Model;
using ResourceManagement.Models;
using ResourceManagement.ViewModels;
using Xamarin.Forms;

namespace ResourceManagement.NewViews
{
    public partial class NotificationDashBoard : ContentPage, IPageHook
    {
        public NotificationDashBoard()
        {
            // InitializeComponent must run first, since it creates Notificationlistview, which is
            // used a few lines below.
            InitializeComponent();
            NotificationListVm = new NotificationsListViewModel();
            BindingContext = NotificationListVm;

            Appearing += NotificationListPage_Appearing;

            Notificationlistview.IsPullToRefreshEnabled = true;

            // Subscriptions are made in the constructor, not on Appearing, so they stay active
            // while other pages are pushed on top. They last until UnsubscribeFromMessages is
            // called.
            SubscribeToUpdateNotification();
            SubscribeToCreateNotification();

            // Runs after both subscriptions are registered and after BindingContext is set.
            NotificationListVm.SetInitLoadAsync();
        }

        public NotificationsListViewModel NotificationListVm { get; set; }

        void NotificationListPage_Appearing(object sender, System.EventArgs e)
        {            
        }

        public void OnUpdate(object sender, System.EventArgs e)
        {
            // The sender must be a MenuItem whose CommandParameter is a NotificationOnScreen. Any
            // other type throws InvalidCastException.
            var selectedUpdateItem = (NotificationOnScreen) ((MenuItem) sender).CommandParameter;
            Navigation.PushAsync(new NotificationUpdate(selectedUpdateItem));
        }

        private async void OnUpdateMessageTapped(object sender, System.EventArgs args)
        {
            // If ThreadHelper reports the main thread, the handler runs at once. Otherwise it is
            // queued, because the animation and navigation touch the UI.
            if (ThreadHelper.IsOnMainThread)
            {
                HandleOnUpdateMessageTapped(sender, args);
            }
            else
            {
                Device.BeginInvokeOnMainThread(() => { HandleOnUpdateMessageTapped(sender, args); });
            }
        }

        private async void HandleOnUpdateMessageTapped(object sender, System.EventArgs args)
        {
            // Expects the tapped Image to sit directly in a Grid whose BindingContext is the row
            // item. Navigation is skipped if either link is missing.
            var imageSender = (Image)sender;
            var sourceGrid = imageSender.Parent as Grid;
            var item = sourceGrid?.BindingContext as NotificationOnScreen;                       
            // Pulses the icon (1.5x, then back to 1x) before navigating, so the animation finishes
            // before the new page is pushed.
            await imageSender.ScaleTo(1.5);
            await imageSender.ScaleTo(1);
            if (item != null)
            {
                await Navigation.PushAsync(new NotificationUpdate(item));
            }
        }

        private async void OnReadMessageTapped(object sender, System.EventArgs args)
        {
            if (ThreadHelper.IsOnMainThread)
            {
                HandleOnReadMessageTapped(sender, args);
            }
            else
            {
                Device.BeginInvokeOnMainThread(() => { HandleOnReadMessageTapped(sender, args); });
            }
        }

        /// <summary>
        /// Same lookup as the update handler, but here the icon shrinks back to 1x only when a row
        /// item was found.
        /// </summary>
        private async void HandleOnReadMessageTapped(object sender, System.EventArgs args)
        {
            var imageSender = (Image) sender;
            await imageSender.ScaleTo(1.5);
            var sourceGrid = imageSender.Parent as Grid;
            var item = sourceGrid?.BindingContext as NotificationOnScreen;
            if (item != null)
            {
                await imageSender.ScaleTo(1);
                await Navigation.PushAsync(new NotificationDetail(item));
            }
        }

        private async void OnViewHistoryTapped(object sender, System.EventArgs args)
        {
            if (ThreadHelper.IsOnMainThread)
            {
                HandleOnViewHistoryTapped(sender, args);
            }
            else
            {
                Device.BeginInvokeOnMainThread(() => { HandleOnViewHistoryTapped(sender, args); });
            }
        }

        /// <summary>
        /// Passes only the item's Id to the history page, then clears the list view model's IsBusy
        /// flag once the push completes.
        /// </summary>
        private async void HandleOnViewHistoryTapped(object sender, System.EventArgs args)
        {
            var imageSender = (Image)sender;
            await imageSender.ScaleTo(1.5);
            var sourceGrid = imageSender.Parent as Grid;
            var item = sourceGrid?.BindingContext as NotificationOnScreen;
            if (item != null)
            {
                await imageSender.ScaleTo(1);
                await Navigation.PushAsync(new NotificationHistoryUpdates(item.Id));
                NotificationListVm.IsBusy = false;
            }
        }

        /// <summary>
        /// Clearing the selection removes the highlight and lets the same row be selected again.
        /// </summary>
        void Notificationlistview_OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
        }

        void SubscribeToUpdateNotification()
        {
            // The lambda's argument is the message object. A null message, or one with IsSaved
            // false, leaves the list untouched. The trailing null source accepts the message from
            // any sender.
            MessagingCenter.Subscribe<UpdateNotificationClosed>(this, "UpdateNotificationClosed", (
                sender) =>
            {
                if (sender != null)
                {
                    if (sender.IsSaved)
                    {
                        NotificationListVm.RefreshList();
                    }
                }

            }, null);
        }

        void UnsubscribeFromUpdateNotification()
        {
            MessagingCenter.Unsubscribe<UpdateNotificationClosed>(this, "UpdateNotificationClosed");
        }

        void SubscribeToCreateNotification()
        {
            // Three subscriptions: a saved create reloads the list, a create-open request pushes a
            // new NotificationCreate page, and a detail-open request pushes NotificationDetail for
            // its SelectedItem when both are non-null.
            MessagingCenter.Subscribe<CreateNotificationClosed>(this, "CreateNotificationClosed", (
                sender) =>
            {
                if (sender != null && sender.IsSaved)
                {
                    NotificationListVm.RefreshList();
                }
            }, null);

            MessagingCenter.Subscribe<CreateNotificationOpen>(this, "CreateNotificationOpen", async (
                sender) =>
            {
                await Navigation.PushAsync(new NotificationCreate());
            }, null);
            
            MessagingCenter.Subscribe<NotificationDetailOpen>(this, "NotificationDetailOpen", async (
               sender) =>
            {
                if ((sender != null) && (sender.SelectedItem != null))
                {                                                        
                    await Navigation.PushAsync(
                        new NotificationDetail(sender.SelectedItem));                    
                }
            }, null);

        }

        void UnsubscribeFromCreateNotification()
        {
            MessagingCenter.Unsubscribe<CreateNotificationClosed>(this, "CreateNotificationClosed");
            MessagingCenter.Unsubscribe<CreateNotificationOpen>(this, "CreateNotificationOpen");
            MessagingCenter.Unsubscribe<NotificationDetailOpen>(this, "NotificationDetailOpen");
        }

        /// <summary>
        /// Removes all four subscriptions made in the constructor. The names and message types here
        /// must match those used to subscribe, or the handlers stay registered.
        /// </summary>
        public void UnsubscribeFromMessages()
        {
            UnsubscribeFromCreateNotification();
            UnsubscribeFromUpdateNotification();
        }
    }
}
