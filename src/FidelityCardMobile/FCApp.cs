/*
 * Builds the app's shared service objects once, as static fields, when Android creates the
 * application. Order matters: UI goes into the runner and utils, utils go into the global data
 * whose Init runs at once, and Jobs receives all of them. SetFragmentActivity rebinds the runner
 * and UI to whichever activity calls it.
 */
using System;
using Android.App;
using Android.Content;
using Android.Runtime;
using FidelityCardMobile.PlatformSpecific;
using Android.Support.V4.App;
using System.Threading;
using System.Globalization;

namespace FidelityCardMobile
{
	[Application]
	public class FCApp : Application
	{
		public static FidelityCardMobileLibrary.API.GlobalData FCData;
		public static FidelityCardMobileLibrary.Jobs.Jobs Jobs;
		public static FidelityCardMobileLibrary.Utils Utils;
		public static AndroidUserInterface UI;
		public static AndroidAPIRunner ApiRunner;
		public static FidelityCardMobileLibrary.API.APICalls API;

		public static void SetFragmentActivity(FragmentActivity frag)
		{
			ApiRunner.SetFragmentActivity(frag);
			UI.SetFragmentActivity(frag);
		}

		public FCApp(IntPtr h, JniHandleOwnership jho) : base(h, jho)
		{
            // Italian culture set here drives the "C2" currency output and decimal parsing done
            // later on this thread.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("it-IT");
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("it-IT");
            UI = new AndroidUserInterface();
			API = new FidelityCardMobileLibrary.API.APICalls();
			ApiRunner = new AndroidAPIRunner(UI);
			Utils = new AndroidUtils(UI);
			FCData = new FidelityCardMobileLibrary.API.GlobalData(Utils);
			FCData.Init();
			Jobs = new FidelityCardMobileLibrary.Jobs.Jobs(UI, ApiRunner, API, FCData, Utils);
		}

		public override void OnCreate()
		{
			base.OnCreate();
		}
	}
}
