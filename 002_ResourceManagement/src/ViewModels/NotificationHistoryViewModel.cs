/*
 * Loads the updates sent for one notification and exposes them as HistoryList, with IsListVisible
 * telling whether there is a list to show. SetInitLoad runs GetHistoryAsync on the main thread;
 * GetHistoryAsync holds a loading overlay while LoadHistoryAsync posts the request, sets the list
 * on the main thread and returns any error text, which is toasted once the overlay closes.
 */
using Acr.UserDialogs;
using ResourceManagement.Extensions;
using ResourceManagement.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ResourceManagement.ViewModels
{
	/// <summary>
	/// History screen model for one notification: the updates sent for it, as the service lists
	/// them.
	/// </summary>
	public class NotificationHistoryViewModel : BaseViewModel
	{
		private List<GetNotifnsRespObjData> _historyList;
		private bool _isListVisible;

		/// <summary>
		/// Set by the constructor; the load methods take the id as a parameter and do not read this
		/// property.
		/// </summary>
		public string Id { get; set; }

		public List<GetNotifnsRespObjData> HistoryList
		{
			get { return _historyList; }
			set
			{
				_historyList = value;
				OnPropertyChanged("HistoryList");
			}
		}

		public bool IsListVisible
		{
			get { return _isListVisible; }
			set
			{
				if (_isListVisible == value)
					return;
				_isListVisible = value;
				OnPropertyChanged("IsListVisible");
			}
		}

		public NotificationHistoryViewModel(string ntfnId)
		{
			Id = ntfnId;
		}

		public async void SetInitLoad(string ntfnId)
		{
			if (ThreadHelper.IsOnMainThread)
			{
				await GetHistoryAsync(ntfnId).ConfigureAwait(false);
			}
			else
			{
				Device.BeginInvokeOnMainThread(async () =>
				{
					await GetHistoryAsync(ntfnId).ConfigureAwait(false);
				});
			}
		}

		/// <summary>
		/// The toast is shown only after the loading overlay is disposed, and only for an error.
		/// </summary>
		public async Task GetHistoryAsync(string id)
		{
			string errorMsg = null;
			string loadingMsg = string.Format(Constants.DefaultLoading, "data");
			using (UserDialogs.Instance.Loading(loadingMsg, null, null, true, Constants.DefaultMaskType))
				try
				{
					errorMsg = await LoadHistoryAsync(id).ConfigureAwait(false);
				}
				catch (Exception)
				{
				}
			if (!string.IsNullOrEmpty(errorMsg))
				UserDialogs.Instance.Toast(errorMsg);
		}

		/// <summary>
		/// Returns null on success, otherwise the message to show.
		/// </summary>
		public async Task<string> LoadHistoryAsync(string id)
		{
			string errorMsg = null;
			List<GetNotifnsRespObjData> respData = null;
			try
			{
				var resp = await new GetNotifnsReqObj
				{
					ClientTag = Constants.ClientTag,
					Data = new GetNotifnsReqObjData
					{
						NotificationId = id,
						NotificationAppId = "90001"
					}
				}.PostAsync<GetNotifnsReqObj, GetNotifnsRespObj>(Constants.GetNotificationHistory).ConfigureAwait(false);
				if (resp != null && resp.AcknowledgeType == "Success")
				{
					// A Success reply with no rows is treated as an error, so the list stays null
					// and hidden.
					if (resp.Data != null && resp.Data.Any())
						respData = resp.Data;
					else
						errorMsg = "There are no records exist";
				}
				else if (resp != null && !string.IsNullOrEmpty(Convert.ToString(resp.Message)))
				{
					errorMsg = Convert.ToString(resp.Message).StripHtmlCharsFromString();
				}
				else
				{
					errorMsg = "An error occured while loading data";
				}
				// Runs for every reply, so a failed or empty load replaces any earlier list with
				// null and hides it; only the exception path below leaves the previous list.
				Device.BeginInvokeOnMainThread(() =>
				{
					HistoryList = respData;
					IsListVisible = respData != null;
				});
			}
			catch (Exception)
			{
				// An exception skips the list update above, so the list already shown stays as it
				// was.
				errorMsg = "An exception occured while loading data";
			}
			return errorMsg;
		}
	}
}
