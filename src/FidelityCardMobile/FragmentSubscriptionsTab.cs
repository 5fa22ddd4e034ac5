/*
 * Tab listing the current customer's subscriptions through a CustomerSubscriptionsAdapter fed from
 * FCData.CurrentCustomerSubscriptions. The insert button calls
 * Jobs.DoAddCustomerSubscriptions(false). AddCustomerSubscription opens FragmentAddSubscription
 * with a given list. UpdateTab rebinds the adapter to the current list and shows its count.
 */
using System;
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
using System.Collections.Generic;

using FidelityCardMobile.PlatformSpecific;
using Android.Support.V7.App;
using Android.Support.V4.View;

using Android.Text;
using FidelityCardMobileLibrary.Models;

namespace FidelityCardMobile
{
	public class FragmentSubscriptionsTab : FragmentTab
	{
		public ListView SubscriptionListView;
		TextView activeSubscriptions;

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container,
			Bundle savedInstanceState)
		{
			View view = inflater.Inflate(Resource.Layout.SubscriptionsTab, container, false);

			this.activeSubscriptions = view.FindViewById<TextView>(Resource.Id.tvActiveSubscriptionsSubscription);
			this.SubscriptionListView = view.FindViewById<ListView>(Resource.Id.subscriptionListView);
			// The adapter gets the list as it stands when the view is built; UpdateTab replaces it
			// with whatever FCData holds later.
			this.SubscriptionListView.Adapter = new CustomerSubscriptionsAdapter(this, FCApp.FCData.CurrentCustomerSubscriptions);

			view.FindViewById<Button>(Resource.Id.btInsertSubscription).Click += (object sender, EventArgs e) =>
			{
				FCApp.Jobs.DoAddCustomerSubscriptions(false);
			};

			this.UpdateTab();

			return view;

		}

		public void AddCustomerSubscription(List<Subscription> listSub)
		{
            FragmentTransaction ft = this.Activity.SupportFragmentManager.BeginTransaction();
		    DialogFragment frag = new FragmentAddSubscription(listSub);
		    frag.Show(ft, "dialog_fragment_AddSubscription");
		}

		/// <summary>
		/// Items is reassigned rather than relying on the first reference, so a list object
		/// replaced in FCData is picked up; a null list leaves the tab untouched. Unlike the other
		/// tabs, this one does not hide the keyboard and is not refreshed from OnResume.
		/// </summary>
		public override void UpdateTab()
		{
			if (FCApp.FCData.CurrentCustomerSubscriptions != null)
			{
				this.activeSubscriptions.Text = string.Format("Abbonamenti attivi: {0}", FCApp.FCData.CurrentCustomerSubscriptions.Count.ToString());
				(this.SubscriptionListView.Adapter as CustomerSubscriptionsAdapter).Items = FCApp.FCData.CurrentCustomerSubscriptions;
				(this.SubscriptionListView.Adapter as CustomerSubscriptionsAdapter).NotifyDataSetChanged();
			}
		}

	}
}
