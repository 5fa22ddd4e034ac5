/*
 * Dialog for recharging a customer other than the open one. The user picks the customer through a
 * FragmentSearchCustomer dialog, types an amount and confirms. The search callback stores the
 * choice in selectedCustomer and shows the name. The recharge button does nothing but warn until
 * that field is set.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using FidelityCardMobile.PlatformSpecific;
using Android.Hardware.Fingerprints;
using FidelityCardMobileLibrary;
using FidelityCardMobileLibrary.Models;
using Android.Graphics;

namespace FidelityCardMobile {
	public class FragmentRechargeOtherCustomer : MyDialogFragment {

		/// <summary>
		/// This stays null until a search returns a customer, and each later result replaces it.
		/// </summary>
		Customer selectedCustomer = null;

		public override void OnCreate(Bundle savedInstanceState) {
			base.OnCreate(savedInstanceState);
		}


		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) {
			View v = inflater.Inflate(Resource.Layout.FragmentRechargeOtherCustomer, container, false);

			TextView etAmountToRecharge = v.FindViewById<TextView>(Resource.Id.amountToRecharge_editText);
			TextView tvCustomerToRecharge = v.FindViewById<TextView>(Resource.Id.customerName);
			tvCustomerToRecharge.Text = "";

			v.FindViewById<Button>(Resource.Id.btnRecharge).Click += delegate {
				if (selectedCustomer == null) {
					FCApp.UI.ShowMessage("E' necessario selezionare il cliente da ricaricare!");
					return;
				}
				// The amount is sent as raw text; this dialog does no parsing or checking of it.
				FCApp.Jobs.DoRechargeOtherCustomer(etAmountToRecharge.Text, selectedCustomer.CustomerID);
				this.Dismiss();
				Activity.HideSoftKeyboard();
			};
			v.FindViewById<Button>(Resource.Id.btnCloseDialogRecharge).Click += delegate {
				this.Dismiss();
				Activity.HideSoftKeyboard();
			};

			// Opens the search dialog on top of this one. If the user searches again, the last
			// customer chosen is the one recharged.
			v.FindViewById<ImageButton>(Resource.Id.btnSearchCustomerToRecharge).Click += delegate {
				Android.Support.V4.App.FragmentTransaction transaction = Activity.SupportFragmentManager.BeginTransaction();
				var dialog = new FragmentSearchCustomer((Customer customerFound) => {
					selectedCustomer = customerFound;
					tvCustomerToRecharge.Text = selectedCustomer.FirstName + " " + selectedCustomer.LastName;
				});
				dialog.Show(transaction, "dialog_fragment_search_customer");
			};
			
		   

			Dialog.SetTitle("Ricarica un altro cliente");
			etAmountToRecharge.RequestFocus();
			Dialog.Window.SetSoftInputMode(SoftInput.AdjustResize);

		   
			return v;
		}

		public override void OnDismiss(IDialogInterface dialog) {
			base.OnDismiss(dialog);
			Activity.HideSoftKeyboard();
		}
	}
}
