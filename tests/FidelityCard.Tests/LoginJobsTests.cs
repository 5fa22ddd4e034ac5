/*
 * Runs the login flows on the device through AppSession, restarting the app on the same data
 * folder where needed. It checks what the login screen shows after a stored login, how refusals
 * and an expired password are reported, and the choice of store. It also covers the customer
 * screen after login, account and configuration info, logout and an expired session. Restart swaps
 * only the session's Device, so what the app saved under DataDir carries into the next start.
 */
using System.IO;
using AndroidDevice;
using Xunit;

namespace FidelityCard.Tests
{
	// On the device: the start of a white-label operator, login, the customer screen, account and
	// configuration info, logout, session expired.
	public class LoginJobsTests
	{
		// A new start of the app on the same data folder.
		static string Restart (AppSession s)
		{
			// The new Device opens on the same DataDir, and the screen returned is the first one
			// of that start.
			s.Device = new Device (s.DataDir);
			return s.Device.Screen;
		}

		[Fact]
		public void WhiteLabelLoginSkipsIntroAndShowsItsLogo ()
		{
			using var s = new AppSession ();
			// After a restart a white-label operator goes straight to login with its reseller logo
			// and no registration button; the operator marked by the circuit flag shows the
			// circuit logo instead.
			s.Login ("gino", "gino123");
			string screen = Restart (s);
			Assert.StartsWith ("== LoginActivity", screen);
			Assert.Contains ("GetMainLogo/7", screen);
			Assert.DoesNotContain ("#btGotoRegistration", screen);

			// By the circuit flag (no reseller): the circuit logo.
			s.Login ("rosa", "rosa123");
			screen = Restart (s);
			Assert.StartsWith ("== LoginActivity", screen);
			Assert.Contains ("GetCircuitLogo/3", screen);
			Assert.DoesNotContain ("#btGotoRegistration", screen);
		}

		[Fact]
		public void StoredLoginComesBackDecryptedPasswordOnlyWhenRemembered ()
		{
			using var s = new AppSession ();
			s.Login ("mario", "mario123", true);
			// Logging in with remember set stores data in the folder, and the first file found
			// must not hold the user name in plain text.
			Assert.DoesNotContain ("mario", File.ReadAllText (Directory.GetFiles (s.DataDir, "*", SearchOption.AllDirectories) [0]));
			Assert.StartsWith ("== IntroActivity", Restart (s));
			// Past the intro the fields come back filled, with the password masked; tapping
			// btLogin then reaches the customer screen, so the stored password decrypts to a
			// working one.
			string screen = s.Run ("tap btnErrorRetry");
			Assert.Contains ("#etLoginEmail \"mario\"", screen);
			Assert.Contains ("#etLoginPassword \"••••••••\"", screen);
			Assert.Contains ("#cbLoginRemember [x]", screen);
			Assert.Contains ("#btGotoRegistration", screen);
			s.Run ("tap btLogin");
			s.WaitFor ("== CustomerFragmentActivity: Luca Bianchi");

			s.Run ("menu action_logout");
			// A login without remember keeps the user name but stores no password, so after a
			// restart the password is empty and the box unticked.
			s.Login ("mario", "mario123", false);
			Restart (s);
			screen = s.Run ("tap btnErrorRetry");
			Assert.Contains ("#etLoginEmail \"mario\"", screen);
			Assert.Contains ("#etLoginPassword \"\"", screen);
			Assert.Contains ("#cbLoginRemember [ ]", screen);
		}

		[Fact]
		public void LoginRefusalsExpiredPasswordAndRegistration ()
		{
			using var s = new AppSession ();
			s.Run ("tap btnErrorRetry");
			s.Run ("type etLoginEmail mario");
			s.Run ("type etLoginPassword mario123");
			s.Run ("network off");
			// With the network off the screen returned by the tap itself holds the no-connection
			// message; a wrong password instead needs a wait for the server's refusal.
			Assert.Contains ("La connessione ad internet è assente!", s.Run ("tap btLogin"));
			s.Run ("button OK");
			s.Run ("network on");
			s.Run ("type etLoginPassword sbagliata");
			s.Run ("tap btLogin");
			s.WaitFor ("Nome utente o password non validi.");
			s.Run ("button OK");

			s.Run ("type etLoginEmail scaduto");
			s.Run ("type etLoginPassword scaduto123");
			s.Run ("tap btLogin");
			s.WaitFor ("La passsword dell'account è scaduta");
			// Conferma opens the browser on the expired-password page for that user; back returns
			// to login, and the registration button leads to the intro.
			Assert.Contains ("== Browser: https://loyalty.example/account/PasswordExpired/scaduto", s.Run ("button Conferma"));
			Assert.StartsWith ("== LoginActivity", s.Run ("back"));
			Assert.StartsWith ("== IntroActivity", s.Run ("tap btGotoRegistration"));
		}

		[Fact]
		public void OperatorWithSeveralStoresPicksOne ()
		{
			using var s = new AppSession ();
			s.Run ("tap btnErrorRetry");
			s.Run ("type etLoginEmail giulia");
			s.Run ("type etLoginPassword giulia123");
			s.Run ("tap btLogin");
			// An operator with several stores gets a store dialog; picking row 1 makes account
			// info name that store.
			string screen = s.WaitFor ("-- Dialog: Punto vendita: --");
			Assert.Contains ("[2] TextView #android:text1 \"Bar Centrale Monza\"", screen);
			s.Run ("tap lvStores 1");
			s.WaitFor ("== CustomerFragmentActivity: Luca Bianchi");
			s.Run ("menu action_account_info");
			s.WaitFor ("Punto vendita: Bar Centrale Stazione");
		}

