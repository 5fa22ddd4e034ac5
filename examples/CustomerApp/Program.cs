/*
 * Logs a customer in through the library's CustomerJobs, then prints to the console the card,
 * balance, rewards, subscriptions, repeat purchases, 30-day movements and stores by distance.
 * ConsoleUI stands in for the app's screens by printing and setting Done. ConsoleRunner prints
 * progress and calls callbacks directly on the calling thread. Each step goes through Run, which
 * waits until Done is set, either by a UI method or by the step's own callback. Login must come
 * first, since every later step reads data.CustomerLoginResult, which
 * ConsoleUI.StartCustomerActivity stores.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using FidelityCardMobileLibrary;
using FidelityCardMobileLibrary.API;
using FidelityCardMobileLibrary.Jobs;
using FidelityCardMobileLibrary.Models;
using FidelityCardMobileLibrary.UI;

namespace CustomerApp
{
	/// <summary>
	/// The screens of a customer app, as console lines. Done is set by every answer the program
	/// waits for.
	/// </summary>
	class ConsoleUI : CustomerUserInterface
	{
		/// <summary>
		/// Must be set before any job runs, because StartCustomerActivity writes the login result
		/// into it; Main assigns it right after building the jobs.
		/// </summary>
		public CustomerGlobalData Data;
		public readonly ManualResetEventSlim Done = new ManualResetEventSlim ();

		public override string Translate (Msg msg)
		{
			switch (msg) {
			case Msg.AccessInProgress: return "Accesso in corso...";
			case Msg.NoInternetConnection: return "Nessuna connessione a internet!";
			// Every Msg value not listed above falls through to the mismatched-passwords text.
			default: return "Le password non coincidono!";
			}
		}

		public override void ShowMessage (string msg, Action onClose = null)
		{
			Console.WriteLine ("[messaggio] " + msg);
			// The close callback runs at once, since a console has nothing to close, and it runs
			// before Done is set.
			onClose?.Invoke ();
			Done.Set ();
		}

		public override void StartCustomerActivity (CustomerLoginResult result)
		{
			Data.CustomerLoginResult = result;
			Done.Set ();
		}

		public override void GoBackToLoginScreen ()
		{
			Console.WriteLine ("[login] Accedi di nuovo con nome utente e password.");
			Done.Set ();
		}

		public override void UpdateBalance ()
		{
			Done.Set ();
		}

		/// <summary>
		/// Does not set Done, so a step whose only answer is a web page makes Run wait the full 30
		/// seconds.
		/// </summary>
		public override void ShowWebPageInApp (string url)
		{
			Console.WriteLine ("[pagina web] " + url);
		}

		public override void UnauthorizedApiCall<T> (T result)
		{
			Console.WriteLine ("[sessione scaduta] " + (result as CommonAPIResult).ErrorMsg);
			Done.Set ();
		}
	}

	class ConsoleRunner : APIRunner
	{
		public ConsoleRunner (BaseUserInterface ui) : base (ui) { }
		public override void ShowProgress (string title = "") { Console.WriteLine ("... " + title); }
		public override void CancelProgress () { }
		/// <summary>
		/// Callbacks run straight away on the thread that delivers the result; there is no UI
		/// thread to switch to.
		/// </summary>
		public override void CallCallBack<T> (Action<T> callback, T result) { callback (result); }
	}

	class Program
	{
		static ConsoleUI ui = new ConsoleUI ();

		/// <summary>
		/// Returns false if Done is not set within 30 seconds. Main ignores that result, so after a
		/// timeout the next lines print whatever data holds.
		/// </summary>
		static bool Run (Action job)
		{
			// Reset comes first, or a Set left over from the previous step would make Wait return
			// at once.
			ui.Done.Reset ();
			job ();
			return ui.Done.Wait (TimeSpan.FromSeconds (30));
		}

		/// <summary>
		/// CustomerApp USERNAME PASSWORD [BAID] logs in; with no arguments the stored account logs in again.
		/// </summary>
		static int Main (string[] args)
		{
			// Italian culture for this thread and for new ones, so {1:C2} prints 12.5 as 12,50 €
			// and dates come out as day/month/year.
			CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = new CultureInfo ("it-IT");
			var utils = new CustomerUtils { UI = ui };
			var data = new CustomerGlobalData (utils);
			var accounts = new AccountManager { UI = ui };
			var jobs = new CustomerJobs (ui, new ConsoleRunner (ui), new APICalls (), data, utils, accounts);
			ui.Data = data;
			accounts.Load ();

			if (args.Length >= 2) {
				// A third argument is the BAID, parsed with int.Parse, so non-numeric text throws;
				// without it, 0 is passed.
				var account = new CustomerAccount (args [0], args [1], args.Length > 2 ? int.Parse (args [2]) : 0);
				Run (() => jobs.DoCustomerLogin (account, true, false, r => {
					// Called when the customer belongs to several businesses. Setting Done ends
					// the wait, and unless a login result was stored, Main then returns 1.
					Console.WriteLine ("[login] Il cliente è presente in " + r.CustomersFound + " attività: indica il BAID.");
					ui.Done.Set ();
				}));
			} else
				Run (() => jobs.CheckReLoginAndExec (() => ui.Done.Set ()));
			// Exit code 1 when no login result was stored or the login is not marked as performed,
			// for instance after a 30-second timeout.
			if (data.CustomerLoginResult == null || !data.LoginPerformed)
				return 1;

			var c = data.CustomerLoginResult.Customer;
			Console.WriteLine ("Cliente: {0} {1} ({2}), carta {3}", c.FirstName, c.LastName, data.CustomerLoginResult.BADescription, c.CardCode);
			Console.WriteLine ("Immagine della carta: " + utils.CardImageFilename (c.BussinesAdministratorID));
			// Called outside Run, so nothing waits for it.
			jobs.DoActionOnCardAppears ();

			Run (() => jobs.DoGetCustomerRewards (false));
			// Read again so the balance comes from the data as it stands after the rewards step,
			// not from the object taken above.
			c = data.CustomerLoginResult.Customer;
			Console.WriteLine ("Saldo: punti {0}, credito {1:C2}, sconto {2:C2}", CustomerUtils.PointsToString (c.Points), c.Credit, c.DiscountCredit);
			// A list that was never filled in counts as empty.
			foreach (var r in data.CurrentCustomerRewards ?? new List<Reward> ())
				Console.WriteLine ("Premio: {0}, punti {1}", r.Name, r.GetPointsDescription ());
			Run (() => jobs.DoGetCustomerSubscriptions (false));
			foreach (var s in data.CurrentCustomerSubscriptions ?? new List<CustomerSubscription> ())
				Console.WriteLine ("Abbonamento: {0}, residuo {1}", s.Subscription.Name, s.AvailableProducts);
			Run (() => jobs.DoGetCustomerRepeatPurchasesCB (false));
			foreach (var p in data.CurrentCustomerRepeatPurchases ?? new List<CustomerRepeatPurchas> ())
				Console.WriteLine ("Acquisto ripetuto: {0}, {1} di {2}", p.RepeatPurchas.Name, p.ProductsConsumed, p.RepeatPurchas.Threshold);

			var filter = new PeriodFilterModel { PeriodType = (int)StatisticPeriodTypes.Last30Days };
			Run (() => jobs.DoGetCustomerMoviments (filter, false, r => {
				// Movements are listed only when the result carries no error message.
				foreach (var m in r.ErrorMsg == "" ? r.ToList<CustomerMoviment> () : new List<CustomerMoviment> ())
					Console.WriteLine ("Movimento: {0:d} {1}, punti {2}, credito {3:C2}", m.Date, m.OperationTypeDescription, CustomerUtils.PointsToString (m.PointsMoviment), m.CreditMoviment);
				ui.Done.Set ();
			}));

			// The stores by distance from a position in Milan.
			data.CurrentGeoPosition = new GeoPosition (45.4642, 9.19);
			// The position is set before this step, so it is in place when the callback runs
			// UpdateStoresDistance.
			Run (() => jobs.DoGetStores (false, "", r => {
				data.CurrentStores = r.ErrorMsg == "" ? r.ToList<Store> () : new List<Store> ();
				jobs.UpdateStoresDistance ();
				foreach (var s in data.CurrentStores)
					Console.WriteLine ("Negozio: {0}, {1} {2}", s.StoreName, s.City, s.Distance.HasValue ? s.Distance.Value.ToString ("0.0") + " km" : "");
				Console.WriteLine ("Mappa: " + jobs.GetStoresWebParameters ());
				ui.Done.Set ();
			}));
			// Returns 0 even if a step after login timed out.
			return 0;
		}
	}
}
