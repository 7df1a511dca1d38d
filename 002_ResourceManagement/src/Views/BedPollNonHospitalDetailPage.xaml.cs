/*
 * Collects bed-poll census counts for one non-hospital record and tracks how many valid edits the
 * user makes. The constructor builds the view model and binds it. It then takes a snapshot of
 * every entry's text and routes all eleven entries' TextChanged events to one handler. That
 * handler validates the edited entry, bumps the visible edit counter and raises or clears a
 * per-group error on the view model. While the page is shown, a save message or the cancel button
 * pops the page and broadcasts the same closed message.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using ResourceManagement.Renderers;
using ResourceManagement.Extensions;
using ResourceManagement.Models;

namespace ResourceManagement.Views
{
    public partial class BedPollNonHospitalDetailPage : ContentPage,IPageHook
    {
        /// <summary>
        /// The record this page edits. It is also handed to the view model, which supplies the
        /// bindings.
        /// </summary>
        public CensusDataListForNonHospital selectedNonHospital;
        public ResourceManagement.ViewModels.BedPollNonHospitalsViewModel NonHospitalsVm { get; private set; }
        /// <summary>
        /// Running count of edits that produced a valid number different from the entry's snapshot.
        /// It is shown in LblUpdateCount and never reset by this class.
        /// </summary>
        public int count = 0;
        /// <summary>
        /// Snapshot of an entry's text taken in the constructor. Entry_TextChanged compares new
        /// text against it to decide whether an edit counts.
        /// </summary>
        public string InFacilitytextred { get; set; }
        public string OutofFacilitytextred { get; set; }
        public string HostingCensustextRed { get; set; }
        public string InFacilitytextgreen { get; set; }
        public string OutofFacilitytextgreen { get; set; }
        public string HostingCensustextgreen { get; set; }
        public string InFacilitytextYellow { get; set; }
        public string OutofFacilitytextYellow { get; set; }
        public string HostingCensustextYellow { get; set; }
        public string WillingToHostText { get; set; }
        public string StaffCountText { get; set; }
        public bool OutFacilityRedFirstFocused { get; set; }
        public bool HostingCensusRedFirstFocused { get; set; }
        public bool InFacilityRedFirstFocused { get; set; }
       
        public bool HostingCensusyellowFirstFocused { get; set; }
        public bool OutofFacilityyellowFirstFocused { get; set; }
        public bool InFacilityyellowFirstFocused { get; set; }

        public bool InFacilitygreenFirstFocused { get; set; }
        public bool OutofFacilitygreenFirstFocused { get; set; }
        public bool HostingCensusgreenFirstFocused { get; set; }
        

        /// <summary>
        /// Leaves NonHospitalsVm null, so Entry_TextChanged ignores every edit and Save has no
        /// command to run.
        /// </summary>
        public BedPollNonHospitalDetailPage()
        {
            InitializeComponent();

        }

        public BedPollNonHospitalDetailPage(CensusDataListForNonHospital selectedNonHospital)
        {
            InitializeComponent();
            this.selectedNonHospital = selectedNonHospital;

            // The view model receives this page's Navigation along with the record, so it can
            // drive navigation itself.
            NonHospitalsVm = new ViewModels.BedPollNonHospitalsViewModel(selectedNonHospital, this.Navigation);

            this.BindingContext = this.NonHospitalsVm;

            // The snapshots are taken after BindingContext is set, so they hold whatever text the
            // entries show at that moment. They are not updated later, so edits are always
            // compared with the page's opening values.
            this.InFacilitytextred = InFacilityRedEntry.Text;
            this.OutofFacilitytextred = OutofFacilityRedEntry.Text;
            this.HostingCensustextRed = HostingCensusRedEntry.Text;
            this.InFacilitytextgreen = InFacilitygreenEntry.Text;
            this.OutofFacilitytextgreen = OutofFacilitygreenEntry.Text;
            this.HostingCensustextgreen = HostingCensusgreenEntry.Text;
            this.InFacilitytextYellow = InFacilityyellowEntry.Text;
            this.OutofFacilitytextYellow = OutofFacilityyellowEntry.Text;
            this.HostingCensustextYellow = HostingCensusyellowEntry.Text;
            this.WillingToHostText = WillingToHostEntry.Text;
            this.StaffCountText = StaffCountEntry.Text;

            // All eleven entries share one handler, which tells them apart by their TagName rather
            // than by the sender reference.
            InFacilityRedEntry.TextChanged += Entry_TextChanged;
            OutofFacilityRedEntry.TextChanged += Entry_TextChanged;
            HostingCensusRedEntry.TextChanged += Entry_TextChanged;

            InFacilitygreenEntry.TextChanged += Entry_TextChanged;
            OutofFacilitygreenEntry.TextChanged += Entry_TextChanged;
            HostingCensusgreenEntry.TextChanged += Entry_TextChanged;

            InFacilityyellowEntry.TextChanged += Entry_TextChanged;
            OutofFacilityyellowEntry.TextChanged += Entry_TextChanged;
            HostingCensusyellowEntry.TextChanged += Entry_TextChanged;

            WillingToHostEntry.TextChanged += Entry_TextChanged;
            StaffCountEntry.TextChanged += Entry_TextChanged;

            // Shows the starting count of 0 before any edit.
            SetCounterLabel();

        }

        /// <summary>
        /// The save subscription lives while the page is shown: made here, each time the page
        /// appears, and removed again in OnDisappearing.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            SubscribeToSave();
        }

        protected override void OnDisappearing()
        {
            UnSubscribeFromSave();

            base.OnDisappearing();
        }
        private void SubscribeToSave()
        {
           
            // The subscription is keyed on both the message type and the name
            // "BedPollNonHospitalCensusSaved". The lambda ignores the sender object and only
            // reacts to the message arriving.
            MessagingCenter.Subscribe<Models.NonHospitalCensusSaved>(this, "BedPollNonHospitalCensusSaved", (sender) =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // The page is popped first, then the closed message is sent, so listeners hear
                    // of the close after this page has left the stack.
                    await Navigation.PopAsync().ConfigureAwait(false);
                    MessagingCenter.Send(new Models.NonHospitalCensusClosed(), "BedPollNonHospitalCensusClosed");

                });
            });
        }

        private void UnSubscribeFromSave()
        {
            // Removing the subscription on disappear means a save message arriving while another
            // page covers this one does not pop the stack on this page's behalf.
            MessagingCenter.Unsubscribe<Models.NonHospitalCensusSaved>(this, "BedPollNonHospitalCensusSaved");
        }

        private void Entry_TextChanged(object sender, TextChangedEventArgs e)
        {
            // A direct cast throws InvalidCastException for a sender that is not a MyEntry. A null
            // sender stays null and is filtered by the check below.
            var mySender = (MyEntry)sender;

            bool RedText = false; bool YellowText = false; bool GreenText = false; bool WillingToHost = false; bool StaffCount = false;
            bool ShowMsg = false;
            string tagName = null;

            // Entries with no TagName are ignored entirely, as is every edit when no view model
            // exists.
            if (mySender != null && !string.IsNullOrEmpty(mySender.TagName) && this.NonHospitalsVm != null)
            {

                //Red Entry Validation
                if (mySender.TagName.Contains("Red"))
                {
                    RedText = true;
                    // Despite its name, tagName receives the snapshot text of the edited entry,
                    // not a tag. The Contains checks are case-sensitive, so tags must spell "Red",
                    // "Yellow" and "Green" with a capital letter.
                    if (mySender.TagName == "InFacilityRed")
                        tagName = InFacilitytextred;
                    else if (mySender.TagName == "OutFacilityRed")
                        tagName = OutofFacilitytextred;
                    else if (mySender.TagName == "HostingCensusRed")
                        tagName = HostingCensustextRed;
                }
                //Yellow Entry Validation
                else if (mySender.TagName.Contains("Yellow"))
                {
                    YellowText = true;
                    if (mySender.TagName == "InFacilityYellow")
                        tagName = InFacilitytextYellow;
                    else if (mySender.TagName == "OutFacilityYellow")
                        tagName = OutofFacilitytextYellow;
                    else if (mySender.TagName == "HostingCensusYellow")
                        tagName = HostingCensustextYellow;
                }
                //Green Entry Validation
                else if (mySender.TagName.Contains("Green"))
                {
                    GreenText = true;
                    if (mySender.TagName == "InFacilityGreen")
                        tagName = InFacilitytextgreen;
                    else if (mySender.TagName == "OutFacilityGreen")
                        tagName = OutofFacilitytextgreen;
                    else if (mySender.TagName == "HostingCensusGreen")
                        tagName = HostingCensustextgreen;
                }
                //Willing To Host Entry Validation
                else if (mySender.TagName == "WillingToHost")
                {
                    WillingToHost = true;
                    tagName = WillingToHostText;
                }
                //Staff Count Entry Validation
                else if (mySender.TagName == "StaffCount")
                {
                    StaffCount = true;
                    tagName = StaffCountText;
                }

                // Empty, negative or non-integer text never counts and sets the group's error
                // instead.
                if (IsValidNumericEntry(mySender))
                {
                    // Every keystroke that leaves a valid number different from the snapshot adds
                    // one. For example, with a snapshot of "5", typing "51" then "512" gives count
                    // 2. Clearing the field gives "", which is invalid and not counted. Retyping
                    // "5" equals the snapshot and adds nothing, but earlier increments are not
                    // undone.
                    if (tagName != mySender.Text)
                    {
                        //increment count on edit
                        count++;
                        SetCounterLabel();
                    }

                    ShowMsg = false;
                }
                else
                {
                    ShowMsg = true;
                }

                // Only the group of the edited entry gets an error. The colour groups share one
                // flag and message for their three entries.
                if (ShowMsg)
                {
                    if (RedText)
                    {
                        NonHospitalsVm.HasErrorForRed = true;
                        NonHospitalsVm.ErrorMessageForRed = "Enter valid numeric value";
                    }
                    else if (YellowText)
                    {
                        NonHospitalsVm.HasErrorForYellow = true;
                        NonHospitalsVm.ErrorMessageForYellow = "Enter valid numeric value";
                    }
                    else if (GreenText)
                    {
                        NonHospitalsVm.HasErrorForGreen = true;
                        NonHospitalsVm.ErrorMessageForGreen = "Enter valid numeric value";
                    }
                    else if (WillingToHost)
                    {
                        NonHospitalsVm.HasErrorForWillingToHost = true;
                        NonHospitalsVm.ErrorMessageForWillingToHost = "Enter valid numeric value";

                    }
                    else if (StaffCount)
                    {
                        NonHospitalsVm.HasErrorForStaffCount = true;
                        NonHospitalsVm.ErrorMessageForStaffCount = "Enter valid numeric value";
                    }
                }
                else
                {
                    // A colour group's shared error clears only once all three of its entries
                    // hold valid numbers.
                    if (RedText && IsValidNumericEntry(InFacilityRedEntry) && IsValidNumericEntry(OutofFacilityRedEntry) && IsValidNumericEntry(HostingCensusRedEntry))
                    {
                        NonHospitalsVm.HasErrorForRed = false;
                        NonHospitalsVm.ErrorMessageForRed = null;
                    }
                    else if (YellowText && IsValidNumericEntry(InFacilityyellowEntry) && IsValidNumericEntry(OutofFacilityyellowEntry) && IsValidNumericEntry(HostingCensusyellowEntry))
                    {
                        NonHospitalsVm.HasErrorForYellow = false;
                        NonHospitalsVm.ErrorMessageForYellow = null;
                    }
                    else if (GreenText && IsValidNumericEntry(InFacilitygreenEntry) && IsValidNumericEntry(OutofFacilitygreenEntry) && IsValidNumericEntry(HostingCensusgreenEntry))
                    {
                        NonHospitalsVm.HasErrorForGreen = false;
                        NonHospitalsVm.ErrorMessageForGreen = null;
                    }
                    else if (WillingToHost)
                    {
                        NonHospitalsVm.HasErrorForWillingToHost = false;
                        NonHospitalsVm.ErrorMessageForWillingToHost = null;

                    }
                    else if (StaffCount)
                    {
                        NonHospitalsVm.HasErrorForStaffCount = false;
                        NonHospitalsVm.ErrorMessageForStaffCount = null;
                    }
                }
            }

        }

        /// <summary>
        /// True only for a count of 0 or more that int.TryParse accepts in the current culture: " 7 "
        /// passes; "", "-3", "1.5" and "2147483648" (above Int32.MaxValue) fail.
        /// </summary>
        private bool IsValidNumericEntry(MyEntry sender)
        {
            bool result = false;

            if (sender != null)
            {
                result = !string.IsNullOrEmpty(sender.Text);

                if (result)
                {
                    int enteredNumber;

                    result = int.TryParse(sender.Text, out enteredNumber) && enteredNumber >= 0;
                }
            }

            return result;
        }

        private void SetCounterLabel()
        {
            // Writes the current count straight into the label. The label is only refreshed here,
            // so count changes must be followed by this call.
            LblUpdateCount.Text = count.ToString();
        }
        private void CancelButtonOnClicked_old(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }
        public void UnsubscribeFromMessages()
        {
        }

        public void CancelButtonOnClicked(object sender, EventArgs e)
        {
            // When ThreadHelper reports the main thread, the handler runs directly. Otherwise it
            // is queued onto the main thread, because it touches button styling and navigation.
            if (ThreadHelper.IsOnMainThread)
            {
                HandleCancelButtonOnClicked(sender, e);
            }
            else
            {
                Device.BeginInvokeOnMainThread(() => { HandleCancelButtonOnClicked(sender, e); });
            }
        }
        private void HandleCancelButtonOnClicked(object sender, EventArgs e)
        {
            // The cast throws if the handler is wired to anything other than a Button.
            Button btn = (Button)sender;
            btn.BackgroundColor = Color.FromHex("#1b9e9e");
            btn.TextColor = Color.White;
            // Pops and then sends the same closed message as the save path. Listeners therefore
            // see one "BedPollNonHospitalCensusClosed" message whether the user saved or
            // cancelled.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await Navigation.PopAsync().ConfigureAwait(false);
                MessagingCenter.Send(new Models.NonHospitalCensusClosed(), "BedPollNonHospitalCensusClosed");
            });
        }
    }

}
