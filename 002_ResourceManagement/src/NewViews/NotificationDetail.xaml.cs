/*
 * Code-behind for a page showing one notification. The item constructor builds the view model,
 * binds it, starts its initial load and subscribes to a NotificationDetailClosed message that pops
 * this page off the navigation stack. UnsubscribeFromMessages removes that subscription; the
 * parameterless constructor sets up neither the view model nor the subscription.
 */
using System;
using ResourceManagement.ViewModels;
using Xamarin.Forms;
using ResourceManagement.Models;
using ResourceManagement.Model;

namespace ResourceManagement.NewViews
{
    public partial class NotificationDetail : ContentPage, IPageHook
    {
        bool IsChecked { get; set; }
        ViewNotificationViewModel vm;

        public NotificationDetail()
        {
            InitializeComponent();
        }

        public NotificationDetail(NotificationOnScreen selectitem)
        {
            InitializeComponent();
            BindingContext = vm = new ViewNotificationViewModel(selectitem);
            SubscribeToEvent();
            vm.SetInitLoadAsync(selectitem);
        }      

        void SubscribeToEvent()
        {
            MessagingCenter.Subscribe<NotificationDetailClosed>(this, "NotificationDetailClosed", async (sender) => {

                await Navigation.PopAsync();
            });
        }

        void UnsubscribeToEvent()
        {
            MessagingCenter.Unsubscribe<NotificationDetailClosed>(this, "NotificationDetailClosed");
        }

        public void UnsubscribeFromMessages()
        {
            UnsubscribeToEvent();
        }
    }
}
