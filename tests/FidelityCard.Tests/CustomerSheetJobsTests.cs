/*
 * Drives the app on the device through an AppSession to test subscriptions, repeat purchases, the
 * customer sheet's edit, presentation and validation, and the SMS and e-mail send-type checkboxes.
 * Every test starts from Start and then sends text commands through Do and Number. Both helpers
 * run their commands and block until a given text appears, returning that screen for asserts.
 * Message dialogs that a step waits for are dismissed with "button OK" before the next command.
 * Two tests also read or set FCApp.FCData.CurrentCustomer directly, so they rely on app state
 * shared with the session.
 */
using System.Text.RegularExpressions;
using FidelityCardMobile;
using FidelityCardMobileLibrary;
using Xunit;

namespace FidelityCard.Tests
{
	// Subscriptions, repeat purchases and the customer sheet on the device as operator mario, with
	// card 12345678 Luca Bianchi selected.
	public class CustomerSheetJobsTests
	{
		/// <summary>
		/// Returns only once the customer screen for the preselected card is shown, so each test
		/// begins from the same customer; the caller disposes the session through using.
		/// </summary>
		static AppSession Start ()
		{
			var s = new AppSession ();
			s.Login ("mario", "mario123");
			s.WaitFor ("== CustomerFragmentActivity: Luca Bianchi");
			return s;
		}

		// Runs the commands, then waits for the text.
		static string Do (AppSession s, string text, params string [] commands)
		{
			// Every command runs in the given order before any waiting, and the string returned is
			// what WaitFor gives back once the text is found, which callers search with Assert or
			// Regex.
			foreach (string c in commands)
				s.Run (c);
			return s.WaitFor (text);
		}

		/// <summary>
		/// Opens the quantity dialog from a row button, types the value and confirms. The row is a
		/// list id, an index and a button id, such as "subscriptionListView 0 modifyBalanceBtn" for
		/// the first row; the same dialog field serves subscriptions and repeat purchases.
		/// </summary>
		static string Number (AppSession s, string row, string value, string text) =>
			Do (s, text, "tap " + row, "type addSubscriptionQtyToAdd " + value, "tap btnConferm");

		[Fact]
		public void SubscriptionsTabJob ()
		{
			using var s = Start ();
			// Tab 2 holds the subscriptions: the customer starts with 2 active, and adding the one
			// at list position 1 brings the count to 3.
			Do (s, "Abbonamenti attivi: 2", "tab 2");
			Do (s, "Seleziona un abbonamento", "tap btInsertSubscription");
			Do (s, "\"5 Cappuccini\" aggiunto", "tap addSubList 1");
			Do (s, "Abbonamenti attivi: 3", "button OK");

			// A use of 5 against a balance allowing 1 to 4 is refused with the range message;
			// using all 4 then leaves a residue of 0.
			Number (s, "subscriptionListView 0 modifyBalanceBtn", "5", "Il valore deve essere compreso tra 1 e 4!");
			s.Run ("button OK");
			string screen = Number (s, "subscriptionListView 0 modifyBalanceBtn", "4", "Residuo: 0.");
			// The screen at residue 0 must hold exactly two #renewBtn matches.
			Assert.Equal (2, Regex.Matches (screen, "#renewBtn").Count);
			s.Run ("button OK");

			// Renewing the first row restores 10 products, which becomes the new bound for
			// editing: 11 is refused and 7 is accepted as the new residue.
			Do (s, "rinnovato: 10 prodotti", "tap subscriptionListView 0 renewBtn");
			s.Run ("button OK");
			Number (s, "subscriptionListView 0 editBalanceBtn", "11", "Il valore deve essere compreso tra 1 e 10!");
			s.Run ("button OK");
			Number (s, "subscriptionListView 0 editBalanceBtn", "7", "Residuo aggiornato: 7.");
			s.Run ("button OK");

			// Removing the row at index 1 drops the count back to 2, and the screen must keep the
			// edited residue of 7 while showing no residue of 0.
			screen = Do (s, "Abbonamento eliminato.", "tap subscriptionListView 1 removeBtn");
			Assert.Contains ("Abbonamenti attivi: 2", screen);
			Assert.Contains ("\"Residuo: 7\"", screen);
			Assert.DoesNotContain ("Residuo: 0", screen);
		}

