using System;
using System.IO;
using System.Text.RegularExpressions;
using AndroidDevice;
using Xunit;

// The app keeps static state, so its tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FidelityCard.Tests
{
	// The start on the device: the intro pages from the assets with the page indicator, then the login screen.
	public class IntroJobTests
	{
		static string Heading(int page) =>
			Regex.Match(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Assets", "WebContent", "page" + page + ".html")), @"<h\d>(.*?)</h\d>").Groups[1].Value;

		[Fact]
		public void IntroPagesLeadToLogin()
		{
			var device = new Device(Path.Combine(Path.GetTempPath(), "fc-intro-" + Guid.NewGuid().ToString("N")));
			string screen = device.WaitFor("== IntroActivity", 10000);
			Assert.Contains(Heading(0), screen);
			Assert.Contains("#titles ●○○○○○○", screen);

			screen = device.Run("page 3");
			Assert.Contains(Heading(3), screen);
			Assert.Contains("#titles ○○○●○○○", screen);

			screen = device.Run("tap btnErrorRetry");
			Assert.Contains("== LoginActivity", screen);
			foreach (string id in new[] { "#etLoginEmail", "#etLoginPassword", "#cbLoginRemember", "#btLogin" })
				Assert.Contains(id, screen);
		}
	}
}
