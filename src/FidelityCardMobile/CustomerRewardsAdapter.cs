/*
 * Lists the current customer's rewards as rows whose one button either retires or books the
 * reward, chosen by Reward.Available. A click asks for confirmation through FCApp.UI, dismisses
 * the parent FragmentRewards dialog, and then calls DoRetire_Book_Reward with the reward ID, the
 * Available flag and a third flag taken from ClaimingMode.
 */
using Android.App;
using Android.Views;
using Android.Widget;
using System.Collections.Generic;
using FidelityCardMobileLibrary.Models;

namespace FidelityCardMobile {
	public class CustomerRewardsAdapter : BaseAdapter<Reward> {
		public List<Reward> Items;

		FragmentRewards parentFragment;
		public CustomerRewardsAdapter(FragmentRewards parent, List<Reward> items) {
			parentFragment = parent;
			Items = items;
		}

		public override long GetItemId(int position) {
			return position;
		}
		public override Reward this[int position] {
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
			RelativeLayout rewardsView = (RelativeLayout)((Activity)parentFragment.Activity).LayoutInflater.Inflate(Resource.Layout.CustomerRewardListItem, null);

			Reward rew = Items[position];
			rewardsView.FindViewById<TextView>(Resource.Id.name).Text = rew.Name;
			rewardsView.FindViewById<TextView>(Resource.Id.points).Text = "Punti: " + rew.GetPointsDescription();

			Button btn = rewardsView.FindViewById<Button>(Resource.Id.retireBtn);

			// The click handlers use this value as it was when the row was built, so the row's
			// mode only changes when the row is redrawn.
			bool canRetire = rew.Available;
			string retireMsg;

			if (canRetire) {
				btn.Text = "Ritira";
				retireMsg = "Confermi il ritiro del premio ?";
			} else {
				btn.Text = "Prenota";
				retireMsg = "Confermi la prenotazione del premio ?";
			}


			btn.Click += delegate {
				// Mode 3 offers two choices: the first passes true as the third argument and the
				// second passes false. Any other mode shows one confirmation and passes true only
				// for mode 1, so mode 2, for example, passes false.
				if (rew.ClaimingMode == 3) {
					FCApp.UI.TwoChanceConfirmMessage("Modalità di ritiro premio:", "Senza contributo", "Con contributo",
						delegate {
							parentFragment.Dismiss();
							FCApp.Jobs.DoRetire_Book_Reward(rew.RewardID, canRetire, true);
						},
						delegate {
							parentFragment.Dismiss();
							FCApp.Jobs.DoRetire_Book_Reward(rew.RewardID, canRetire, false);
						}
					);
				} else {
					FCApp.UI.ConfirmMessage(retireMsg, delegate {
						parentFragment.Dismiss();
						FCApp.Jobs.DoRetire_Book_Reward(rew.RewardID, canRetire, rew.ClaimingMode == 1);
					});
				}
			};
			return rewardsView;
		}
	}
}