		[Fact]
		public void RepeatPurchasesTabJob ()
		{
			using var s = Start ();
			// Paolo Bianchi: 40 points, one reward within reach, no repeat purchases.
			Do (s, "== CustomerFragmentActivity: Paolo Bianchi", "menu action_search", "type searchSrc_text 23456789", "enter searchSrc_text");
			// Tab 3 holds repeat purchases; the searched customer starts with none, and picking
			// list item 0 then OK adds one.
			Do (s, "Acquisti ripetuti attivi: 0", "tab 3");
			Do (s, "Seleziona un acquisto rip.", "tap btnAddSubscription");
			Do (s, "Acquisti ripetuti attivi: 1", "tap listviewItem 0", "button OK");

			// Recording 4 leaves the purchase one short of 5; setting 5 through editAcquistatiBtn
			// reaches the threshold, and exactly one "Ritiro premio" label must appear.
			Number (s, "listViewSubscriptions 0 modifyBalanceBtn", "4", "Acquistati: 4 su 5.");
			s.Run ("button OK");
			string screen = Number (s, "listViewSubscriptions 0 editAcquistatiBtn", "5", "Acquisti aggiornati: 5 su 5.");
			Assert.Single (Regex.Matches (screen, "\"Ritiro premio\""));
			s.Run ("button OK");

			// Renewing the completed row assigns a gift of 10 points, which tab 0 then shows as a
			// balance of 50 against the 40 it started from.
			Do (s, "Regalo assegnato: caricati 10 punti.", "tap listViewSubscriptions 0 renewBtn");
			s.Run ("button OK");
			// The gift's points reach a second reward.
			Assert.Contains ("Saldo Punti: 50", Do (s, "Premi (2)", "tab 0"));
			// Purchases added at once past the threshold still offer the gift.
			s.Run ("tab 3");
			Assert.Single (Regex.Matches (Number (s, "listViewSubscriptions 0 modifyBalanceBtn", "6", "Acquistati: 6 su 5."), "\"Ritiro premio\""));
			s.Run ("button OK");
			// Removing the only repeat purchase returns the active count to 0.
			screen = Do (s, "Acquisto ripetuto eliminato.", "tap listViewSubscriptions 0 removeBtn");
			Assert.Contains ("Acquisti ripetuti attivi: 0", screen);
		}

		[Fact]
		public void CustomerSheetEditAndPresentJob ()
		{
			using var s = Start ();
			// The sheet counts as open once #btUpdate appears; all the values typed, picked, dated
			// and scanned below are saved by the single tap on btUpdate.
			Do (s, "#btUpdate", "menu action_edit_customer");
			s.Run ("type etFirstName Luigi");
			s.Run ("type etPoints 200.5");
			s.Run ("pick spGroup 1");
			s.Run ("pick spDocument 2");
			// Each date goes through a picker confirmed with Conferma, after which the button
			// shows it in day/month/year form.
			Do (s, "\"17/05/1990\"", "tap btBornDate", "date 1990-05-17", "button Conferma");
			Do (s, "\"03/02/2020\"", "tap btDocumentIssuedOnDate", "date 2020-02-03", "button Conferma");
			Do (s, "#etCardCode \"CARD0099\"", "tap btScanCode", "scan CARD0099");
			string screen = Do (s, "== CustomerFragmentActivity: Luigi Bianchi", "tap btUpdate");
			// Points typed as 200.5 are shown with a decimal comma, and a successful save closes
			// the sheet, so btUpdate is gone.
			Assert.Contains ("Saldo Punti: 200,5", screen);
			Assert.DoesNotContain ("#btUpdate", screen);

			// Reopening the sheet must show every saved value: spinner indexes in brackets, both
			// dates and the scanned card code.
			screen = Do (s, "#btUpdate", "menu action_edit_customer");
			foreach (string t in new [] { "#spGroup [1]", "#spDocument [2]", "\"17/05/1990\"", "\"03/02/2020\"", "#etCardCode \"CARD0099\"" })
				Assert.Contains (t, screen);
			s.Run ("back");

			// A new customer presented by the current one, now of group Oro.
			Do (s, "#btUpdate", "menu action_present_customer");
			s.Run ("type etCardCode NEW00002");
			s.Run ("type etFirstName Elena");
			s.Run ("type etLastName Gialli");
			// The presenter gets 20 points, so searching its new card code later shows 200,5
			// raised to 220,5; the new customer becomes the current one and its sheet names who
			// presented it.
			screen = Do (s, "Presentazione di Elena Gialli registrata. Luigi Bianchi riceve 20 punti", "tap btUpdate");
			Assert.Contains ("== CustomerFragmentActivity: Elena Gialli", screen);
			s.Run ("button OK");
			Do (s, "Presentato da: Luigi Bianchi", "menu action_edit_customer");
			s.Run ("back");
			Do (s, "Saldo Punti: 220,5", "menu action_search", "type searchSrc_text CARD0099", "enter searchSrc_text");
		}

