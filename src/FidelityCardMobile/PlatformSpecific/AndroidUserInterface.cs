/*
 * Adapts the shared library's UserInterface to Android through the single FragmentActivity held in
 * context, which SetFragmentActivity must set before any other call. The four message methods
 * parse their text as HTML, show nothing for null or empty text, and post their dialogs to that
 * activity's UI thread. Customer data updates reach the activity only when it is a
 * CustomerFragmentActivity. Switching screens starts a new activity and finishes the current one,
 * and an unauthorized API result clears the current customer before sending the user back to
 * login.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Text;
using Android.Views;
using Android.Widget;
using FidelityCardMobileLibrary.API;
using FidelityCardMobileLibrary.Models;
using FidelityCardMobileLibrary.UI;
using Java.Lang;

namespace FidelityCardMobile.PlatformSpecific
{
	public class AndroidUserInterface : UserInterface
	{
		/// <summary>
		/// Activity used for every dialog, fragment transaction and navigation. It is null until
		/// SetFragmentActivity runs, and AndroidUtils also reads it for preferences and
		/// connectivity.
		/// </summary>
		public FragmentActivity context;

		public override string Translate(Msg msg)
		{
			return "Key not found!";
		}

		public void CallReLogin()
		{
			// Can be called off the UI thread, so the dialog is posted to it; OK closes the
			// current activity and opens the login screen.
			context.RunOnUiThread(() =>
			{
				new AlertDialog.Builder(context)
					.SetMessage("La sessione è scaduta. E' necessario effettuare nuovamente il login.")
					.SetPositiveButton("OK", (c, e) =>
					{
						GoBackToLoginScreen();
					})
					.Show();
			});
		}

		public void SetFragmentActivity(FragmentActivity frag)
		{
			context = frag;
		}
		public override void ShowMessage(string msg, Action onClose = null)
		{
			// Null or empty text shows no dialog at all; otherwise OK runs onClose.
			if (msg != null && msg != "")
			{
				context.RunOnUiThread(() =>
				{
					// Html.FromHtml lets the message carry simple markup such as bold or line
					// breaks, and the three confirmation methods below apply it the same way.
					new AlertDialog.Builder(context)
					.SetMessage(Html.FromHtml(msg))
					.SetPositiveButton("OK", (c, e) =>
					{
						onClose?.Invoke();
					})
					.Show();
				});
			}
		}

		/// <summary>
		/// ActionView lets Android choose the app that handles the URI, so an http link opens in a
		/// browser while the current activity stays open.
		/// </summary>
		public override void Navigate(string url)
		{
			Intent intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(url));
			context.StartActivity(intent);
		}

		/// <summary>
		/// actionOnConfirm runs only on Conferma; Annulla or dismissing the dialog just closes it.
		/// YesNoMessage below differs only in its button labels.
		/// </summary>
		public override void ConfirmMessage(string msg, Action actionOnConfirm)
		{
			if (msg != null && msg != "")
			{
				context.RunOnUiThread(() =>
				{
					new AlertDialog.Builder(context)
					.SetMessage(Html.FromHtml(msg))
					.SetPositiveButton("Conferma", (c, e) =>
					{
						actionOnConfirm();
					})
					.SetNegativeButton("Annulla", (c, e) =>
					{
					})
					.Show();
				});
			}
		}
		public override void YesNoMessage(string msg, Action actionOnYes)
		{
			if (msg != null && msg != "")
			{
				context.RunOnUiThread(() =>
				{
					new AlertDialog.Builder(context)
					.SetMessage(Html.FromHtml(msg))
					.SetPositiveButton("Yes", (c, e) =>
					{
						actionOnYes();
					})
					.SetNegativeButton("No", (c, e) =>
					{
					})
					.Show();
				});
			}
		}
		/// <summary>
		/// option1 is the positive button and option2 the neutral one, each running its own action.
		/// There is no negative button, so backing out of the dialog runs neither action.
		/// </summary>
		public override void TwoChanceConfirmMessage(string msg, string option1, string option2, Action actionOn1, Action actionOn2)
		{
			if (msg != null && msg != "")
			{
				context.RunOnUiThread(() =>
				{
					new AlertDialog.Builder(context)
					.SetMessage(Html.FromHtml(msg))
					.SetPositiveButton(option1, (c, e) =>
					{
						actionOn1();
					})
					.SetNeutralButton(option2, (c, e) =>
					{
						actionOn2();
					})
					.Show();
				});
			}
		}
		/// <summary>
		/// Acts only when the current activity is a CustomerFragmentActivity, posting the matching
		/// activity method to its UI thread; in any other activity the call is ignored. The Update
		/// and Add methods that follow repeat this pattern and hand their lists straight to the
		/// activity.
		/// </summary>
		public override void UpdateCustomer()
		{
			if (context is CustomerFragmentActivity)
			{
				try
				{
					context.RunOnUiThread(() =>
					{
						(context as CustomerFragmentActivity).UpdateTabs();
					});
				}
				catch (System.Exception ex) { }
			}
		}
		public override void CustomerFound()
		{
			if (context is CustomerFragmentActivity)
			{
				try
				{
					context.RunOnUiThread(() =>
					{
						(context as CustomerFragmentActivity).CustomerFound();
					});
				}
				catch (System.Exception ex) { }
			}
		}
		public override void UpdateRewards()
		{
			if (context is CustomerFragmentActivity)
			{
				try
				{
					context.RunOnUiThread(() =>
					{
						(context as CustomerFragmentActivity).UpdateRewards();
					});
				}
				catch (System.Exception ex) { }
			}
		}
		public override void UpdateSubscriptions()
		{
			if (context is CustomerFragmentActivity)
			{
				try
				{
					context.RunOnUiThread(() =>
					{
						(context as CustomerFragmentActivity).UpdateSubscriptions();
					});
				}
				catch (System.Exception ex) { }
			}
		}
		public override void UpdateRepeatPurchases()
		{
			if (context is CustomerFragmentActivity)
			{
				try
				{
					context.RunOnUiThread(() =>
					{
						(context as CustomerFragmentActivity).UpdateRepeatPurchases();
					});
				}
				catch (System.Exception ex) { }
			}
		}

		public override void AddCustomerSubscription(List<Subscription> listSub)
		{
			if (context is CustomerFragmentActivity)
			{
				try
				{
					context.RunOnUiThread(() =>
					{
						(context as CustomerFragmentActivity).AddCustomerSubscription(listSub);
					});
				}
				catch (System.Exception ex) { }
			}
		}

		public override void AddCustomerRepeatPurchas(List<RepeatPurchas> listRep)
		{
			if (context is CustomerFragmentActivity)
			{
				try
				{
					context.RunOnUiThread(() =>
					{
						(context as CustomerFragmentActivity).AddCustomerRepeatPurchas(listRep);
					});
				}
				catch (System.Exception ex) { }
			}
		}

		/// <summary>
		/// Opens FragmentEditCustomer as a frameless dialog fragment over the customer activity;
		/// the tag names it in the fragment manager.
		/// </summary>
		public override void ShowCustomerSheet()
		{
			if (context is CustomerFragmentActivity)
			{
				try
				{
					context.RunOnUiThread(() =>
					{
						var ft = context.SupportFragmentManager.BeginTransaction();
						FragmentEditCustomer editCustomer = new FragmentEditCustomer();
						// The second argument is a theme resource id given as a literal.
						editCustomer.SetStyle(Android.Support.V4.App.DialogFragment.StyleNoFrame, 2131558678);
						editCustomer.Show(ft, "dialog_fragment_edit_customer");
					});
				}
				catch (System.Exception ex) { }
			}
		}

		/// <summary>
		/// The result is not inspected. CurrentCustomer is cleared first so no customer from the
		/// expired session is kept while the re-login dialog is showing.
		/// </summary>
		public override void UnauthorizedApiCall<T>(T result)
		{
			FCApp.FCData.CurrentCustomer = null;
			CallReLogin();
		}

		/// <summary>
		/// With two or more stores, a store picker appears and the customer activity opens only
		/// after DoSelectStoreForAdministrator calls back for the chosen store. With null, zero or
		/// one store it opens at once. In both cases the current activity is finished so Back does
		/// not return to it.
		/// </summary>
		public override void StartCustomerActivity(LoginResult result)
		{
			if (result.Stores != null && result.Stores.Count > 1)
			{
				var ft = context.SupportFragmentManager.BeginTransaction();
				FragmentSelectStore selectStore = new FragmentSelectStore(result.Stores,
					(storeID) =>
					{
						FCApp.Jobs.DoSelectStoreForAdministrator(storeID, () =>
						{
							context.StartActivity(typeof(CustomerFragmentActivity));
							context.Finish();
						});
					});
				selectStore.Show(ft, "dialog_fragment_selectStore");
			}
			else
			{
				context.StartActivity(typeof(CustomerFragmentActivity));
				context.Finish();
			}
		}
		/// <summary>
		/// Account info and configuration info open as dialog fragments over the current activity,
		/// which stays open.
		/// </summary>
		public override void ShowAccountInfoScreen(AccountInfoResult info)
		{
			var ft = context.SupportFragmentManager.BeginTransaction();
			InfoAccountFragment dialog = new InfoAccountFragment(info);
			dialog.Show(ft, "dialog_fragment_info_account");
		}
		public override void ShowConfigurationInfoScreen()
		{
			var ft = context.SupportFragmentManager.BeginTransaction();
			InfoConfigFragment dialog = new InfoConfigFragment();
			dialog.Show(ft, "dialog_fragment_info_config");
		}

		/// <summary>
		/// Finishing the current activity after starting LoginActivity keeps the expired screen out
		/// of the back stack.
		/// </summary>
		public override void GoBackToLoginScreen()
		{
			context.StartActivity(typeof(LoginActivity));
			context.Finish();
		}
	}
}
