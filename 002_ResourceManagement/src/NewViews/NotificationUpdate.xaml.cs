/*
 * Edit page for one notification. It listens for UpdateNotificationSaved only while visible. On
 * that message it pops itself on the main thread and then sends UpdateNotificationClosed with the
 * saved flag. NotificationDashBoard reloads its list from that flag.
 */
using System;
using System.ComponentModel;
using ResourceManagement.Model;
using ResourceManagement.Models;
using ResourceManagement.ViewModels;
using Xamarin.Forms;

namespace ResourceManagement.NewViews
{
    /// <summary>
    ///     Interaction logic for NotificationUpdate.xaml
    /// </summary>
    // ReSharper disable once RedundantExtendsListEntry
    public partial class NotificationUpdate : ContentPage, IPageHook
    {
        UpdateNotificationViewModel _updateNotificationViewModel;


        // ReSharper disable once EmptyConstructor
        public NotificationUpdate()
        {
        }

        /// <summary>
        /// The view model gets the item twice: in its constructor and again through SetInitLoad,
        /// after it has become the BindingContext.
        /// </summary>
        public NotificationUpdate(NotificationOnScreen selectedUpdateItem)
        {
            InitializeComponent();
            _updateNotificationViewModel = new UpdateNotificationViewModel(selectedUpdateItem);
            BindingContext = _updateNotificationViewModel;
            _updateNotificationViewModel.SetInitLoad(selectedUpdateItem);
        }

        /// <summary>
        /// Copies IsBusy as text into ErrorMessage whenever a PropertyChanged event for IsBusy
        /// reaches this method.
        /// </summary>
        void _updateNotificationViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsBusy")
            {
                _updateNotificationViewModel.ErrorMessage = _updateNotificationViewModel.IsBusy.ToString();
            }
        }

        /// <summary>
        /// Subscribing on appear and unsubscribing on disappear keeps a hidden page from reacting
        /// to save messages.
        /// </summary>
        protected override void OnAppearing()
        {
            SubscribeToSave();
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            UnSubscribeFromSave();
            base.OnDisappearing();
        }

        void SubscribeToSave()
        {
            MessagingCenter.Subscribe<UpdateNotificationSaved>(this, "UpdateNotificationSaved", (
                sender) =>
            {
                // The pop runs first, so the closed message reaches the dashboard after this page
                // is gone. IsSaved is copied from the saved message.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Navigation.PopAsync();
                    MessagingCenter.Send(new UpdateNotificationClosed {IsSaved = sender.IsSaved},
                        "UpdateNotificationClosed");
                });
            }, null);
        }

        void UnSubscribeFromSave()
        {
            MessagingCenter.Unsubscribe<UpdateNotificationSaved>(this, "UpdateNotificationSaved");
        }

        /// <summary>
        /// Does the same as OnDisappearing's cleanup, for callers that release the page without it
        /// disappearing.
        /// </summary>
        public void UnsubscribeFromMessages()
        {
            UnSubscribeFromSave();
        }
    }
}
