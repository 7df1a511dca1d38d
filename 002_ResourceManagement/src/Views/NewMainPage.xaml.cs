/*
 * Hosts a master-detail shell whose menu of app links comes from a view model. Choosing a link,
 * whether from the list or as the start-up default, goes through NavigateToSelectedLink. That
 * method deactivates the previously active link and restores its icon, then marks the new link
 * active with a highlighted icon. It lets the outgoing detail page drop its message subscriptions
 * and then builds a fresh navigation page from the link's target type. Both selection paths run
 * that navigation on the main thread, dispatching there when they are called from elsewhere.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ResourceManagement.Models;
using ResourceManagement.ViewModels;
using Xamarin.Forms;
using ResourceManagement.Extensions;

namespace ResourceManagement.Views
{
	public partial class NewMainPage : MasterDetailPage
	{
        private NewMainPageViewModel newMainPageViewModel;

        public NewMainPage ()
		{
			InitializeComponent ();
			
			newMainPageViewModel = new NewMainPageViewModel();
			BindingContext = newMainPageViewModel;

            SubscribeToNavigateToMenuItem();
		}

        public NewMainPage(IEnumerable<MasterPageAppLink> menuItems)
        {
            InitializeComponent();

            newMainPageViewModel = new NewMainPageViewModel(menuItems);
            BindingContext = newMainPageViewModel;

            // With no links, nothing is navigated and Detail is left unset.
            if (menuItems != null && menuItems.Any())
            {
                MasterPageAppLink activeMenuItem = null;

                // A link flagged as default wins. For example, with links A, B (default) and C the
                // page starts on B, while with no flag set it starts on A.
                if (menuItems.Any(t => t.MakeAsDefault))
                {
                    activeMenuItem = menuItems.FirstOrDefault(t => t.MakeAsDefault);
                }
                else
                {
                    activeMenuItem = menuItems.FirstOrDefault();
                }

                // Setting Detail touches the UI, so it runs on the main thread.
                if(ThreadHelper.IsOnMainThread)
                {
                    NavigateToSelectedLink(activeMenuItem);
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        NavigateToSelectedLink(activeMenuItem);
                    });
                }
            }
        }

        protected void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = e.SelectedItem as MasterPageAppLink;
            this.listView.ItemsSource = newMainPageViewModel.MasterPageItems;

            if (ThreadHelper.IsOnMainThread)
            {
                NavigateToSelectedLink(item);
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    NavigateToSelectedLink(item);
                });
            }
        }

        /// <summary>
        /// Only the three known titles get their normal icon back, and any other link keeps its
        /// current icon.
        /// </summary>
        private void ChangeIconToNormal(MasterPageAppLink previousActiveLink)
        {
            if (previousActiveLink.Title == Constants.AppLinkStatusUpdateText)
            {
                previousActiveLink.IconSource = "status_n_ham_hdpi.png";
            }
            else if (previousActiveLink.Title == Constants.AppLinkBedPollCensusText)
            {
                previousActiveLink.IconSource = "bedpoll_n_ham_hdpi.png";
            }
            else if (previousActiveLink.Title == "Messaging")
            {
                previousActiveLink.IconSource = "messaging_n_ham_hdpi.png";
            }
        }


        private void NavigateToSelectedLink(MasterPageAppLink item)
        {
            // A null selection leaves the active link and the detail page unchanged.
            if(item == null)
            {
                return;
            }



            // Only the first link with IsActive set is reset. This keeps at most one link active
            // as long as activation goes only through this method.
            var activeItem = newMainPageViewModel.MasterPageItems.FirstOrDefault(t => t.IsActive);

            if (activeItem != null)
            {
                activeItem.IsActive = false;
                ChangeIconToNormal(activeItem);
            }

            // Links with other titles are not marked active and keep their icon, so afterwards no
            // link may be active.
            if (item.Title == Constants.AppLinkStatusUpdateText)
            {
                item.IconSource = "status_f_ham_hdpi.png";
                item.IsActive = true;
            }
            else if (item.Title == Constants.AppLinkBedPollCensusText)
            {
                item.IconSource = "bedpoll_f_ham_hdpi.png";
                item.IsActive = true;
            }
            else if(item.Title == "Messaging")
            {
                item.IconSource = "messaging_f_ham_hdpi.png";
                item.IsActive = true;
            }


            // The outgoing page unsubscribes before it is replaced, so an IPageHook page stops
            // handling messages once it leaves the detail.
            if (Detail != null && Detail is NavigationPage && (Detail as NavigationPage).CurrentPage != null)
            {
                var hookedPage = (Detail as NavigationPage).CurrentPage as IPageHook;

                if(hookedPage != null)
                {
                    hookedPage.UnsubscribeFromMessages();
                }
            }

            // TargetType must derive from Page and have a public parameterless constructor, or the
            // creation or the cast throws.
            Detail = new NavigationPage((Page)Activator.CreateInstance(item.TargetType))
            {
                BarBackgroundColor = Color.FromHex("#364f6b"),
                BarTextColor = Color.FromHex("#FFFFFF")
            };

            // Closes the menu drawer so the new detail page is visible.
            IsPresented = false;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }
		
        private void SubscribeToNavigateToMenuItem()
        {
            // This is registered only by the parameterless constructor. The handler looks for a
            // link whose title equals the message's menu item.
            MessagingCenter.Subscribe<NavigateToDefaultMenuItem>(this, "NavigateToDefaultMenuItem", (sender) =>
            {
                if (sender != null && !string.IsNullOrEmpty(sender.MenuItem) && newMainPageViewModel != null && newMainPageViewModel.MasterPageItems != null)
                {
                    if (newMainPageViewModel.MasterPageItems.Any(t => t.Title == sender.MenuItem))
                    {
                        var link = newMainPageViewModel.MasterPageItems.FirstOrDefault(t => t.Title == sender.MenuItem);
                    }
                }
            });
        }

        private void UnsubscribeFromNavigateToMenuItem()
        {
            MessagingCenter.Unsubscribe<NavigateToDefaultMenuItem>(this, "NavigateToDefaultMenuItem");
        }
    }
}