		[Fact]
		public void CustomerScreenTabsLookupAndUpdateOffer ()
		{
			using (var s = new AppSession ()) {
				string screen = s.Login ("gino", "gino123");
				// A white-label operator with no customer selected sees five tabs with points
				// active; a search by card code then selects a customer.
				Assert.Contains ("== CustomerFragmentActivity: Nessun Cliente ==", screen);
				Assert.Contains ("Tabs: 0 Punti * | 1 Credito | 2 Abbonamenti | 3 Acquisti Ripetuti | 4 Sconti", screen);
				Assert.Contains ("#textViewStatusBar", screen);
				s.Run ("menu action_search");
				s.Run ("type searchSrc_text GINO0001");
				s.Run ("enter searchSrc_text");
				s.WaitFor ("== CustomerFragmentActivity: Anna Verdi");
			}
			using (var s = new AppSession ()) {
				string screen = s.Login ("nuovo", "nuovo123");
				Assert.Contains ("CustomerFragmentActivity: Luca Bianchi", screen);
				Assert.Contains ("Saldo Punti: 150", screen);
				// The other operator lands on a customer with 150 points and is offered a new
				// version, and Yes opens the download page in the browser.
				s.WaitFor ("E' disponibile una nuova versione");
				Assert.Contains ("== Browser: https://fidelitycard.example/it/software/Download_FCPOS", s.Run ("button Yes"));
			}
		}

		[Fact]
		public void AccountInfoForCircuitAndStandaloneAndConfigurationHelp ()
		{
			using var s = new AppSession ();
			s.Login ("mario", "mario123");
			s.Run ("menu action_account_info");
			string screen = s.WaitFor ("-- Dialog: Informazioni sull'account --");
			Assert.Contains ("SMS disponibili: 120", screen);
			// The standalone operator's account info shows the SMS count and no circuit name; the
			// circuit operator's shows the operator, the circuit and its points balance.
			Assert.DoesNotContain ("#info_circuitName", screen);
			Assert.DoesNotContain ("-- Dialog", s.Run ("tap account_btn_close"));

			screen = s.Run ("menu action_configuration");
			// Carriage returns are dropped so the check holds for either line ending.
			Assert.Contains ("WebView #infoWebView\n      Configurazione", screen.Replace ("\r", ""));
			Assert.DoesNotContain ("-- Dialog", s.Run ("tap configure_btnOK"));
			s.Run ("menu action_logout");

			s.Login ("rosa", "rosa123");
			s.Run ("menu action_account_info");
			screen = s.WaitFor ("-- Dialog: Informazioni sull'account --");
			Assert.Contains ("Operatore: Rosa Marino", screen);
			Assert.Contains ("Circuito: Circuito Insieme", screen);
			Assert.Contains ("Saldo punti: 5000", screen);
		}

		[Fact]
		public void LogoutClearsSessionAndLoginAgainWorks ()
		{
			using var s = new AppSession ();
			s.Login ("mario", "mario123");
			s.Run ("tab 2");
			string screen = s.Run ("menu action_logout");
			Assert.StartsWith ("== LoginActivity", screen);
			// Logout returns to login with the password cleared.
			Assert.Contains ("#etLoginPassword \"\"", screen);
			// Gino's business has no card 12345678: the earlier customer must be gone. Gino is
			// white label: no configuration in the menu.
			screen = s.Login ("gino", "gino123");
			Assert.Contains ("Nessun Cliente", screen);
			Assert.DoesNotContain ("action_configuration", screen);
			s.Run ("menu action_logout");

			// Logging back as the first operator brings configuration back to the menu; loading
			// points for an amount of 10 must then show a balance of 160.
			Assert.Contains ("action_configuration", s.Login ("mario", "mario123"));
			Assert.Contains ("Credito: 20,00 €", s.Run ("tab 1"));
			s.Run ("tab 0");
			s.Run ("type etPointsPurchasesAmount 10");
			s.Run ("tap btLoadPointsInfo");
			s.WaitFor ("Saldo Punti: 160");
		}

		[Fact]
		public void ExpiredSessionAsksToLogInAgain ()
		{
			using var s = new AppSession ();
			s.Login ("mario", "mario123");
			// After RestartApi, a search and a points load each end at the expired-session
			// message, and OK returns to the login screen.
			s.RestartApi ();
			s.Run ("menu action_search");
			s.Run ("type searchSrc_text Bianchi");
			s.Run ("enter searchSrc_text");
			s.WaitFor ("La sessione è scaduta. E' necessario effettuare nuovamente il login.");
			Assert.StartsWith ("== LoginActivity", s.Run ("button OK"));

			s.Login ("mario", "mario123");
			s.RestartApi ();
			s.Run ("type etPointsPurchasesAmount 10");
			s.Run ("tap btLoadPointsInfo");
			s.WaitFor ("La sessione è scaduta");
			Assert.StartsWith ("== LoginActivity", s.Run ("button OK"));
		}
	}
}
