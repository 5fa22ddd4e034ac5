/*
 * Tab showing the current customer's credit, with two recharge fields and a list of two operations
 * that open dialogs. Both recharge buttons send raw field text to Jobs.DoRechargeCredit and differ
 * only in the flag. UpdateTab refreshes the balance and clears the fields. It runs when the view
 * is built and on every resume.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Support.V4.App;
using FragmentManager = Android.Support.V4.App.FragmentManager;
using FragmentTransaction = Android.Support.V4.App.FragmentTransaction;
using DialogFragment = Android.Support.V4.App.DialogFragment;
using Android.Support.V7.App;
using Android.Support.V4.View;
using Java.Interop;

using FidelityCardMobile.PlatformSpecific;
using Android.Support.V7.App;
using Android.Support.V4.View;

using Android.Text;

using FidelityCardMobileLibrary.Models;
using FidelityCardMobileLibrary;

namespace FidelityCardMobile
{
	public class FragmentCreditTab : FragmentTab
	{
		TextView tvCredit;
		EditText etAmountSpent, etAmountToRecharge;

		/// <summary>
		/// Order must match the switch in ListViewItemClick: index 0 opens credit-to-points and
		/// index 1 opens recharging another customer.
		/// </summary>
		string[] opItems = new string[] { "Conversione del credito in punti", "Ricarica un altro cliente" };


		public FragmentCreditTab()
		{ }

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container,
			Bundle savedInstanceState)
		{
			View view = inflater.Inflate(Resource.Layout.CreditTab, container, false);

			tvCredit = view.FindViewById<TextView>(Resource.Id.tvCreditCredit);
			etAmountSpent = view.FindViewById<EditText>(Resource.Id.etCreditPurchasesAmount);
			etAmountToRecharge = view.FindViewById<EditText>(Resource.Id.etCreditRechargeAmount);

			ListView operationListView = view.FindViewById<ListView>(Resource.Id.creditOperationListView);
			operationListView.Adapter = new ListOperationsAdapter(this.Activity, opItems);

			operationListView.ItemClick += ListViewItemClick;

			// false goes with the amount-spent field; the other button passes true with the
			// recharge-amount field.
			view.FindViewById<Button>(Resource.Id.btRechargeCredit).Click += (c, e) =>
			{
				FCApp.Jobs.DoRechargeCredit(etAmountSpent.Text, false);
			};

			view.FindViewById<Button>(Resource.Id.btRechargeCreditOtherCustomer).Click += (c, e) =>
			{
				FCApp.Jobs.DoRechargeCredit(etAmountToRecharge.Text, true);
			};
			this.UpdateTab();


			return view;

		}

		void ListViewItemClick(object sender, AdapterView.ItemClickEventArgs e)
		{
			int position = e.Position;
			// A fresh transaction is created per tap, and Show adds and commits it. Both dialogs
			// share the tag "dialog_fragment".
			FragmentTransaction ft = this.Activity.SupportFragmentManager.BeginTransaction();

			switch (position)
			{
				//conversione crediti in punti
				case 0:
					DialogFragment fragcon = new FragmentCreditToPoints();
					fragcon.Show(ft, "dialog_fragment");
					break;

				//ricarica crediti altri clienti
				case 1:
					DialogFragment frag = new FragmentRechargeOtherCustomer();
					frag.Show(ft, "dialog_fragment");
					break;
			}
		}


		public override void OnResume()
		{
			base.OnResume();
			this.UpdateTab();
		}

		public override void UpdateTab()
		{
			// Hides the keyboard first so it does not stay open after an operation refreshes the
			// tab. With no current customer, the balance and fields keep their previous contents.
			this.Activity.HideSoftKeyboard();

			if (FCApp.FCData.CurrentCustomer != null)
			{
				this.tvCredit.Text = string.Format("Credito: {0}", FCApp.FCData.CurrentCustomer.Credit.ToString("C2"));
				this.etAmountSpent.Text = "";
				this.etAmountToRecharge.Text = "";
			}
		}

	}
}
