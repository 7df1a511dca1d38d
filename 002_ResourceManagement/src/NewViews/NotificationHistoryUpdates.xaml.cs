/*
 * Shows the update history of one notification. The id goes to the view model constructor and then
 * to SetInitLoad after binding. UnsubscribeFromMessages is empty because the page subscribes to
 * nothing.
 */
using ResourceManagement.Models;
using ResourceManagement.ViewModels;
using Xamarin.Forms;

namespace ResourceManagement.NewViews
{
    public partial class NotificationHistoryUpdates : ContentPage, IPageHook
    {
        public NotificationHistoryViewModel Vm { get; set; }

        public NotificationHistoryUpdates(string ntfnId)
        {
            InitializeComponent();
            BindingContext = Vm = new NotificationHistoryViewModel(ntfnId);
            Vm.SetInitLoad(ntfnId);

        }
        public void UnsubscribeFromMessages()
        {
        }
    }
}
