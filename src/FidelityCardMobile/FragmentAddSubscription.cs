/*
 * Dialog that lists the subscriptions passed to its constructor. When one is tapped, it asks
 * FCApp.Jobs to add that subscription to the current customer and then closes.
 */
using System.Collections.Generic;

using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using FidelityCardMobileLibrary.Models;

namespace FidelityCardMobile {
	public class FragmentAddSubscription : MyDialogFragment {

			List<Subscription> subscriptions;

			public FragmentAddSubscription(List<Subscription> listSub) {
				subscriptions = listSub;
			}

		public override void OnCreate(Bundle savedInstanceState) {
			base.OnCreate(savedInstanceState);
		}


		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) {
			View view = inflater.Inflate(Resource.Layout.FragmentAddSubscription, container, false);

			var listView = view.FindViewById<ListView>(Resource.Id.addSubList);
			listView.Adapter = new SubscriptionAdapter(Activity, subscriptions);
			listView.ItemClick += ListViewItemClick;

			this.Dialog.SetTitle("Seleziona un abbonamento");

			return view;
		}

		void ListViewItemClick(object sender, AdapterView.ItemClickEventArgs e) {
			// The tapped row's position indexes the same list the SubscriptionAdapter shows, so
			// the SubscriptionID sent belongs to that row.
			FCApp.Jobs.DoAddNewCustomerSubscription(subscriptions[e.Position].SubscriptionID);
			this.Dismiss();
		}

	}
}
