/*
 * Checks library rules without the device. APICalls is run against a loopback HttpListener whose
 * answer is chosen by the request path, to see how HTTP statuses and bodies become a status and a
 * message. Other tests cover the customer filter, white-label and circuit flags, reward
 * descriptions and availability, MAC accounts, and EncDec round trips for strings, bytes and
 * files. Api sets FC_API_URL only around the APICalls constructor, so each instance must keep the
 * endpoint it read when built. FreePort picks a port for Serve or for a closed endpoint.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Crypto;
using FidelityCardMobileLibrary;
using FidelityCardMobileLibrary.API;
using FidelityCardMobileLibrary.Models;
using Xunit;

namespace FidelityCard.Tests
{
	public class LibraryRulesTests
	{
		static int FreePort ()
		{
			// Binding to port 0 lets the system choose a free port, which is read from the
			// endpoint and released at once for the caller to use.
			var l = new TcpListener (IPAddress.Loopback, 0);
			l.Start ();
			int port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop ();
			return port;
		}

		// A loopback server answering each path with the status and body named in its first part: /s401~text/...
		static HttpListener Serve (int port)
		{
			// Only the first path segment sets the answer, unescaped and split on '~': "ok" gives
			// 200 with a login body holding token abc, and "sNNN" gives status NNN with the text
			// after '~' or an empty body. For example /s401~Sessione%20scaduta answers 401 with
			// "Sessione scaduta"; any path the API appends after that segment is ignored.
			var listener = new HttpListener ();
			listener.Prefixes.Add ("http://127.0.0.1:" + port + "/");
			listener.Start ();
			// Requests are served one at a time on this thread; GetContext throws once the test's
			// using stops the listener, which ends the loop, and IsBackground keeps the thread
			// from holding the process open.
			new Thread (() => {
				while (listener.IsListening) {
					HttpListenerContext ctx;
					try { ctx = listener.GetContext (); } catch { return; }
					var parts = Uri.UnescapeDataString (ctx.Request.Url.AbsolutePath.Split ('/') [1]).Split ('~');
					string body = parts [0] == "ok" ? "{\"Token\":\"abc\",\"Stores\":[]}" : parts.Length > 1 ? parts [1] : "";
					ctx.Response.StatusCode = parts [0] == "ok" ? 200 : int.Parse (parts [0].Substring (1));
					var bytes = Encoding.UTF8.GetBytes (body);
					ctx.Response.OutputStream.Write (bytes, 0, bytes.Length);
					ctx.Response.Close ();
				}
			}) { IsBackground = true }.Start ();
			return listener;
		}

		static APICalls Api (string endPoint)
		{
			// Cleared in finally even when the constructor throws, so no later Api call inherits
			// this endpoint.
			Environment.SetEnvironmentVariable ("FC_API_URL", endPoint);
			try { return new APICalls (); } finally { Environment.SetEnvironmentVariable ("FC_API_URL", null); }
		}

		[Fact]
		public void ApiErrorsBecomeStatusAndMessage ()
		{
			int port = FreePort ();
			using var listener = Serve (port);
			string root = "http://127.0.0.1:" + port;

			// An error with a body gives that body as ErrorMsg and a null payload; without a body
			// each status has the library's own text: 401 Unauthorized!, 404 Not Found!, 500
			// Connection error!.
			var res = Api (root + "/s401~Sessione%20scaduta").GetCustomersGroup (1);
			Assert.Equal (HttpStatusCode.Unauthorized, res.HttpStatusCode);
			Assert.Equal ("Sessione scaduta", res.ErrorMsg);
			Assert.Null (res.CustomersGroup);
			Assert.Equal ("Unauthorized!", Api (root + "/s401").GetCustomersGroup (1).ErrorMsg);
			res = Api (root + "/s404").GetCustomersGroup (1);
			Assert.Equal ((HttpStatusCode.NotFound, "Not Found!"), (res.HttpStatusCode, res.ErrorMsg));
			res = Api (root + "/s500").GetCustomersGroup (1);
			Assert.Equal ((HttpStatusCode.InternalServerError, "Connection error!"), (res.HttpStatusCode, res.ErrorMsg));
			// A 500 with a body uses the body here too, on a different call.
			Assert.Equal ("Errore interno", Api (root + "/s500~Errore%20interno").GetProducts ().ErrorMsg);

			// Wrong credentials answer 401, which login turns into 400, so it is no expired session.
			var api = Api (root + "/s401~Credenziali%20errate");
			// Login turns the 401 into 400 with the server's message and leaves the API logged
			// out; the customer and Facebook logins also give 400.
			var login = api.LoginRequest ("op", "x");
			Assert.Equal ((HttpStatusCode.BadRequest, "Credenziali errate"), (login.HttpStatusCode, login.ErrorMsg));
			Assert.False (api.Logged ());
			Assert.Equal (HttpStatusCode.BadRequest, api.CustomerLoginRequest ("c", "x", 0).HttpStatusCode);
			Assert.Equal (HttpStatusCode.BadRequest, api.FaceBookLoginRequest (new FaceBookData ("m@example.com", "M", "R", "", "", false)).HttpStatusCode);

			api = Api (root + "/ok");
			// A 200 login gives an empty message, marks the API logged and stores the token;
			// logging in again keeps the token abc.
			Assert.Equal ("", api.LoginRequest ("op", "pw").ErrorMsg);
			Assert.True (api.Logged ());
			Assert.Equal ("abc", api.CurrentToken);
			api.LoginRequest ("op", "pw");
			Assert.Equal ("abc", api.CurrentToken);

			// A second free port has no listener, so the call gets no answer and reports 500 with
			// the connection message and null Elems.
			var down = Api ("http://127.0.0.1:" + FreePort ()).GetCustomerRewards (1);
			Assert.Equal ((HttpStatusCode.InternalServerError, "Errore nella connessione al server!"), (down.HttpStatusCode, down.ErrorMsg));
			Assert.Null (down.Elems);
		}

		[Fact]
		public void CustomerFilterUsesAnyTextField ()
		{
			// A new filter has no text field set, and a null LastName still means no filter;
			// setting any one text field, here CardCode_Name, turns filtering on.
			var filter = new CustomerFilter ();
			Assert.False (filter.UseFilters ());
			filter.LastName = null;
			Assert.False (filter.UseFilters ());
			filter.CardCode_Name = "123";
			Assert.True (filter.UseFilters ());
		}

		[Fact]
		public void WhiteLabelAndCircuitFollowResellerAndFlags ()
		{
			// IsWhiteLabel holds with reseller 4, or with reseller -1 and Flags 3 but not Flags 1,
			// so the bit worth 2 decides it.
			var gd = new GlobalData (new Utils ());
			Assert.False (gd.IsWhiteLabel);
			gd.ResellerID = 4;
			Assert.True (gd.IsWhiteLabel);
			gd.ResellerID = -1;
			gd.Flags = 1;
			Assert.False (gd.IsWhiteLabel);
			gd.Flags = 3;
			Assert.True (gd.IsWhiteLabel);

			// On the customer side BAResellerID 2 gives white label without a circuit, while
			// BAFlags 2 gives both.
			var cgd = new CustomerGlobalData (new CustomerUtils ());
			Assert.False (cgd.IsWhiteLabel || cgd.IsActiveACircuit);
			cgd.CustomerLoginResult = new CustomerLoginResult { BAResellerID = 2 };
			Assert.True (cgd.IsWhiteLabel);
			Assert.False (cgd.IsActiveACircuit);
			cgd.CustomerLoginResult = new CustomerLoginResult { BAFlags = 2 };
			Assert.True (cgd.IsWhiteLabel && cgd.IsActiveACircuit);
		}

		[Fact]
		public void RewardDescriptionAndAvailabilityFollowModeAndStock ()
		{
			// The it-IT culture formats 2.5 as "2,50 €". Point mode shows the points without
			// contribution, 80; PointsWithClaime shows 50 plus the contribution; Both joins the
			// two with " / ".
			CultureInfo.CurrentCulture = new CultureInfo ("it-IT");
			var reward = new Reward { PointsWithContribuition = 50, PointsWithoutContribuition = 80, Contribuition = 2.5m,
				Product = new Product { ProductType = (int)ProductsType.Product, AvailableProducts = 0 } };
			reward.ClaimingMode = (int)ClaimingModeType.Point;
			Assert.Equal ("80", reward.GetPointsDescription ());
			reward.ClaimingMode = (int)ClaimingModeType.PointsWithClaime;
			Assert.Equal ("50 + 2,50 €", reward.GetPointsDescription ());
			reward.ClaimingMode = (int)ClaimingModeType.Both;
			Assert.Equal ("80 / 50 + 2,50 €", reward.GetPointsDescription ());

			// A product with stock 0 or null is unavailable and stock 3 makes it available, while
			// a service is available even at 0.
			Assert.False (reward.Available);
			reward.Product.AvailableProducts = null;
			Assert.False (reward.Available);
			reward.Product.AvailableProducts = 3;
			Assert.True (reward.Available);
			reward.Product = new Product { ProductType = (int)ProductsType.Service, AvailableProducts = 0 };
			Assert.True (reward.Available);
		}

		[Fact]
		public void MacAccountHasTheAddressAsUserAndPassword ()
		{
			// Equal user and password in dash-separated pair form make a MAC account; a different
			// password, or equal strings with the dashes out of place, do not.
			Assert.True (new CustomerAccount ("00-1A-2B-3C-4D-5E", "00-1A-2B-3C-4D-5E", 1).IsMAC ());
			Assert.False (new CustomerAccount ("00-1A-2B-3C-4D-5E", "secret", 1).IsMAC ());
			Assert.False (new CustomerAccount ("001A-2B-3C-4D-5E-", "001A-2B-3C-4D-5E-", 1).IsMAC ());
		}

		[Fact]
		public void EncDecRoundTrips ()
		{
			// The cipher text differs from the plain text, a wrong key makes Decrypt throw, and
			// byte arrays with 0 and 255 round-trip as well.
			string cipher = EncDec.Encrypt ("mario.rossi", "chiave");
			Assert.NotEqual ("mario.rossi", cipher);
			Assert.Equal ("mario.rossi", EncDec.Decrypt (cipher, "chiave"));
			Assert.ThrowsAny<Exception> (() => EncDec.Decrypt (cipher, "altra"));

			var bytes = new byte [] { 0, 1, 2, 250, 255 };
			Assert.Equal (bytes, EncDec.Decrypt (EncDec.Encrypt (bytes, "chiave"), "chiave"));

			// Ten thousand bytes from a seeded Random give the same data on every run; the
			// encrypted file must differ from them and the decrypted one must match.
			string dir = Directory.CreateTempSubdirectory ().FullName;
			var data = new byte [10000];
			new Random (1).NextBytes (data);
			File.WriteAllBytes (Path.Combine (dir, "in"), data);
			EncDec.Encrypt (Path.Combine (dir, "in"), Path.Combine (dir, "enc"), "chiave");
			EncDec.Decrypt (Path.Combine (dir, "enc"), Path.Combine (dir, "out"), "chiave");
			Assert.NotEqual (data, File.ReadAllBytes (Path.Combine (dir, "enc")));
			Assert.Equal (data, File.ReadAllBytes (Path.Combine (dir, "out")));

			// A shorter file written over the same output files leaves nothing of the longer one.
			File.WriteAllBytes (Path.Combine (dir, "in"), bytes);
			EncDec.Encrypt (Path.Combine (dir, "in"), Path.Combine (dir, "enc"), "chiave");
			EncDec.Decrypt (Path.Combine (dir, "enc"), Path.Combine (dir, "out"), "chiave");
			Assert.Equal (bytes, File.ReadAllBytes (Path.Combine (dir, "out")));

			// A wrong password fails and leaves both files free.
			Assert.ThrowsAny<Exception> (() => EncDec.Decrypt (Path.Combine (dir, "enc"), Path.Combine (dir, "out"), "altra"));
			// Opening with FileShare.None throws while any other handle on the file is still open.
			foreach (string f in new [] { "enc", "out" })
				new FileStream (Path.Combine (dir, f), FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose ();
		}
	}
}
