/*
 * Android side of the library's APIRunner: it shows a progress dialog and delivers API callbacks
 * on the UI thread of the activity given to SetFragmentActivity.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using FidelityCardMobileLibrary.API;

namespace FidelityCardMobile.PlatformSpecific
{
	public class AndroidAPIRunner : APIRunner
	{
		private ProgressDialog progress;
		private FragmentActivity fa;

		public AndroidAPIRunner() : base()
		{ }

		public AndroidAPIRunner(FidelityCardMobileLibrary.UI.UserInterface ui) : base()
		{
			this.ui = ui;
		}

		/// <summary>
		/// Must run before the other methods, which use progress and fa. It cancels the previous
		/// activity's dialog so that dialog does not stay on screen.
		/// </summary>
		public void SetFragmentActivity(FragmentActivity fa)
		{
			if (progress != null)
			{
				progress.Cancel();
			}
			progress = new ProgressDialog(fa);

			this.fa = fa;
		}

		public override void CancelProgress()
		{
			progress.Cancel();
		}

		public override void ShowProgress(string title = "")
		{
			if (title == "")
				title = "Operazione in corso...";
			progress.SetMessage(title);
			progress.Show();
		}

		/// <summary>
		/// RunOnUiThread runs the callback at once when already on the UI thread, and otherwise
		/// queues it there.
		/// </summary>
		public override void CallCallBack<T>(Action<T> callback, T result)
		{
			fa.RunOnUiThread(() =>
			{
				callback(result);
			});
		}
			
	}
}
