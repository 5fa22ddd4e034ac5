/*
 * Tab for the current customer's points. It shows the balance, sends an amount spent to
 * Jobs.DoLoadPointsByAmountSpent, and lists four operations that each open a dialog.
 * UpdateRewardsCount rewrites the first list entry with the number of rewards. UpdateTab refreshes
 * the balance and clears the amount field on view creation and every resume.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Support.V4.App;
using Fragment = Android.Support.V4.App.Fragment;
using FragmentManager = Android.Support.V4.App.FragmentManager;
using FragmentTransaction = Android.Support.V4.App.FragmentTransaction;
using DialogFragment = Android.Support.V4.App.DialogFragment;
using Java.Interop;
using System.Linq;

using FidelityCardMobile.PlatformSpecific;
using Android.Support.V7.App;
using Android.Support.V4.View;

using Android.Support.V7.App;

using FidelityCardMobileLibrary.Models;

namespace FidelityCardMobile
{
	public class FragmentPointsTab : FragmentTab
	{
		TextView tvPointsBalance;
		EditText tvAmount;

		/// <summary>
		/// Indexes must match the switch in ListViewItemClick. The adapter holds this same array
		/// instance, so UpdateRewardsCount overwriting entry 0 changes this array too.
		/// </summary>
		string[] opItems = new string[] { "Premi", "Acquisto Punti", "Conversione dei Punti in Credito", "Pagamento con i Punti" };
		ListView operationListView;

		public FragmentPointsTab()
		{ }

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container,
			Bundle savedInstanceState)
		{
			View view = inflater.Inflate(Resource.Layout.PointsTab, container, false);


			tvPointsBalance = view.FindViewById<TextView>(Resource.Id.tvPointsBalance);
			tvAmount = view.FindViewById<EditText>(Resource.Id.etPointsPurchasesAmount);

			operationListView = view.FindViewById<ListView>(Resource.Id.pointsOperationListView);
			operationListView.Adapter = new ListOperationsAdapter(this.Activity, opItems);

			operationListView.ItemClick += ListViewItemClick;

			view.FindViewById<Button>(Resource.Id.btLoadPointsInfo).Click += (c, e) =>
			{
				FCApp.Jobs.DoLoadPointsByAmountSpent(tvAmount.Text);
			};

			this.UpdateTab();

			return view;

		}

		void ListViewItemClick(object sender, AdapterView.ItemClickEventArgs e)
		{
			int position = e.Position;
			// Each dialog gets its own tag, and Show adds and commits this transaction.
			FragmentTransaction ft = this.Activity.SupportFragmentManager.BeginTransaction();

			// Create and show the dialog.


			switch (position)
			{
				// premi
				case 0:
					// The rewards dialog opens only when the list is loaded and non-empty;
					// otherwise the tap does nothing.
					if ((FCApp.FCData.CurrentCustomerRewards != null) && (FCApp.FCData.CurrentCustomerRewards.Count > 0))
					{
						DialogFragment frag = new FragmentRewards();
						frag.Show(ft, "dialog_fragment_Rewards");
					}
					break;

				// acquisto punti AppUse
				case 1:
					DialogFragment fragbp = new FragmentBuyPoints();
					fragbp.Show(ft, "dialog_fragment_buyPoints");
					break;

				// conversione in crediti
				case 2:
					DialogFragment fragcon = new FragmentPointsToCredit();
					fragcon.Show(ft, "dialog_fragment_pointsToCredit");
					break;

				//pagamento con i punti
				case 3:
					DialogFragment frag1 = new FragmentPayWithPoints();
					frag1.Show(ft, "dialog_fragment_payWithPoints");
					break;
			}

		}

		/// <summary>
		/// Assumes the view is built and CurrentCustomerRewards is not null. For example, three
		/// rewards turn entry 0 into "Premi (3)". NotifyDataSetChanged makes the list redraw the
		/// new text.
		/// </summary>
		public void UpdateRewardsCount()
		{
			(operationListView.Adapter as ListOperationsAdapter).Items[0] = string.Format("Premi ({0})", FCApp.FCData.CurrentCustomerRewards.Count().ToString());

			(this.operationListView.Adapter as ListOperationsAdapter).NotifyDataSetChanged();
		}

		public override void OnResume()
		{
			base.OnResume();
			this.UpdateTab();
		}

		public override void UpdateTab()
		{
			this.Activity.HideSoftKeyboard();

			// With no customer, the previous balance text stays in place.
			if (FCApp.FCData.CurrentCustomer != null)
			{
				this.tvPointsBalance.Text = string.Format("Saldo Punti: {0}", FidelityCardMobileLibrary.Utils.PointsToString(FCApp.FCData.CurrentCustomer.Points));
				this.tvAmount.Text = "";
			}
		}
	}
}
