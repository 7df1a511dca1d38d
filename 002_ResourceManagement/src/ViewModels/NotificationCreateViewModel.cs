/*
 * Collects a notification's title, message, picked members and groups and ticked delivery methods,
 * and posts them to the create service with the signed-in user as sender. SetInitLoad runs
 * SetInitLoadAsync on the main thread; it fetches the categories and delivery methods, and the
 * delivery methods returned then limit which ids ToggleDeliveryMethod accepts. Each toggle updates
 * DeliveryMethodIdList and the four delivery images. Create validates, posts, and then either
 * toasts the error or sends CreateNotificationSaved with IsSaved true; Cancel sends the same
 * message with IsSaved false.
 */
using Acr.UserDialogs;
using ResourceManagement.Extensions;
using ResourceManagement.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace ResourceManagement.ViewModels
{
	/// <summary>
	/// Create screen model: title, message, the members and groups picked on the search pages and
	/// the delivery methods ticked, saved for the signed-in user as sender.
	/// </summary>
	public class NotificationCreateViewModel : BaseViewModel
	{
		#region Private Fields
		private string _titleEntry;
		private string _messageEntry;
		private List<GetCategoriesRespObjectData> _categories;
		private List<GetDeliveryMethodsRespObjectData> _deliveryMethods;

		/// <summary>
		/// The ticked delivery ids, each held at most once because ToggleDeliveryMethod removes an
		/// id that is present and adds one that is absent; the save sends this list itself as
		/// DeliveryMethods.
		/// </summary>
		public List<int> DeliveryMethodIdList = new List<int>();
		#endregion

		#region Public Properties
		/// <summary>
		/// Not filled in this class; when it is null, the save sends null MemberIds rather than an
		/// empty list.
		/// </summary>
		public TrulyObservableCollection<SearchMembersDatum> SelectedMembers { get; set; }

		public TrulyObservableCollection<Datum> SelectedGroups { get; set; }

		public string TitleEntry
		{
			get { return _titleEntry; }
			set
			{
				// An unchanged value returns early, so bound views are not notified again.
				if (_titleEntry == value)
				{
					return;
				}

				_titleEntry = value;
				OnPropertyChanged("TitleEntry");
			}
		}

		public string MessageEntry
		{
			get { return _messageEntry; }
			set
			{
				if (_messageEntry == value)
				{
					return;
				}

				_messageEntry = value;
				OnPropertyChanged("MessageEntry");
			}
		}

		public List<GetCategoriesRespObjectData> Categories
		{
			get { return _categories; }
			set
			{
				_categories = value;
				OnPropertyChanged("Categories");
			}
		}

		/// <summary>
		/// The methods the server offers; only these can be ticked.
		/// </summary>
		public List<GetDeliveryMethodsRespObjectData> DeliveryMethods
		{
			get { return _deliveryMethods; }
			set
			{
				_deliveryMethods = value;
				OnPropertyChanged("DeliveryMethods");
			}
		}

		public ICommand SearchMembersCommand { get; set; }
		public ICommand SearchGroupsCommand { get; set; }
		public ICommand DeliveryMethodCommand { get; set; }
		public ICommand CreateCommand { get; set; }
		public ICommand CancelCommand { get; set; }

		public ImageSource CellImage { get; set; }
		public ImageSource EmailImage { get; set; }
		public ImageSource PhoneImage { get; set; }
		public ImageSource TextImage { get; set; }
		#endregion

		public NotificationCreateViewModel()
		{
			// The search commands only send a MessagingCenter message; opening and filling the
			// search page is left to its subscriber.
			SearchMembersCommand = new Command(() => { MessagingCenter.Send(new SearchMemberOpen(), "SearchMemberOpen"); });
			SearchGroupsCommand = new Command(() => { MessagingCenter.Send(new SearchGroupOpen(), "SearchGroupOpen"); });
			// The parameter is one of the delivery ids in Constants.
			DeliveryMethodCommand = new Command<int>(ToggleDeliveryMethod);
			// The returned task is not awaited; NewCreateNotificationAsync reports its own outcome
			// by toast or by message.
			CreateCommand = new Command(() => { NewCreateNotificationAsync(); });
			CancelCommand = new Command(NavigateToPreviousPage);

			// DeliveryMethodIdList is empty here, so all four images start with their unticked "n"
			// file.
			SetDeliveryMethodImage();
		}

		#region Methods
		public async void SetInitLoad()
		{
			// Both branches run the load on the main thread: directly when already there,
			// otherwise by posting it.
			if (ThreadHelper.IsOnMainThread) { await SetInitLoadAsync().ConfigureAwait(false); }
			else
			{
				Device.BeginInvokeOnMainThread(async () => { await SetInitLoadAsync().ConfigureAwait(false); });
			}
		}

		public async Task SetInitLoadAsync()
		{
			string errorMsg = null;
			// The overlay is disposed at the end of the using block, so a toast is shown only
			// after the mask is gone.
			using (UserDialogs.Instance.Loading(string.Format(Constants.DefaultLoading, "data"), null, null, true, Constants.DefaultMaskType))
			{
				try
				{
					// An exception thrown here leaves errorMsg null, so no toast is shown.
					errorMsg = await LoadCategoriesAndDeliveryMethodsAsync().ConfigureAwait(false);
				}
				catch (Exception)
				{ }
			}

			if (!string.IsNullOrEmpty(errorMsg))
			{
				UserDialogs.Instance.Toast(errorMsg);
			}
		}

		/// <summary>
		/// Returns null on success, otherwise the message to show.
		/// </summary>
		private async Task<string> LoadCategoriesAndDeliveryMethodsAsync()
		{
			string errorMsg = null;
			try
			{
				// Both requests send the same body and run one after the other: categories first,
				// then delivery methods.
				var categoriesResp = await new GetCategoriesReqObject { ClientTag = Constants.ClientTag, Data = "90001" }
					.PostAsync<GetCategoriesReqObject, GetCategoriesRespObject>(Constants.GetNotificationCategoriesResourceUrl).ConfigureAwait(false);
				var methodsResp = await new GetCategoriesReqObject { ClientTag = Constants.ClientTag, Data = "90001" }
					.PostAsync<GetCategoriesReqObject, GetDeliveryMethodsRespObject>(Constants.GetNotificationDeliveryMethodsResourceUrl).ConfigureAwait(false);

				// The lists are set only when both calls succeed, and on the main thread because
				// their setters notify bound views.
				if (categoriesResp != null && categoriesResp.AcknowledgeType == "Success" && methodsResp != null && methodsResp.AcknowledgeType == "Success")
				{
					Device.BeginInvokeOnMainThread(() =>
					{
						Categories = categoriesResp.Data;
						DeliveryMethods = methodsResp.Data;
					});
				}
				else
				{
					// If categories succeeded, the failure came from the methods call, so its
					// message is used; otherwise the categories message. For example, a methods
					// reply of Failure with no message gives null here and the default text below.
					var message = Convert.ToString(categoriesResp != null && categoriesResp.AcknowledgeType == "Success" ? methodsResp?.Message : categoriesResp?.Message);
					errorMsg = !string.IsNullOrEmpty(message) ? message.StripHtmlCharsFromString() : "An error occured while loading data";
				}
			}
			catch (Exception) { errorMsg = "An exception occured while loading data"; }
			return errorMsg;
		}

		private void ToggleDeliveryMethod(int deliveryMethodId)
		{
			// Ids the server did not offer are ignored, as is any tap before DeliveryMethods has
			// loaded.
			if (DeliveryMethods == null || !DeliveryMethods.Any(t => t.DeliveryMethodPromptId == deliveryMethodId))
			{
				return;
			}

			// Remove returns false when the id is absent, so one call toggles it: {A} toggled with
			// A gives {}, toggled again gives {A}.
			if (!DeliveryMethodIdList.Remove(deliveryMethodId))
			{
				DeliveryMethodIdList.Add(deliveryMethodId);
			}

			SetDeliveryMethodImage();
		}

		/// <summary>
		/// A ticked method shows its "f" image, the others their "n" image.
		/// </summary>
		private void SetDeliveryMethodImage()
		{
			EmailImage = ImageSource.FromFile(DeliveryMethodIdList.Contains(Constants.BusinessEmailDeliveryId) ? "email_f_deliv.png" : "email_n_deliv.png");
			PhoneImage = ImageSource.FromFile(DeliveryMethodIdList.Contains(Constants.WorkPhoneDeliveryId) ? "call_f_deliv.png" : "call_n_deliv.png");
			CellImage = ImageSource.FromFile(DeliveryMethodIdList.Contains(Constants.BusinessCellDeliveryId) ? "phone_f_deliv.png" : "phone_n_deliv.png");
			TextImage = ImageSource.FromFile(DeliveryMethodIdList.Contains(Constants.BusinessTextDeliveryId) ? "sms_f_deliv.png" : "sms_n_deliv.png");

			// The image properties are plain auto-properties, so each change is announced here by
			// hand.
			OnPropertyChanged("EmailImage");
			OnPropertyChanged("PhoneImage");
			OnPropertyChanged("CellImage");
			OnPropertyChanged("TextImage");
		}

		/// <summary>
		/// An empty title or message is refused before any request is sent.
		/// </summary>
		private string Validate()
		{
			// IsNullOrEmpty lets a title of only spaces through.
			if (string.IsNullOrEmpty(TitleEntry))
			{
				return "Please enter Title";
			}

			if (string.IsNullOrEmpty(MessageEntry))
			{
				return "Please enter Message";
			}

			return null;
		}

		public async Task NewCreateNotificationAsync()
		{
			string errorMsg = null;
			using (UserDialogs.Instance.Loading(Constants.DefaultProcessing, null, null, true, Constants.DefaultMaskType))
			{
				errorMsg = await ProceedToCreateNotificationAsync().ConfigureAwait(false);
			}

			if (!string.IsNullOrEmpty(errorMsg))
			{
				UserDialogs.Instance.Toast(errorMsg);
			}
			else
			{
				MessagingCenter.Send(new CreateNotificationSaved() { IsSaved = true }, "CreateNotificationSaved");
			}
		}

		public async Task<string> ProceedToCreateNotificationAsync()
		{
			// A failed validation returns its text without sending any request.
			string errorMsg = Validate();

			if (errorMsg == null)
			{
				try
				{
					// SenderId and SenderEmail come from App.UserIdentityData, so a user must be
					// signed in before saving.
					var respObj = await new SaveReqObject
					{
						ClientTag = Constants.ClientTag,
						Data = new SaveReqObjectData
						{
							SenderId = App.UserIdentityData.UserId.ToString(),
							SenderEmail = App.UserIdentityData.EmailId,
							SendNow = "true",
							Title = TitleEntry,
							Message = MessageEntry,
							MemberIds = SelectedMembers?.Select(t => t.Id).ToList(),
							GroupIds = SelectedGroups?.Select(t => t.Id).ToList(),
							DeliveryMethods = DeliveryMethodIdList
						}
					}.PostAsync<SaveReqObject, SaveRespObject>(Constants.CreateNotficationResourceUrl).ConfigureAwait(false);

					if (respObj != null && respObj.AcknowledgeType == "Success")
					{
						// A Success reply whose Data is false still counts as a failed save.
						if (!respObj.Data) { errorMsg = "Unable to create notification"; }
					}
					else if (respObj != null && !string.IsNullOrEmpty(Convert.ToString(respObj.Message)))
					{
						// A server message is stripped of HTML before it is toasted; with no
						// message, the generic text is used instead.
						errorMsg = Convert.ToString(respObj.Message).StripHtmlCharsFromString();
					}
					else
					{
						errorMsg = "An error occured while saving";
					}
				}
				catch (Exception exc) { errorMsg = exc.Message; }
			}

			return errorMsg;
		}

		/// <summary>
		/// Cancel sends the same message as a save, with IsSaved false, so the page pops without a
		/// list refresh.
		/// </summary>
		private void NavigateToPreviousPage()
		{
			MessagingCenter.Send(new CreateNotificationSaved() { IsSaved = false }, "CreateNotificationSaved");
		}
		#endregion
	}
}
