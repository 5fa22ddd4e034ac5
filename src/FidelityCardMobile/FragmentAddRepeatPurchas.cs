/*
 * Dialog that lists the repeat-purchase offers passed to its constructor. When one is tapped, it
 * asks FCApp.Jobs to add that offer to the current customer and then closes.
 * FragmentRepeatPurchasesTab.AddCustomerRepeatPurchas is what opens it.
 */
using System.Collections.Generic;

using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using FidelityCardMobileLibrary.Models;

namespace FidelityCardMobile {
	public class FragmentAddRepeatPurchas : MyDialogFragment {

		List<RepeatPurchas> subscriptions;

		public FragmentAddRepeatPurchas(List<RepeatPurchas> listSub) {
			subscriptions = listSub;
		}

		public override void OnCreate(Bundle savedInstanceState) {
			base.OnCreate(savedInstanceState);
		}


		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) {
			View view = inflater.Inflate(Resource.Layout.FragmentAddRepeatPurchas, container, false);

			var listView = view.FindViewById<ListView>(Resource.Id.listviewItem);
			listView.Adapter = new RepeatPurchasAdapter(Activity, subscriptions);
			listView.ItemClick += ListViewItemClick;

			this.Dialog.SetTitle("Seleziona un acquisto rip.");

			return view;
		}

		void ListViewItemClick(object sender, AdapterView.ItemClickEventArgs e) {
			// e.Position indexes the same list the adapter displays, so the ID sent matches the
			// tapped row.
			FCApp.Jobs.DoAddNewCustomerRepeatPurchas(subscriptions[e.Position].RepeatPurchasID);
			this.Dismiss();
		}

	}
}