		[Fact]
		public void SheetRefusesEachInvalidField ()
		{
			using var s = Start ();
			// A group no longer among the business's groups leaves the group spinner without a choice.
			FCApp.FCData.CurrentCustomer.CustomersGroupID = 99;
			Assert.Contains ("#spGroup [-1]", Do (s, "#btUpdate", "menu action_edit_customer"));
			Do (s, "Il gruppo non è valido!", "tap btUpdate");
			s.Run ("button OK");
			s.Run ("pick spGroup 0");

			// Each case holds a field id, a value to refuse, a valid value to restore and the
			// expected message; for the card code, 3 and 21 characters both fall outside 4 to 20.
			var cases = new [] {
				("etCardCode", "ABC", "12345678", "Il codice della card deve essere compreso tra 4 e 20 caratteri!"),
				("etCardCode", "123456789012345678901", "12345678", "Il codice della card deve essere compreso tra 4 e 20 caratteri!"),
				("etFirstName", "  ", "Luca", "Il nome del cliente è obbligatorio!"),
				("etLastName", "", "Bianchi", "Il cognome del cliente è obbligatorio!"),
				("etPoints", "150 punti", "150", "Il valore dei punti non è valido!"),
				("etCredit", "20,00 €", "20.00", "Il valore del credito non è valido!"),
				("etDiscount", "", "5.00", "Il valore dello sconto accumulato non è valido!"),
			};
			// Each bad value must be refused with the sheet still open, and the good value is
			// typed back at once so only one field is wrong at a time.
			foreach (var (id, bad, good, message) in cases) {
				s.Run ("type " + id + " " + bad);
				Assert.Contains ("#btUpdate", Do (s, message, "tap btUpdate"));
				s.Run ("button OK");
				s.Run ("type " + id + " " + good);
			}
			// With every field restored the save succeeds and closes the sheet.
			Assert.DoesNotContain ("#btUpdate", s.Run ("tap btUpdate"));

			// A refused save leaves the customer as saved.
			s.Run ("menu action_edit_customer");
			s.Run ("pick spGroup 1");
			s.Run ("type etCardCode AB1");
			Do (s, "Il codice della card", "tap btUpdate");
			s.Run ("button OK");
			s.Run ("back");
			string screen = Do (s, "#btUpdate", "menu action_edit_customer");
			// After the save refused for card code AB1, reopening shows group 0 and the old card
			// code, the values of the last successful save.
			Assert.Contains ("#spGroup [0]", screen);
			Assert.Contains ("#etCardCode \"12345678\"", screen);
		}

		[Fact]
		public void SendTypeCheckBoxesAreBitsOneTwoFour ()
		{
			// A default customer has 7 for both send types, all three bits 1, 2 and 4 set, so all
			// six checkboxes start ticked.
			Assert.Equal (7, new Utils ().DefaultCustomer ().SMSSendType);
			Assert.Equal (7, new Utils ().DefaultCustomer ().EMailSendType);
			using var s = Start ();
			string screen = Do (s, "#btUpdate", "menu action_add_customer");
			foreach (string cb in new [] { "SMSAnn", "SMSBen", "SMSPro", "EMailAnn", "EMailBen", "EMailPro" })
				Assert.Contains ("#cb" + cb + " [x]", screen);

			// Unticking SMSBen clears bit 2, leaving 7 as 1 | 4 = 5; unticking EMailAnn and
			// EMailPro clears bits 1 and 4, leaving 2.
			foreach (string cb in new [] { "cbSMSBen", "cbEMailAnn", "cbEMailPro" })
				s.Run ("tap " + cb);
			s.Run ("type etCardCode NEW00001");
			s.Run ("type etFirstName Gianni");
			s.Run ("type etLastName Rossi");
			Do (s, "== CustomerFragmentActivity: Gianni Rossi", "tap btUpdate");
			Assert.Equal (1 | 4, FCApp.FCData.CurrentCustomer.SMSSendType);
			Assert.Equal (2, FCApp.FCData.CurrentCustomer.EMailSendType);

			screen = Do (s, "#btUpdate", "menu action_edit_customer");
			foreach (string cb in new [] { "SMSAnn [x]", "SMSBen [ ]", "SMSPro [x]", "EMailAnn [ ]", "EMailBen [x]", "EMailPro [ ]" })
				Assert.Contains ("#cb" + cb, screen);
		}
	}
}
