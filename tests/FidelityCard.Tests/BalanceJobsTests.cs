/*
 * Runs the device app through AppSession for customer search and the points, credit, discount and
 * reward tabs, and tests the balance jobs directly. Each device test first calls App, which opens
 * a session, logs in and waits for the opening points balance. Later steps then rely on the
 * balances left by the steps before them. Step runs a command and returns the screen text that
 * WaitFor matched, so Has can check more text on that same screen. The last test builds Jobs from
 * a recording UI and a counting runner, against a local HttpListener that answers 400 to every
 * request and records each path and body.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using FidelityCardMobileLibrary;
using FidelityCardMobileLibrary.API;
using FidelityCardMobileLibrary.Jobs;
using FidelityCardMobileLibrary.Models;
using FidelityCardMobileLibrary.UI;
using Xunit;

namespace FidelityCard.Tests
{
	// Finding a customer and the points, credit, discount and reward operations on the device as
	// operator mario (card 12345678 Luca Bianchi selected at open), and the rules of the balance
	// operations.
	public class BalanceJobsTests : IDisposable
	{
		/// <summary>
		/// Set only by App; a test that never calls App leaves it null, which is why Dispose uses
		/// ?.
		/// </summary>
		AppSession app;

		/// <summary>
		/// Logs in without remember and waits for balance 150, so every test starts from the same
		/// known balance.
		/// </summary>
		AppSession App ()
		{
			app = new AppSession ();
			app.Login ("mario", "mario123");
			app.WaitFor ("Saldo Punti: 150");
			return app;
		}

		// Runs the command and waits until the screen shows what it should.
		string Step (string command, string expect)
		{
			// Only WaitFor's result is returned; the command's own output is ignored.
			app.Run (command);
			return app.WaitFor (expect);
		}

		// From the search field: a card code or name, then its editor action.
		string Search (string text, string expect)
		{
			app.Run ("menu action_search");
			app.Run ("type searchSrc_text " + text);
			// The editor action on the field starts the search; expect is what the result screen
			// must show.
			return Step ("enter searchSrc_text", expect);
		}

		public void Dispose () => app?.Dispose ();

		[Fact]
		public void SearchFieldDialogAndScannerFindCustomers ()
		{
			App ();
			// A code with a single match opens that customer at once, with no dialog.
			Search ("23456789", "== CustomerFragmentActivity: Paolo Bianchi ==");
			// An unknown code asks whether to search. Yes opens the search dialog, which is empty
			// at first.
			Search ("99999999", "Non è stato trovato nessun cliente. Vuoi effettuare una ricerca ?");
			Step ("button Yes", "#tvFound \"Nessun cliente trovato\"");
			// A partial code lists three customers, and index 2 of the list is then selected.
			app.Run ("type etCardCode 345");
			string s = app.WaitFor ("Cliente trovati: 3");
			Assert.Contains ("#state \"Sara Bianchi\"", s);
			Step ("tap lvCustomers 2", "== CustomerFragmentActivity: Sara Bianchi ==");
			// A name search also opens the dialog empty; the name is typed into its own field.
			Search ("Bianchi", "#tvFound \"Nessun cliente trovato\"");
			app.Run ("type etCustomerName Verdi");
			app.WaitFor ("#state \"Anna Verdi\"");
			s = Step ("tap lvCustomers 0", "== CustomerFragmentActivity: Anna Verdi ==");
			// Once a customer is picked the dialog is closed, so its list is no longer on the
			// screen.
			Assert.DoesNotContain ("#lvCustomers", s);
			// Closed before the typing pauses: no search comes back to the closed dialog.
			Search ("Bianchi", "#tvFound \"Nessun cliente trovato\"");
			app.Run ("type etCustomerName Verdi");
			// Back closes the dialog straight after typing. The 2 s wait gives a late search
			// result time to arrive, and the screen must show no crash.
			app.Run ("back");
			Assert.DoesNotContain ("! crash", Step ("wait 2000", "== CustomerFragmentActivity: Anna Verdi =="));
			app.Run ("menu action_search");
			// The scanner path: a scanned code selects its customer like a typed one.
			Step ("tap btn_Scan", "== Scanner");
			Step ("scan CARD0005", "== CustomerFragmentActivity: Marco Neri ==");
		}

		[Fact]
		public void SelectingCustomerLoadsGroupBalancesAndLists ()
		{
			App ();
			// The first customer has 2 active subscriptions; the search below must replace them
			// with the new customer's data.
			Step ("tab 2", "Abbonamenti attivi: 2");
			Has (Search ("CARD0004", "== CustomerFragmentActivity: Anna Verdi =="), "Saldo Punti: 300", "Premi (4)");
			// Item 1 of the points list opens buy points. The preview uses the new customer's
			// group price, so 10 points cost 4,00 €.
			app.Run ("tap pointsOperationListView 1");
			// Group Oro: a point costs 0,40 €.
			Step ("type etBuyPointsAmount 10", "Costo dei punti selezionati: 4,00 €");
			app.Run ("tap btBuyPointsCancel");
			// Each tab now shows the new customer's data: credit, subscriptions, repeat purchases
			// and discount.
			Step ("tab 1", "Credito: 50,00 €");
			Has (Step ("tab 2", "Abbonamenti attivi: 1"), "Residuo: 10");
			Has (Step ("tab 3", "Acquisti ripetuti attivi: 1"), "Acquistati: 2");
			Step ("tab 4", "Sconto accumulato: 12,50 €");
		}

		static void Has (string screen, params string[] texts)
		{
			foreach (string t in texts)
				Assert.Contains (t, screen);
		}

		[Fact]
		public void PointsTabOperationsAndRewards ()
		{
			App ();
			// Spending 12,50 loads 12,5 points: 150 + 12,5 = 162,5.
			app.Run ("type etPointsPurchasesAmount 12,50");
			Step ("tap btLoadPointsInfo", "Saldo Punti: 162,5");
			app.Run ("button OK");
			// Each row holds a list index, a field with its value, the expected preview, a confirm
			// button and the expected result. The balance carries from row to row: 162,5 + 200 =
			// 362,5, then − 20 = 342,5, then paying 5 € costs 20 points for 322,5. The last row
			// needs 2000 points, more than 322,5, so it is refused.
			string[][] ops = {
				new[] { "1", "etBuyPointsAmount 200", "Costo dei punti selezionati: 100,00 €", "btBuyPointsConfirm", "Saldo Punti: 362,5" },
				new[] { "2", "etPointToCreditAppointment 20", "Importo convertito: 5,00 €", "btPointToCreditConfirm", "Saldo Punti: 342,5" },
				new[] { "3", "tvTextPayPointsAmount 5", "Punti necessari: 20", "btPayPointsConfirm", "Saldo Punti: 322,5" },
				new[] { "3", "tvTextPayPointsAmount 500", "Punti necessari: 2000", "btPayPointsConfirm", "Saldo insufficiente: servono 2000 punti, il cliente ne ha 322,5." } };
			foreach (var op in ops) {
				app.Run ("tap pointsOperationListView " + op [0]);
				Step ("type " + op [1], op [2]);
				// Text that is not a number clears the preview.
				Step ("type " + op [1].Split (' ') [0] + " x", "\"" + op [2].Split (':') [0] + ":\"");
				Step ("type " + op [1], op [2]);
				Step ("tap " + op [3], op [4]);
				// Closes the result message before the next row.
				app.Run ("button OK");
			}
			// Each row holds a reward index, the prompt, the button, the message and the balance
			// after it: 322,5 − 20 = 302,5; − 100 = 202,5; − 60 with a 3,00 € contribution =
			// 142,5; − 120 without one = 22,5.
			string[][] rewards = {
				new[] { "0", "Confermi il ritiro del premio ?", "Conferma", "Premio \"Caffè omaggio\" ritirato: scalati 20 punti.", "302,5" },
				new[] { "3", "Confermi la prenotazione del premio ?", "Conferma", "Premio \"Borraccia\" prenotato: scalati 100 punti.", "202,5" },
				new[] { "2", "Modalità di ritiro premio:", "Con contributo", "scalati 60 punti, contributo di 3,00 €.", "142,5" },
				new[] { "2", "Modalità di ritiro premio:", "Senza contributo", "Premio \"Tazza\" ritirato: scalati 120 punti.", "22,5" } };
			foreach (var r in rewards) {
				// The reward list is opened again for every row.
				Step ("tap pointsOperationListView 0", "Premi disponibili:");
				Step ("tap rewaList " + r [0] + " retireBtn", r [1]);
				Has (Step ("button " + r [2], r [3]), "Saldo Punti: " + r [4]);
				app.Run ("button OK");
			}
			// 22,5 points are enough for one reward only.
			app.WaitFor ("Premi (1)");
		}

		[Fact]
		public void CreditTabChargeRechargeConvertAndOtherCustomer ()
		{
			App ();
			Step ("tab 1", "Credito: 20,00 €");
			app.Run ("type etCreditPurchasesAmount 7,5");
			// This button charges the amount: 20,00 − 7,50 = 12,50.
			Step ("tap btRechargeCredit", "Addebitati 7,50 €. Credito: 12,50 €.");
			app.Run ("button OK");
			app.Run ("type etCreditRechargeAmount 10");
			// Recharging 10 gives 12,50 + 10 = 22,50.
			Step ("tap btRechargeCreditOtherCustomer", "Ricaricati 10,00 €. Credito: 22,50 €.");
			app.Run ("button OK");
			app.Run ("tap creditOperationListView 0");
			// 5 € converts to 10 points, which leaves 17,50 € of credit.
			Step ("type tvCreditToPointAmount 5", "Punti: 10");
			Step ("tap btCreditToPointConfirm", "5,00 € di credito convertiti in 10 punti.");
			app.Run ("button OK");
			Step ("tap creditOperationListView 1", "Ricarica un altro cliente");
			app.Run ("type amountToRecharge_editText 4");
			// A transfer without a chosen target customer is refused with a message.
			Step ("tap btnRecharge", "E' necessario selezionare il cliente da ricaricare!");
			app.Run ("button OK");
			app.Run ("tap btnSearchCustomerToRecharge");
			app.Run ("type etCardCode CARD0005");
			app.WaitFor ("#state \"Marco Neri\"");
			Step ("tap lvCustomers 0", "#customerName \"Marco Neri\"");
			// 17,50 − 4 = 13,50 stays with the selected customer.
			Has (Step ("tap btnRecharge", "Trasferiti 4,00 € di credito a Marco Neri."), "Credito: 13,50 €");
			app.Run ("button OK");
			Search ("CARD0005", "== CustomerFragmentActivity: Marco Neri ==");
			// The target customer now shows the 4,00 € that was moved.
			Step ("tab 1", "Credito: 4,00 €");
		}

		[Fact]
		public void DiscountsTabLoadAndPayBeyondTheSavedDiscount ()
		{
			App ();
			Step ("tab 4", "Sconto accumulato: 5,00 €");
			app.Run ("type etDiscountPurchasesAmount 30");
			// Spending 30 adds 3,00 to the saved discount: 5,00 + 3,00 = 8,00.
			Step ("tap btLoadDiscountInfo", "Sconto accumulato: 8,00 €");
			app.Run ("button OK");
			app.Run ("type etDiscountPayAmount 2");
			// A payment of 2 is covered fully by the discount, leaving 6,00.
			Has (Step ("tap btDiscountPayWithCredit", "Resta da pagare: 0,00 €"), "Sconto accumulato: 6,00 €");
			app.Run ("button OK");
			app.Run ("type etDiscountPayAmount 20");
			// A payment of 20 uses up all 6,00, leaving 14,00 to pay and a discount of 0.
			Has (Step ("tap btDiscountPayWithCredit", "Scalati 6,00 € dallo sconto accumulato. Resta da pagare: 14,00 €."), "Sconto accumulato: 0,00 €");
		}

		/// <summary>
		/// Records each message. The lock matters because messages can arrive on other threads
		/// while the test polls Seen.
		/// </summary>
		class UI : UserInterface
		{
			public readonly List<string> Seen = new List<string> ();
			public override void ShowMessage (string msg, Action onClose = null) { lock (Seen) Seen.Add (msg); }
		}

		/// <summary>
		/// Shown counts ShowProgress calls. CallCallBack runs the callback at once on the calling
		/// thread.
		/// </summary>
		class Runner : APIRunner
		{
			public int Shown;
			public Runner (BaseUserInterface ui) : base (ui) { }
			public override void ShowProgress (string title = "") => Interlocked.Increment (ref Shown);
			public override void CancelProgress () { }
			public override void CallCallBack<T> (Action<T> callback, T result) => callback (result);
		}

		// The amount goes out as typed, negative when charging; text that is not a number sends nothing.
		[Fact]
		public void RechargeSignAndNotANumberSendNothing ()
		{
			// A free port comes from binding port 0 and stopping the listener again; HttpListener
			// then takes that port.
			var l = new TcpListener (IPAddress.Loopback, 0);
			l.Start ();
			int port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop ();
			var bodies = new List<string> ();
			using var listener = new HttpListener ();
			listener.Prefixes.Add ("http://127.0.0.1:" + port + "/");
			listener.Start ();
			// Each request is recorded as its path and body, then answered with 400. GetContext
			// throws once the listener is disposed, and that ends the thread.
			new Thread (() => {
				while (listener.IsListening) {
					HttpListenerContext c;
					try { c = listener.GetContext (); } catch { return; }
					lock (bodies) bodies.Add (c.Request.Url.AbsolutePath + " " + new StreamReader (c.Request.InputStream).ReadToEnd ());
					c.Response.StatusCode = 400;
					c.Response.Close ();
				}
			}) { IsBackground = true }.Start ();
			// The variable is set only while APICalls is created and is cleared right after, so no
			// other test sees it.
			Environment.SetEnvironmentVariable ("FC_API_URL", "http://127.0.0.1:" + port + "/v1");
			var api = new APICalls ();
			Environment.SetEnvironmentVariable ("FC_API_URL", null);
			var ui = new UI ();
			var runner = new Runner (ui);
			// CustomerID 1 is what puts customers/1 in the request path.
			var gd = new GlobalData (new Utils ()) { CurrentCustomer = new Customer { CustomerID = 1 } };
			var jobs = new Jobs (ui, runner, api, gd, new Utils ());

			// None of these texts is a number, so no job may start a call.
			foreach (string text in new[] { "", "abc", "12 euro" }) {
				jobs.DoRechargeCredit (text, false);
				jobs.DoLoadPointsByAmountSpent (text);
				jobs.DoBuyPoints (text);
				jobs.DoPointsToCredit (text);
				jobs.DoPayWithPoints (text);
				jobs.DoCreditToPoints (text);
				jobs.DoLoadDiscountByAmountSpent (text);
				jobs.DoPayUsingDiscountCredit (text);
				jobs.DoRechargeOtherCustomer (text, 5);
			}
			// Nothing was sent: no job showed progress.
			Assert.Equal (0, runner.Shown);

			// false charges, so the amount goes out negative. The 400 reply gives one message, and
			// the test waits for it before the next call.
			jobs.DoRechargeCredit ("7,5", false);
			Assert.True (SpinWait.SpinUntil (() => { lock (ui.Seen) return ui.Seen.Count == 1; }, 10000));
			jobs.DoRechargeCredit ("7,5", true);
			Assert.True (SpinWait.SpinUntil (() => { lock (ui.Seen) return ui.Seen.Count == 2; }, 10000));
			// The amount is sent as the typed string, decimal comma included, in the order the
			// calls were made.
			Assert.Equal (new[] { "/v1/customers/1/RechargeCredit {\"Amount\":\"-7,5\"}", "/v1/customers/1/RechargeCredit {\"Amount\":\"7,5\"}" }, bodies);
		}
	}
}
