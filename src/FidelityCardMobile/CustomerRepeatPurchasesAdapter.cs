/*
 * Shows the customer's repeat-purchase records as list rows, each with a purchase count and
 * buttons that send work to FCApp.Jobs by the row's CustomerRepeatPurchasID. Rows are inflated
 * through the activity of the owning FragmentRepeatPurchasesTab. That tab replaces Items and calls
 * NotifyDataSetChanged when the shared data changes. The adapter only reads the list and never
 * edits it.
 */
using Android.App;
using Android.Views;
using Android.Widget;
using System.Collections.Generic;
using FidelityCardMobileLibrary.Models;
using Android.Graphics;
using Android.Support.V4.App;

namespace FidelityCardMobile {
	public class CustomerRepeatPurchasesAdapter : BaseAdapter<CustomerRepeatPurchas> {
		/// <summary>
		/// This list backs the rows, and the tab reassigns it on refresh. A null list gives a Count
		/// of 0, so the list shows no rows.
		/// </summary>
		public List<CustomerRepeatPurchas> Items;

		FragmentRepeatPurchasesTab parentFragment;
		public CustomerRepeatPurchasesAdapter(FragmentRepeatPurchasesTab context, List<CustomerRepeatPurchas> items) {
			parentFragment = context;
			Items = items;
		}

		public override long GetItemId(int position) {
			return position;
		}
		public override CustomerRepeatPurchas this[int position] {
			get {
				return Items[position];
			}
		}
		public override int Count {
			get {
				if (Items != null)
					return Items.Count;
				else
					return 0;
			}
		}
		public override View GetView(int position, View convertView, ViewGroup parent) {
			View view = convertView;
			// A new row is inflated on every call, so each row gets its own set of click handlers
			// bound to its own record.
			RelativeLayout subscriptionView = (RelativeLayout)((Activity)parentFragment.Activity).LayoutInflater.Inflate(Resource.Layout.CustomerRepeatPurchasListItem, null);

			CustomerRepeatPurchas repeatPurchaseCustomer = Items[position];
			subscriptionView.FindViewById<TextView>(Resource.Id.name).Text = repeatPurchaseCustomer.RepeatPurchas.Name;
			subscriptionView.FindViewById<TextView>(Resource.Id.residuoSubscription).Text = "Acquistati: " + repeatPurchaseCustomer.ProductsConsumed;

			Button btnPremioDisponibile = subscriptionView.FindViewById<Button>(Resource.Id.renewBtn);
			ImageButton btnEditBalance = subscriptionView.FindViewById<ImageButton>(Resource.Id.editAcquistatiBtn);
			ImageButton btnModifyBalance = subscriptionView.FindViewById<ImageButton>(Resource.Id.modifyBalanceBtn);
			ImageButton btnRemove = subscriptionView.FindViewById<ImageButton>(Resource.Id.removeBtn);

			// The gift button replaces the add and edit actions once the count reaches the
			// threshold, also when several purchases added at once take it past.
			if (repeatPurchaseCustomer.ProductsConsumed >= repeatPurchaseCustomer.RepeatPurchas.Threshold)  {
				btnPremioDisponibile.Visibility = ViewStates.Visible;
				btnModifyBalance.Visibility = ViewStates.Invisible;
				btnEditBalance.Visibility = ViewStates.Invisible;
				btnPremioDisponibile.Text = "Ritiro premio";
			} else {
				btnPremioDisponibile.Visibility = ViewStates.Invisible;
				btnModifyBalance.Visibility = ViewStates.Visible;
				btnEditBalance.Visibility = ViewStates.Visible;
			}
			


			// This button is visible only when the threshold has been reached. It claims the gift
			// for this record.
			btnPremioDisponibile.Click += (c, e) => {
				FCApp.Jobs.DoAssignGift(repeatPurchaseCustomer.CustomerRepeatPurchasID);
			};
			// Aggiungi Valore Acquistati
			btnModifyBalance.Click += delegate {
				Android.Support.V4.App.FragmentTransaction transaction = parentFragment.Activity.SupportFragmentManager.BeginTransaction();
				// The dialog starts at 1, and its min and max are both 0, so it runs no range
				// check. Any whole number entered, for example 3, is passed as the amount to add.
				var dialog = new FragmentInputNumberDialog("Acquisti da aggiungere:", 1, 0,0, (int elemToIncrease) => {
					FCApp.Jobs.DoIncreaseCustomerRepeatPurchasProductsConsumed(repeatPurchaseCustomer.CustomerRepeatPurchasID, elemToIncrease);
				});
				dialog.Show(transaction, "dialog_fragment_InputNumber");
			};
			// Modifica valore Acquistati
			btnEditBalance.Click += delegate {
				Android.Support.V4.App.FragmentTransaction transaction = parentFragment.Activity.SupportFragmentManager.BeginTransaction();
				// The dialog opens with the current count. Its bounds are again 0 and 0, so the
				// entered number replaces the count without a range check.
				var dialog = new FragmentInputNumberDialog("Residuo:", repeatPurchaseCustomer.ProductsConsumed, 0, 0, (int newValue) => {
					FCApp.Jobs.DoEditCustomerRepeatPurchasProductsConsumed(repeatPurchaseCustomer.CustomerRepeatPurchasID, newValue);
				});
				dialog.Show(transaction, "dialog_fragment_InputNumber");
			};

			// Elimina Acquisto Ripetuto
			btnRemove.Click += (c, e) => {
				// Deletes the record at once, with no confirmation step.
				FCApp.Jobs.DoDeleteCustomerRepeatPurchas(repeatPurchaseCustomer.CustomerRepeatPurchasID);
			};
			return subscriptionView;
		}
	}
}
