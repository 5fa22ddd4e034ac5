/*
 * Shows the current customer's subscriptions as rows with the remaining balance. Each row has
 * buttons to renew, subtract, edit or delete, and each sends the row's CustomerSubscriptionID to
 * FCApp.Jobs. Rows are inflated through the activity of the owning FragmentSubscriptionsTab. The
 * two number dialogs take their limits from the subscription as it was when the row was built.
 */
using Android.App;
using Android.Views;
using Android.Widget;
using System.Collections.Generic;
using FidelityCardMobileLibrary.Models;
using Android.Graphics;
using Android.Support.V4.App;

namespace FidelityCardMobile {
	public class CustomerSubscriptionsAdapter : BaseAdapter<CustomerSubscription> {
		public List<CustomerSubscription> Items;

		FragmentSubscriptionsTab parentFragment;
		public CustomerSubscriptionsAdapter(FragmentSubscriptionsTab context, List<CustomerSubscription> items) {
			parentFragment = context;
			Items = items;
		}

		public override long GetItemId(int position) {
			return position;
		}
		public override CustomerSubscription this[int position] {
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
			RelativeLayout subscriptionView = (RelativeLayout)((Activity)parentFragment.Activity).LayoutInflater.Inflate(Resource.Layout.CustomerSubscriptionListItem, null);

			CustomerSubscription abbonamentoCliente = Items[position];
			subscriptionView.FindViewById<TextView>(Resource.Id.name).Text = abbonamentoCliente.Subscription.Name;
			subscriptionView.FindViewById<TextView>(Resource.Id.residuoSubscription).Text = "Residuo: " + abbonamentoCliente.AvailableProducts;
			
			Button btnPremioDisponibile = subscriptionView.FindViewById<Button>(Resource.Id.renewBtn);
			ImageButton btnEditBalance = subscriptionView.FindViewById<ImageButton>(Resource.Id.editBalanceBtn);
			ImageButton btnModifyBalance = subscriptionView.FindViewById<ImageButton>(Resource.Id.modifyBalanceBtn);
			ImageButton btnRemove = subscriptionView.FindViewById<ImageButton>(Resource.Id.removeBtn);

			// Only a balance of exactly 0 shows the renew button. A balance of 1 or more shows the
			// subtract and edit buttons instead.
			if (abbonamentoCliente.AvailableProducts == 0) {
				btnPremioDisponibile.Visibility = ViewStates.Visible;
				btnModifyBalance.Visibility = ViewStates.Invisible;
				btnEditBalance.Visibility = ViewStates.Invisible;
			} else {
				btnPremioDisponibile.Visibility = ViewStates.Invisible;
				btnModifyBalance.Visibility = ViewStates.Visible;
				btnEditBalance.Visibility = ViewStates.Visible;
			}
			


			// Rinnova Abbonamento
			btnPremioDisponibile.Click += (c, e) => {
				FCApp.Jobs.DoRenewCustomerSubscription(abbonamentoCliente.CustomerSubscriptionID);
			};
			// Sottarre valore Residuo abbonamento
			btnModifyBalance.Click += delegate {
				Android.Support.V4.App.FragmentTransaction transaction = parentFragment.Activity.SupportFragmentManager.BeginTransaction();
				// The bounds run from 1 to AvailableProducts. With 5 left, entering 6 or 0 shows
				// the range message and keeps the dialog open. This button is hidden at a balance
				// of 0, which as a max would turn the range check off.
				var dialog = new FragmentInputNumberDialog("Quantità da sottrarre:", 1, 1, abbonamentoCliente.AvailableProducts, (int elemToSubtract) => {
					FCApp.Jobs.DoDecreaseCustomerSubscriptionAvailableProducts(abbonamentoCliente.CustomerSubscriptionID, elemToSubtract);
				});
				dialog.Show(transaction, "dialog_fragment_InputNumber");
			};
			// Modifica valore residuo abbonamento
			btnEditBalance.Click += delegate {
				Android.Support.V4.App.FragmentTransaction transaction = parentFragment.Activity.SupportFragmentManager.BeginTransaction();
				// The bounds run from 1 to Subscription.Quantity. If Quantity is 0, the dialog
				// skips the range check.
				var dialog = new FragmentInputNumberDialog("Residuo:", abbonamentoCliente.AvailableProducts, 1, abbonamentoCliente.Subscription.Quantity, (int newValue) => {
					FCApp.Jobs.DoEditCustomerSubscriptionAvailableProducts(abbonamentoCliente.CustomerSubscriptionID, newValue);
				});
				dialog.Show(transaction, "dialog_fragment_InputNumberfragment_Rewards");
			};

			// Elimina Abbonamento
			btnRemove.Click += (c, e) => {
				// Deletes the subscription at once, with no confirmation.
				FCApp.Jobs.DoDeleteCustomerSubscription(abbonamentoCliente.CustomerSubscriptionID);
			};
			return subscriptionView;
		}
	}
}
