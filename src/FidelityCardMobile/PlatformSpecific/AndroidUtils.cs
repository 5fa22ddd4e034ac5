/*
 * Provides Android versions of the library's Utils hooks, plus keyboard helpers for activities.
 * The connectivity check and stored login data both go through ui.context, so the
 * AndroidUserInterface must hold an activity first. StoreLoginData writes the username, password,
 * save-password switch and account ids to the private preferences file fcapp, encrypting username
 * and password with Crypto.EncDec. LoadLoginData and GetAccountInfos read those same keys back.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using FidelityCardMobileLibrary;
using FidelityCardMobileLibrary.Models;
using FidelityCardMobileLibrary.UI;
using ZXing;
using ZXing.QrCode.Internal;

namespace FidelityCardMobile.PlatformSpecific
{
	public static class ActivityExtensions
	{
		/// <summary>
		/// Hide soft keyboard for currently focused control
		/// </summary>
		/// <param name="activity"></param>
		public static void HideSoftKeyboard(this Activity activity)
		{
			// Posting defers the focus lookup until queued UI work has run; if no view has focus,
			// nothing happens.
			new Handler().Post(() =>
			{
				var view = activity.CurrentFocus;
				if (view != null)
				{
					var inputMethodManager = (InputMethodManager)activity.GetSystemService(Context.InputMethodService);
					inputMethodManager.HideSoftInputFromWindow(view.WindowToken, 0);
				}
			});
		}

		/// <summary>
		/// Show soft keyboard for currently focused view
		/// <remarks>Use delay value to increase time between the view is ready and showing up keyboard if needed</remarks>
		/// </summary>
		/// <param name="activity"></param>
		/// <param name="view">optional. If null keyboard will appear on current focus</param>
		/// <param name="delay">optional. Default is 200ms</param>
		public static void ShowSoftKeyboard(
			this Activity activity,
			View view = null,
			int delay = 200)
		{
			new Handler().PostDelayed(() =>
			{
				// The view is resolved inside the delayed action, so a null view means whatever
				// has focus after the delay, not at call time.
				view = view ?? activity.CurrentFocus;

				if (view != null)
				{
					//If view already has focus we need to clear it
					//to gain focus and show soft keyboard
					//afterwards
					if (view.HasFocus)
					{
						view.ClearFocus();
					}

					//Now lets request the focus and show soft keyboard
					view.RequestFocus();
					var inputMethodManager = (InputMethodManager)activity.GetSystemService(Context.InputMethodService);
					inputMethodManager.ShowSoftInput(view, 0);
				}
			}, delay);
		}
	}

	public class AndroidUtils : Utils
	{
		public AndroidUserInterface ui;

		public AndroidUtils(AndroidUserInterface ui)
			: base()
		{
			this.ui = ui;
		}

		/// <summary>
		/// One connected network is enough; for example, Wi-Fi down but mobile data up returns
		/// true. With no activity set it returns false.
		/// </summary>
		public override bool IsNetworkAvailable()
		{
			bool isOnline = false;
			if (ui.context != null)
			{
				var manager = (ConnectivityManager)ui.context.GetSystemService(Context.ConnectivityService);
				NetworkInfo[] networks = manager.GetAllNetworkInfo();
				foreach (NetworkInfo netInfo in networks)
				{
					if (netInfo.IsConnected)
					{
						isOnline = true;
						break;
					}
				}
			}

			return isOnline;
		}

		/// <summary>
		/// Returns error text only when an exception is thrown. A Commit that returns false is
		/// reported through a dialog, and the returned string stays empty.
		/// </summary>
		public override string StoreLoginData(string username, string password, bool savePassword, LoginResult loginResult)
		{
			string exc = "";
			try
			{
				var prefs = ui.context.GetSharedPreferences("fcapp", FileCreationMode.Private);
				var prefEditor = prefs.Edit();
				prefEditor.Remove("username");
				prefEditor.Remove("password");
				prefEditor.Remove("savepassword");
				prefEditor.Remove("BussinesAdministratorID");
				prefEditor.Remove("ResellerID");
				prefEditor.Remove("Flags");
				prefEditor.PutString("username", Crypto.EncDec.Encrypt(username, "ENCRYPTION_KEY_PLACEHOLDER"));
				prefEditor.PutBoolean("savepassword", savePassword);
				prefEditor.PutInt("BussinesAdministratorID", loginResult.BussinesAdministratorID);
				prefEditor.PutInt("ResellerID", loginResult.ResellerID);
				prefEditor.PutInt("Flags", loginResult.Flags);
				// When the password is not saved it is stored as an empty string, which
				// LoadLoginData then returns as empty without trying to decrypt it.
				if (savePassword)
					prefEditor.PutString("password", Crypto.EncDec.Encrypt(password, "ENCRYPTION_KEY_PLACEHOLDER"));
				else
					prefEditor.PutString("password", "");
				if (!prefEditor.Commit())
					ui.ShowMessage("Errore nel salvataggio delle preferenze");
			}
			catch (System.Exception ex)
			{
				exc = "Errore nel salvataggio delle preferenze";
			}

			return exc;
		}

		/// <summary>
		/// Missing keys read as empty strings and false, and only non-empty values are decrypted.
		/// On any exception the error text is returned, and outputs already assigned keep their new
		/// values.
		/// </summary>
		public override string LoadLoginData(ref string username, ref string password, ref bool savePassword)
		{
			string exc = "";
			try
			{
				var prefs = ui.context.GetSharedPreferences("fcapp", FileCreationMode.Private);

				username = prefs.GetString("username", "");
				if (username.Length > 0)
					username = Crypto.EncDec.Decrypt(username, "ENCRYPTION_KEY_PLACEHOLDER");

				password = prefs.GetString("password", "");
				if (password.Length > 0)
					password = Crypto.EncDec.Decrypt(password, "ENCRYPTION_KEY_PLACEHOLDER");

				savePassword = prefs.GetBoolean("savepassword", false);
			}
			catch (System.Exception ex)
			{
				exc = "Errore nel recupero delle preferenze";
			}

			return exc;
		}

		/// <summary>
		/// Missing keys yield -1 for both ids and 0 for Flags, while any exception sets all three
		/// to 0.
		/// </summary>
		public override void GetAccountInfos(ref int BussinesAdministratorID, ref int ResellerID, ref int Flags)
		{
			try
			{
				var prefs = ui.context.GetSharedPreferences("fcapp", FileCreationMode.Private);

				BussinesAdministratorID = prefs.GetInt("BussinesAdministratorID", -1);
				ResellerID = prefs.GetInt("ResellerID", -1);
				Flags = prefs.GetInt("Flags", 0);
			}
			catch (System.Exception ex)
			{
				BussinesAdministratorID = 0;
				ResellerID = 0;
				Flags = 0;
			}
		}
	}
}
