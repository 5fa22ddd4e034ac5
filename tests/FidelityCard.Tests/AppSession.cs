using System;
using System.IO;
using System.Linq;
using AndroidDevice;
using FidelityCardApi;
using Microsoft.AspNetCore.Builder;

namespace FidelityCard.Tests
{
	// The API stand-in on a free loopback port and the app on the device with a fresh data folder,
	// used as a user would.
	public sealed class AppSession : IDisposable
	{
		public WebApplication Api;
		public readonly string Url;
		public readonly string DataDir = Directory.CreateTempSubdirectory ("fc-device-").FullName;
		public Device Device;

		public AppSession ()
		{
			Api = ApiServer.Start ("http://127.0.0.1:0");
			Url = Api.Urls.First ();
			Environment.SetEnvironmentVariable ("FC_API_URL", Url + "/v1");
			Device = new Device (DataDir);
			Device.WaitFor ("== IntroActivity");
		}

		public string Run (string command) => Device.Run (command);

		public string WaitFor (string text, int timeoutMs = 10000) => Device.WaitFor (text, timeoutMs);

		// From the intro (or the login screen) to the customer screen.
		public string Login (string user, string password, bool remember = false)
		{
			if (Device.Screen.Contains ("== IntroActivity"))
				Run ("tap btnErrorRetry");
			Run ("type etLoginEmail " + user);
			Run ("type etLoginPassword " + password);
			if (remember != Device.Screen.Contains ("#cbLoginRemember [x]"))
				Run ("tap cbLoginRemember");
			Run ("tap btLogin");
			return WaitFor ("== CustomerFragmentActivity");
		}

		// A new start of the API stand-in on the same port: the tokens are gone.
		public void RestartApi ()
		{
			Api.StopAsync ().Wait ();
			Api = ApiServer.Start (Url);
		}

		public void Dispose ()
		{
			Api.StopAsync ().Wait ();
			Environment.SetEnvironmentVariable ("FC_API_URL", null);
		}
	}
}
