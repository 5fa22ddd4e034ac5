/*
 * Dialog listing the current customer's rewards from FCApp.FCData.CurrentCustomerRewards. The
 * adapter receives this fragment so it can dismiss the dialog once a retire or book choice is
 * confirmed.
 */
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using FidelityCardMobileLibrary.Models;

namespace FidelityCardMobile {
	public class FragmentRewards : MyDialogFragment {

		public override void OnCreate(Bundle savedInstanceState) {
			base.OnCreate(savedInstanceState);
		}


		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) {
			View view = inflater.Inflate(Resource.Layout.FragmentRewards, container, false);

			var listView = view.FindViewById<ListView>(Resource.Id.rewaList);
			listView.Adapter = new CustomerRewardsAdapter(this, FCApp.FCData.CurrentCustomerRewards);

			Dialog.SetTitle("Premi disponibili:");

			return view;
		}



	}
}
