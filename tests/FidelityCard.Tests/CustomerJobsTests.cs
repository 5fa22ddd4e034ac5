/*
 * Runs the library's customer jobs, account store and utilities against an ApiServer on a free
 * loopback port, the way a customer app would. The constructor points the FC_ variables at that
 * server and XDG_DATA_HOME at a folder that does not exist yet, then Restart builds the library
 * objects as an app start does. The fake UI turns each hook into a string event, and Take waits
 * for the first event with a given prefix and removes it. The fake runner adds "done" after each
 * callback and counts progress displays that are opened and closed. Anything that survives Restart
 * comes only from what AccountManager saved.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FidelityCardApi;
using FidelityCardMobileLibrary;
using FidelityCardMobileLibrary.API;
using FidelityCardMobileLibrary.Jobs;
using FidelityCardMobileLibrary.Models;
using FidelityCardMobileLibrary.UI;
using Microsoft.AspNetCore.Builder;
using Xunit;

namespace FidelityCard.Tests
{
	// The library's customer-side jobs as a customer app runs them, against the API stand-in.
	public class CustomerJobsTests : IDisposable
	{
		// The caller's part: each hook records what the library asked for.
		class UI : CustomerUserInterface
		{
			/// <summary>
			/// Set by Restart; StartCustomerActivity stores each login result here.
			/// </summary>
			public CustomerGlobalData Data;
			public readonly List<string> Seen = new List<string> ();
			/// <summary>
			/// Events come from library threads while Take polls, so every access to Seen is
			/// locked.
			/// </summary>
			public void Add (string s) { lock (Seen) Seen.Add (s); }

			// Waits for the first event that starts with prefix, and takes it.
			public string Take (string prefix)
			{
				string s = null;
				// Polls for up to 20 s. Removing the match means a later Take with the same prefix
				// waits for a new event; the message names the prefix on failure.
				Assert.True (SpinWait.SpinUntil (() => { lock (Seen) { s = Seen.Find (x => x.StartsWith (prefix)); return s != null && Seen.Remove (s); } }, 20000), "atteso: " + prefix);
				return s;
			}

			/// <summary>
			/// Returns the enum name, so tests compare texts such as "NoInternetConnection".
			/// </summary>
			public override string Translate (Msg msg) => msg.ToString ();
			/// <summary>
			/// onClose runs at once, as if the user had closed the message.
			/// </summary>
			public override void ShowMessage (string msg, Action onClose = null) { Add ("msg " + msg); onClose?.Invoke (); }
			public override void StartCustomerActivity (CustomerLoginResult result) { Data.CustomerLoginResult = result; Add ("start"); }
			public override void GoBackToLoginScreen () => Add ("login");
			public override void UpdateBalance () => Add ("balance");
			public override void ShowWebPageInApp (string url) => Add ("page " + url);
			/// <summary>
			/// The result is cast to CommonAPIResult to record its error message.
			/// </summary>
			public override void UnauthorizedApiCall<T> (T result) => Add ("401 " + (result as CommonAPIResult).ErrorMsg);
		}

		/// <summary>
		/// Sends the operator jobs' messages and 401s to the customer UI, so they land in the same
		/// Seen list.
		/// </summary>
		class OperatorUI : UserInterface
		{
			public UI To;
			public override void ShowMessage (string msg, Action onClose = null) => To.ShowMessage (msg, onClose);
			public override void UnauthorizedApiCall<T> (T result) => To.UnauthorizedApiCall (result);
		}

		class Runner : APIRunner
		{
			/// <summary>
			/// Shown counts every progress start. Open goes up on show and down on cancel, so 0
			/// means each progress was closed.
			/// </summary>
			public int Shown, Open;
			public Runner (BaseUserInterface ui) : base (ui) { }
			public override void ShowProgress (string title = "") { Interlocked.Increment (ref Shown); Interlocked.Increment (ref Open); }
			public override void CancelProgress () => Interlocked.Decrement (ref Open);
			/// <summary>
			/// "done" is added after the callback returns, so Take("done") marks the end of a job.
			/// </summary>
			public override void CallCallBack<T> (Action<T> callback, T result) { callback (result); (ui as UI).Add ("done"); }
		}

		class NetUtils : CustomerUtils
		{
			/// <summary>
			/// Switched off to simulate a device with no network.
			/// </summary>
			public bool Net = true;
			public override bool IsNetworkAvailable () => Net;
		}

		/// <summary>
		/// Port 0 lets the system choose a free port; Urls.First gives the real address.
		/// </summary>
		readonly WebApplication app = ApiServer.Start ("http://127.0.0.1:0");
		UI ui;
		Runner runner;
		APICalls api;
		NetUtils utils;
		CustomerGlobalData data;
		AccountManager accounts;
		CustomerJobs jobs;
		/// <summary>
		/// The login result last stored by StartCustomerActivity, or set directly by a test.
		/// </summary>
		CustomerLoginResult Logged => data.CustomerLoginResult;
		const string WrongLogin = "msg Nome utente o password non validi.";

		public CustomerJobsTests ()
		{
			string url = app.Urls.First ();
			Environment.SetEnvironmentVariable ("FC_API_URL", url + "/v1");
			Environment.SetEnvironmentVariable ("FC_APP_URL", url);
			Environment.SetEnvironmentVariable ("FC_COOVA_URL", url);
			// A data folder that does not exist yet: the library has it created.
			Environment.SetEnvironmentVariable ("XDG_DATA_HOME", Path.Combine (Directory.CreateTempSubdirectory ().FullName, "new"));
			Restart ();
		}

		public void Dispose ()
		{
			// XDG_DATA_HOME is left set; only the FC_ variables are cleared.
			app.StopAsync ().Wait ();
			foreach (string name in new [] { "FC_API_URL", "FC_APP_URL", "FC_COOVA_URL" })
				Environment.SetEnvironmentVariable (name, null);
		}

		// The customer app starts: its classes are created and the stored accounts loaded.
		void Restart ()
		{
			// Creates every object anew and loads the stored accounts, as a fresh app start would.
			ui = new UI ();
			utils = new NetUtils { UI = ui };
			data = ui.Data = new CustomerGlobalData (utils);
			accounts = new AccountManager { UI = ui };
			accounts.Load ();
			api = new APICalls ();
			runner = new Runner (ui);
			jobs = new CustomerJobs (ui, runner, api, data, utils, accounts);
		}

		void Login (string user, string password, int baid, bool noCardDownload = true)
		{
			// Waits for the customer screen and then for the end of the job's callback.
			jobs.DoCustomerLogin (new CustomerAccount (user, password, baid), true, noCardDownload, r => ui.Add ("ambiguous"));
			ui.Take ("start");
			ui.Take ("done");
		}

		/// <summary>
		/// Passes SetResult as the job's callback, waits up to 20 s and converts the result list to
		/// T.
		/// </summary>
		static List<T> Got<T> (Action<Action<APIElemsResult>> job)
		{
			var got = new TaskCompletionSource<APIElemsResult> ();
			job (got.SetResult);
			Assert.True (got.Task.Wait (20000));
			return got.Task.Result.ToList<T> ();
		}

		[Fact]
		public void CustomerLogin ()
		{
			// Business 0 leaves the choice open; this login exists at two businesses.
			var both = new CustomerAccount ("anna", "anna123", 0);
			utils.Net = false;
			// With no network a message is shown and no progress starts, so Shown stays 0.
			jobs.DoCustomerLogin (both, false, false, null);
			Assert.Equal (("msg NoInternetConnection", 0), (ui.Take ("msg"), runner.Shown));
			utils.Net = true;

			// One login at two businesses: the caller is asked for the business, also when it handles failures.
			jobs.DoCustomerLogin (both, false, false, r => ui.Add ("ambiguous " + r.CustomersFound));
			// The ambiguity callback receives the number of matches, here 2.
			Assert.Equal ("ambiguous 2", ui.Take ("ambiguous"));
			ui.Take ("done");
			// With a failure callback given as well, ambiguity still goes to the ambiguity
			// callback. The empty Seen shows that no fail or message came.
			jobs.DoCustomerLogin (both, false, false, r => ui.Add ("ambiguous"), r => ui.Add ("fail"));
			Assert.Equal ("ambiguous", ui.Take ("ambiguous"));
			ui.Take ("done");
			Assert.Empty (ui.Seen);

			var wrong = new CustomerAccount ("anna", "x", 1);
			// With a failure callback the failure goes there with BadRequest; without one it
			// becomes a message. No account is saved after either failure.
			jobs.DoCustomerLogin (wrong, false, false, null, r => ui.Add ("fail " + r.HttpStatusCode));
			Assert.Equal ("fail BadRequest", ui.Take ("fail"));
			jobs.DoCustomerLogin (wrong, false, false, null);
			Assert.Equal (WrongLogin, ui.Take ("msg"));
			Assert.Empty (accounts.Accounts);

			// Passing false for noCardDownload downloads business 1's card image. The login result
			// keeps the token that APICalls now uses.
			Login ("anna", "anna123", 1, false);
			Assert.Equal ((4, api.CurrentToken, true), (Logged.Customer.CustomerID, Logged.Token, File.Exists (utils.CardImageFilename (1))));
			// The same user at business 2 is another customer, and with the download skipped there
			// is no card file.
			Login ("anna", "anna123", 2);
			Assert.Equal ((6, false), (Logged.Customer.CustomerID, File.Exists (utils.CardImageFilename (2))));
		}

		[Fact]
		public void ReLoginBeforeACall ()
		{
			// After Restart there is no login in memory. The first call logs in again from the
			// stored account before it runs the action.
			Login ("marco", "marco123", 1);
			Restart ();
			jobs.CheckReLoginAndExec (() => ui.Add ("exec"));
			ui.Take ("exec");
			Assert.Equal ((5, api.CurrentToken), (Logged.Customer.CustomerID, Logged.Token));
			// The second call runs at once: Shown stays at 1, with no second login.
			jobs.CheckReLoginAndExec (() => ui.Add ("exec"));
			Assert.Equal (("exec", 1), (ui.Take ("exec"), runner.Shown));

			// A wrong stored password makes the re-login fail. Instead of the action come a
			// message, a return to the login screen and the end of the job, and nothing else.
			accounts.GetCurrentAccount ().Password = "cambiata";
			accounts.Save ();
			Restart ();
			jobs.CheckReLoginAndExec (() => ui.Add ("exec"));
			Assert.Equal (WrongLogin, ui.Take ("msg"));
			ui.Take ("login");
			ui.Take ("done");
			Assert.Empty (ui.Seen);
		}

		[Fact]
		public void CustomerListsDirectAndByCallback ()
		{
			SynchronizationContext.SetSynchronizationContext (null);
			Login ("anna", "anna123", 1);
			// Runs the direct form and the callback form of the three list jobs; each job ends
			// with one balance update.
			foreach (var form in new [] { new Action<bool> [] { jobs.DoGetCustomerRewards, jobs.DoGetCustomerSubscriptions, jobs.DoGetCustomerRepeatPurchases },
				new Action<bool> [] { jobs.DoGetCustomerRewardsCB, jobs.DoGetCustomerSubscriptionsCB, jobs.DoGetCustomerRepeatPurchasesCB } }) {
				// The login result is restored after Init, so each form fills its lists from a
				// reset state.
				data.Init ();
				data.CustomerLoginResult = accounts.GetCurrentAccount ().LoginResult;
				foreach (Action<bool> job in form) {
					job (false);
					ui.Take ("balance");
				}
				// 4 rewards, 10 available products in the subscription and 2 consumed in the
				// repeat purchase; Open 0 means every progress was closed.
				Assert.Equal ((4, 10, 2, 0), (data.CurrentCustomerRewards.Count, data.CurrentCustomerSubscriptions.Single ().AvailableProducts,
					data.CurrentCustomerRepeatPurchases.Single ().ProductsConsumed, runner.Open));
			}

			// An expired session reaches the caller in the callback form too.
			api.CurrentToken = "scaduto";
			jobs.DoGetCustomerRewardsCB (true);
			// The 401 reaches UnauthorizedApiCall with the server's expired-session message.
			Assert.StartsWith ("401 Sessione scaduta", ui.Take ("401"));
		}

		[Fact]
		public void RetireOrBookAReward ()
		{
			Login ("anna", "anna123", 1);
			// Retiring reward 2 with a contribution costs 50 points and 2,50 €.
			jobs.DoRetire_Book_Reward (2, true, false);
			Assert.Equal ("msg Premio \"Tazza con contributo\" ritirato: scalati 50 punti, contributo di 2,50 €.", ui.Take ("msg"));
			// Reward 4 cannot be retired, and the points stay at 250 after the first step.
			jobs.DoRetire_Book_Reward (4, true, true);
			Assert.StartsWith ("msg Il premio \"Borraccia\" non è disponibile", ui.Take ("msg"));
			Assert.Equal (250, Logged.Customer.Points);
			// Booking reward 4 costs 100 points instead: 250 − 100 = 150.
			jobs.DoRetire_Book_Reward (4, false, true);
			Assert.Equal ("msg Premio \"Borraccia\" prenotato: scalati 100 punti.", ui.Take ("msg"));
			Assert.Equal (150, Logged.Customer.Points);
		}

		[Fact]
		public void MovementsInAPeriod ()
		{
			Login ("anna", "anna123", 1);
			// The default filter gives 3 movements; the last 30 days give 2.
			Assert.Equal (3, Got<CustomerMoviment> (done => jobs.DoGetCustomerMoviments (new PeriodFilterModel (), false, done)).Count);
			var month = Got<CustomerMoviment> (done => jobs.DoGetCustomerMoviments (new PeriodFilterModel { PeriodType = (int)StatisticPeriodTypes.Last30Days }, true, done));
			Assert.Equal (new [] { "Caricamento punti", "Ricarica credito" }, month.Select (m => m.OperationTypeDescription));
			// Two progress displays in all, both closed.
			Assert.Equal ((2, 0), (runner.Shown, runner.Open));
		}

		[Fact]
		public void CatalogueAndItsImages ()
		{
			Login ("marco", "marco123", 1);
			// Images are downloaded only for rewards whose ImageID is above 0; the check below
			// covers both cases.
			data.CurrentCatalogue = Got<Reward> (done => jobs.DoGetRewards (false, done));
			Assert.Equal (5, data.CurrentCatalogue.Count);
			jobs.DoDownloadCatalogueImages ();
			foreach (Reward r in data.CurrentCatalogue)
				Assert.Equal (r.Product.ImageID > 0, File.Exists (utils.ImageIDFilename (r.Product.ImageID)));
		}

		[Fact]
		public void StoresDistancesAndMap ()
		{
			// An Italian culture checks that coordinates in the web parameters keep a decimal
			// point, not a comma.
			CultureInfo.CurrentCulture = new CultureInfo ("it-IT");
			Login ("anna", "anna123", 1);
			// The text search finds one store.
			Assert.Equal ("Bar Centrale Monza", Assert.Single (Got<Store> (done => jobs.DoGetStores (false, "monza", done))).StoreName);
			var stores = data.CurrentStores = Got<Store> (done => jobs.DoGetStores (true, "", done));
			// The position matches the first store, so its distance rounds to 0. The second is 2,6
			// away, and a store without coordinates gets null.
			data.CurrentGeoPosition = new GeoPosition (45.4642, 9.19);
			jobs.UpdateStoresDistance ();
			Assert.Equal ((0, 2.6, null), (Math.Round (stores [0].Distance.Value, 1), Math.Round (stores [1].Distance.Value, 1), stores [2].Distance));
			// A millimetre away is no distance, not NaN.
			Assert.Equal (0, Math.Round (Geo.Distance (45.4642, 9.19, 45.46420001, 9.19), 3));
			// Only stores with coordinates appear, as name, latitude and longitude.
			Assert.Equal ("['Bar Centrale Duomo',45.4642,9.19],['Bar Centrale Stazione',45.4859,9.2038]", jobs.GetStoresWebParameters ());

			// Names are escaped for the page's script and markup; a store without coordinates is left out.
			data.CurrentStores = new List<Store> { new Store { StoreName = "Bar d'Oro <b>", Latitude = 45.5, Longitude = 9.25 }, new Store () };
			Assert.Equal (@"['Bar d\u0027Oro \u003cb\u003e',45.5,9.25]", jobs.GetStoresWebParameters ());
			// A single store gives the same form as the list.
			Assert.Equal (jobs.GetStoresWebParameters (), jobs.GetSingleStoreWebParameters (data.CurrentStores [0]));
		}

		[Fact]
		public void ChangePassword ()
		{
			Login ("anna", "anna123", 1);
			// The two new passwords differ, so a message comes before any call, and Shown stays at
			// the login's 1.
			jobs.DoCustomerChangePassword ("anna123", "nuova123", "nuova124", () => ui.Add ("changed"));
			Assert.Equal (("msg PassworDoesntMatch", 1), (ui.Take ("msg"), runner.Shown));
			// A wrong current password is rejected with the server's message.
			jobs.DoCustomerChangePassword ("sbagliata", "nuova123", "nuova123", () => ui.Add ("changed"));
			Assert.Equal ("msg La password attuale non è corretta.", ui.Take ("msg"));
			jobs.DoCustomerChangePassword ("anna123", "nuova123", "nuova123", () => ui.Add ("changed"));
			ui.Take ("changed");
			// The new password also logs in the same user at business 2, as customer 6.
			Assert.Equal (6, api.CustomerLoginRequest ("anna", "nuova123", 2).Customer.CustomerID);
		}

		[Fact]
		public void UpdateTheCustomer ()
		{
			Login ("marco", "marco123", 1);
			// The update is saved, but the server keeps its own points: 10, not 999.
			jobs.DoUpdateCustomer (new Customer (Logged.Customer) { City = "Bergamo", Points = 999 }, r => ui.Add ("saved"));
			ui.Take ("saved");
			// An empty first name is refused with a message, and the earlier city stays.
			jobs.DoUpdateCustomer (new Customer (Logged.Customer) { FirstName = "" }, r => ui.Add ("saved"));
			Assert.StartsWith ("msg Codice della card, nome e cognome", ui.Take ("msg"));
			var customer = api.CustomerLoginRequest ("marco", "marco123", 1).Customer;
			Assert.Equal (("Bergamo", 10m), (customer.City, customer.Points));
		}

		[Fact]
		public void WhenTheCardAppears ()
		{
			Login ("anna", "anna123", 1);
			var login = Logged;
			string page = "page https://www.example.com/oro";
			// The first appearance shows the welcome message and then the page, and clears
			// SuccessMsg.
			jobs.DoActionOnCardAppears ();
			Assert.Equal (new [] { "msg Benvenuto, Anna!", page }, ui.Seen);
			Assert.Equal ("", login.SuccessMsg);

			// Each row holds the page mode, the customer flags, the network state and whether the
			// page opens. Bit 8 marks a page already shown, so OnFirstLogin skips it and Always
			// ignores it; with no network nothing opens.
			foreach (var (mode, flags, net, shown) in new [] { (ShowWebPageMode.Never, 0, true, false), (ShowWebPageMode.OnFirstLogin, 0, true, true),
				(ShowWebPageMode.OnFirstLogin, 8, true, false), (ShowWebPageMode.Always, 8, true, true), (ShowWebPageMode.Always, 0, false, false) }) {
				ui.Seen.Clear ();
				(login.CustomersGroup.ShowWebPage, login.Customer.Flags, login.SuccessMsg, utils.Net) = ((int)mode, flags, "Ciao", net);
				jobs.DoActionOnCardAppears ();
				Assert.Equal (shown ? new [] { "msg Ciao", page } : new [] { "msg Ciao" }, ui.Seen);
				// Bit 8 is set only when the page was shown; otherwise the flags stay as they
				// were.
				Assert.Equal (shown ? 8 : flags, login.Customer.Flags & 8);
			}

			// Without a message the page opens a moment later, once for two appearances; the flag stays saved.
			utils.Net = true;
			jobs.DoActionOnCardAppears ();
			jobs.DoActionOnCardAppears ();
			Assert.Equal (page, ui.Take ("page"));
			// Waits past the delay to check that the second appearance opened no second page.
			Thread.Sleep (3000);
			Assert.DoesNotContain (page, ui.Seen);
			Restart ();
			// The bit reaches the stored account and is still there after Restart.
			Assert.Equal (8, accounts.GetCurrentAccount ().LoginResult.Customer.Flags & (int)CustomerFlags.AlreadyShowedWebPage);
		}

		[Fact]
		public void AccountsSavedByLoginComeBackAfterARestart ()
		{
			Login ("anna", "anna123", 1);
			Login ("marco", "marco123", 1);
			Login ("anna", "anna123", 2);
			// An account logged in again becomes the current one.
			Login ("marco", "marco123", 1);
			Restart ();
			var current = accounts.GetCurrentAccount ();
			// Accounts keep the order of their first login; logging in again does not move them.
			Assert.Equal (new [] { 4, 5, 6 }, accounts.Accounts.Select (a => a.LoginResult.Customer.CustomerID));
			Assert.Equal (("marco123", 5, true), (current.Password, current.LoginResult.Customer.CustomerID, accounts.CanAutoLogin ()));
			// The stored file of the second account does not hold its password in plain text.
			Assert.DoesNotContain ("marco123", File.ReadAllText (Path.Combine (Environment.GetEnvironmentVariable ("XDG_DATA_HOME"), "account1.json")));

			// Deleting an account stored before the current one keeps the current one.
			accounts.DeleteCustomerAccount (0);
			Restart ();
			// Index 0 is gone after the restart, and the current account is still the same
			// customer.
			Assert.Equal (new [] { 5, 6 }, accounts.Accounts.Select (a => a.LoginResult.Customer.CustomerID));
			Assert.Equal (5, accounts.GetCurrentAccount ().LoginResult.Customer.CustomerID);
		}

		[Fact]
		public void ImagesAndTheHotspotsMacAddress ()
		{
			SynchronizationContext.SetSynchronizationContext (null);
			var card = new ManualResetEventSlim ();
			// The card download for business 2 reports back through its callback; both images go
			// to their ID files.
			utils.DoDownloadCard ((s, e) => card.Set (), 2);
			utils.DoDownloadImageID (5, false);
			utils.DoDownloadImageID (3, true);
			Assert.True (card.Wait (20000) && File.Exists (utils.CardImageFilename (2)) && File.Exists (utils.ImageIDFilename (5)) && File.Exists (utils.ImageIDFilename (3)));

			// On the hotspot the customer logs in with the device's MAC address.
			string mac = utils.GetMacFromCoova ();
			// The MAC address serves as both user and password and logs in customer 3.
			Login (mac, mac, 1);
			Assert.Equal (3, Logged.Customer.CustomerID);
			// When the hotspot address cannot be reached, the MAC comes back as "".
			Environment.SetEnvironmentVariable ("FC_COOVA_URL", "http://127.0.0.1:1");
			Assert.Equal ("", utils.GetMacFromCoova ());
		}

		[Fact]
		public void FacebookLoginItemsByIdProductsAndGroups ()
		{
			Login ("anna", "anna123", 1);
			// The by-ID calls return "" as their error text and fill the out value.
			Assert.Equal (("", 10), (api.GetCustomerSubscriptionByID (3, out var cs), cs.AvailableProducts));
			Assert.Equal (("", 2), (api.GetCustomerRepeatPurchasByID (3, out var crp), crp.ProductsConsumed));
			var fb = api.FaceBookLoginRequest (new FaceBookData ("mario.rossi@example.com", "Mario", "Rossi", "Milano", "", false));
			// The login returns business administrator 1, and its token becomes the current one.
			Assert.Equal ((1, fb.Token), (fb.BussinesAdministratorID, api.CurrentToken));

			// Operator jobs share this runner and APICalls; their events reach the customer UI.
			var ops = new Jobs (new OperatorUI { To = ui }, runner, api, new GlobalData (new Utils ()), new Utils ());
			ops.DoGetProducts (false);
			ops.DoGetGroups (false);
			// Waits until every progress the two calls opened is closed.
			Assert.True (SpinWait.SpinUntil (() => runner.Open == 0, 20000));
			api.CurrentToken = "scaduto";
			ops.DoGetGroups (true);
			Assert.StartsWith ("401", ui.Take ("401"));
			// Three progress displays in all, and no event is left unread.
			Assert.Equal ((3, 0), (runner.Shown, ui.Seen.Count));
		}
	}
}
