/*
 * Serves as a landing screen whose icon taps each push a dashboard page with its title set in
 * code. Two error icons show a fixed alert instead of navigating.
 */
using System;

using Xamarin.Forms;
using ResourceManagement.Views;
using ResourceManagement.NewViews;

namespace ResourceManagement.Views
{
	public partial class HomePage : ContentPage
	{
		public HomePage()
		{
			InitializeComponent();
		}

        public void OnStatusUpdateIconTapped(object sender, EventArgs e)
        {
            // The PushAsync task is not awaited, so the handler returns before navigation
            // finishes.
            Navigation.PushAsync(new StatusUpdateDashboardPage
            {
                Title = "Status Update"
            });
        }

        public void OnBedPollIconTapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new BedPollCensusDashBoardPage
            {
                Title = "BedPoll Census"
            });
        }

        public void OnMessagingIconTapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new NotificationDashBoard
            {
                Title = "Messaging"
            });
        }

        public void OnMessagingErrorIconTapped(object sender, EventArgs e)
        {
            // DisplayAlert is not awaited either; the handler returns while the alert is still
            // open.
            this.DisplayAlert("Alert", "Messaging Error", "Ok");
        }

        public void OnBedPollErrorIconTapped(object sender, EventArgs e)
        {
            this.DisplayAlert("Alert", "BedPollCensu Error", "Ok");
        }
    }
}
