/*
 * Tab for the current customer's accumulated discount. One field sends an amount spent to
 * Jobs.DoLoadDiscountByAmountSpent, and the other sends an amount to pay to
 * Jobs.DoPayUsingDiscountCredit, both as raw text. UpdateTab shows DiscountCredit as currency and
 * clears both fields on view creation and on each resume.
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
	public class FragmentDiscountsTab : FragmentTab
	{
		TextView tvDiscount;
		EditText etAmountSpent, etAmountToPay;

		public FragmentDiscountsTab()
		{}

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container,
			Bundle savedInstanceState)
		{
			View view = inflater.Inflate(Resource.Layout.DiscountsTab, container, false);

			tvDiscount = view.FindViewById<TextView>(Resource.Id.tvDiscountSale);
			etAmountSpent = view.FindViewById<EditText>(Resource.Id.etDiscountPurchasesAmount);
			etAmountToPay = view.FindViewById<EditText>(Resource.Id.etDiscountPayAmount);
			
			view.FindViewById<Button>(Resource.Id.btLoadDiscountInfo).Click += (c, e) =>
			{
				FCApp.Jobs.DoLoadDiscountByAmountSpent(etAmountSpent.Text);
			};;

			view.FindViewById<Button>(Resource.Id.btDiscountPayWithCredit).Click += (c, e) =>
			{
				FCApp.Jobs.DoPayUsingDiscountCredit(etAmountToPay.Text);
			};

			// Called before returning the view so the label is filled even before OnResume runs.
			this.UpdateTab();

			return view;
		}

		public override void OnResume()
		{
			base.OnResume();
			this.UpdateTab();
		}

		/// <summary>
		/// With no customer loaded, the previous text is left as it was; the keyboard is hidden
		/// either way.
		/// </summary>
		public override void UpdateTab()
		{
			this.Activity.HideSoftKeyboard();

			if (FCApp.FCData.CurrentCustomer != null)
			{
				this.tvDiscount.Text = string.Format("Sconto accumulato: {0}", FCApp.FCData.CurrentCustomer.DiscountCredit.ToString("C2"));
				this.etAmountSpent.Text = "";
				this.etAmountToPay.Text = "";
			}

		}

	}
}
