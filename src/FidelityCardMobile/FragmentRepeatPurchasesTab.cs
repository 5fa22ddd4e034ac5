/*
 * Tab that shows the current customer's repeat purchases through a CustomerRepeatPurchasesAdapter,
 * along with a count label. Both come from FCApp.FCData.CurrentCustomerRepeatPurchases. UpdateTab
 * reloads them from that shared data, and AddCustomerRepeatPurchas opens the selection dialog for
 * a given list of offers.
 */
using System.Collections.Generic;

using Android.App;
using Android.OS;
using Android.Widget;
using Android.Views;
using FidelityCardMobileLibrary.Models;
using Android.Support.V4.App;

namespace FidelityCardMobile {
	public class FragmentRepeatPurchasesTab : FragmentTab {
		public ListView RepeatPurchasesListView;


		TextView activeRepeatPurchases;

		public override void OnCreate(Bundle savedInstanceState) {
			base.OnCreate(savedInstanceState);
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) {
			View view = inflater.Inflate(Resource.Layout.FragmentRepeatPurchasesTab, container, false);

			activeRepeatPurchases = view.FindViewById<TextView>(Resource.Id.activeSubscriptions);
			RepeatPurchasesListView = view.FindViewById<ListView>(Resource.Id.listViewSubscriptions);
			RepeatPurchasesListView.Adapter = new CustomerRepeatPurchasesAdapter(this, FCApp.FCData.CurrentCustomerRepeatPurchases);

			view.FindViewById<Button>(Resource.Id.btnAddSubscription).Click += (c, e) => {
				FCApp.Jobs.DoAddCustomerRepeatPurchases(false);
			};

			// UpdateTab reads the label and list view fields, so it can only run after they are
			// assigned just above.
			this.UpdateTab();

			return view;
		}

		public void AddCustomerRepeatPurchas(List<RepeatPurchas> listRep) {
			Android.Support.V4.App.FragmentTransaction transaction = Activity.SupportFragmentManager.BeginTransaction();
			var dialog = new FragmentAddRepeatPurchas(listRep);
			dialog.Show(transaction, "dialog_fragment_AddRepeatPurchas");
		}



		public override void UpdateTab() {
			// If the list is null, the label and the rows keep their previous content.
			if (FCApp.FCData.CurrentCustomerRepeatPurchases != null) {
				activeRepeatPurchases.Text = "Acquisti ripetuti attivi: " + FCApp.FCData.CurrentCustomerRepeatPurchases.Count;
				if (RepeatPurchasesListView.Adapter is CustomerRepeatPurchasesAdapter CustomerSubscriptionsAdapter) {
					// The adapter's list is replaced rather than edited, and the view is then told
					// to redraw.
					CustomerSubscriptionsAdapter.Items = FCApp.FCData.CurrentCustomerRepeatPurchases;
					CustomerSubscriptionsAdapter.NotifyDataSetChanged();
				}
			}
		}

	}
}
