// Stand-in for Acr.UserDialogs (the v6 surface the app calls), for running the app here: each
// dialog prints one line; a confirm waits until it is answered through AnswerConfirm, as a person
// would tap Yes or No.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Acr.UserDialogs
{
	public enum MaskType { Black, Gradient, Clear, None }

	public interface IProgressDialog : IDisposable { }

	public interface IUserDialogs
	{
		IProgressDialog Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null);
		IDisposable Toast(string title, TimeSpan? dismissTimer = null);
		Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null);
		void ShowError(string message, int timeoutMillis = 2000);
	}

	public static class UserDialogs
	{
		public static IUserDialogs Instance { get; private set; }

		public static void Init(Android.App.Activity activity) => Instance = new ConsoleUserDialogs();

		/// <summary>Answers the oldest open confirm with its OK (true) or Cancel (false) button; false if none is open.</summary>
		public static bool AnswerConfirm(bool ok) => ((ConsoleUserDialogs)Instance).Answer(ok);
	}

	sealed class ConsoleUserDialogs : IUserDialogs
	{
		readonly Queue<TaskCompletionSource<bool>> confirms = new Queue<TaskCompletionSource<bool>>();

		public IProgressDialog Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null)
		{
			if (show)
				Console.WriteLine("[loading] " + title);
			return new ProgressDialog();
		}

		public IDisposable Toast(string title, TimeSpan? dismissTimer = null)
		{
			Console.WriteLine("[toast] " + title);
			return new ProgressDialog();
		}

		public Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null)
		{
			var answer = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
			lock (confirms)
				confirms.Enqueue(answer);
			Console.WriteLine($"[confirm] {title}: {message} [{okText ?? "Ok"}/{cancelText ?? "Cancel"}]");
			return answer.Task;
		}

		public void ShowError(string message, int timeoutMillis = 2000) => Console.WriteLine("[error] " + message);

		public bool Answer(bool ok)
		{
			TaskCompletionSource<bool> answer;
			lock (confirms)
			{
				if (confirms.Count == 0)
					return false;
				answer = confirms.Dequeue();
			}
			answer.SetResult(ok);
			return true;
		}

		sealed class ProgressDialog : IProgressDialog
		{
			public void Dispose() { }
		}
	}
}
