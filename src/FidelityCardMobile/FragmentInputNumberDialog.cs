/*
 * Dialog that asks for one whole number, prefilled with startValue, and passes it to the callback
 * given at construction. A maxValue of 0 turns the range check off, so callers that pass 0 for
 * both bounds accept any integer. Before the callback runs, the dialog closes and hides the soft
 * keyboard.
 */
using System;


using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using FidelityCardMobileLibrary.Models;
using FidelityCardMobile.PlatformSpecific;

namespace FidelityCardMobile {
	public class FragmentInputNumberDialog : MyDialogFragment {

		string title;
		int minValue;
		int maxValue;
		int startValue;
		Action<int> callBack;

		public FragmentInputNumberDialog(string title, int startValue, int minValue, int maxValue, Action<int> callBack) {
			this.title = title;
			this.minValue = minValue;
			this.maxValue = maxValue;
			this.startValue = startValue;
			this.callBack = callBack;
		}

		public override void OnCreate(Bundle savedInstanceState) {
			base.OnCreate(savedInstanceState);
		}
		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) {
			View view = inflater.Inflate(Resource.Layout.FragmentInputNumber, container, false);

			EditText etValue = view.FindViewById<EditText>(Resource.Id.addSubscriptionQtyToAdd);
			etValue.Text = startValue.ToString();
			
			etValue.RequestFocus();
			Dialog.Window.SetSoftInputMode(SoftInput.AdjustResize);


			view.FindViewById<Button>(Resource.Id.btnConferm).Click += (c, e) => {
				if (etValue.Text == "")
					return;
				// Text that is not a whole number keeps the dialog open too.
				if (int.TryParse(etValue.Text, out int elemToSubtract)) {
					// Both bounds are inclusive: with min 1 and max 5, the values 1 and 5 pass,
					// while 6 shows the message and returns.
					if (maxValue != 0) {
						if (elemToSubtract < minValue || elemToSubtract > maxValue) {
							FCApp.UI.ShowMessage($"Il valore deve essere compreso tra {minValue} e {maxValue}!");
							return;
						}
					}
				} else {
					return;
				}
				
				// Dismiss runs before callBack, so any work the callback starts runs with this
				// dialog already closed.
				this.Activity.HideSoftKeyboard();
				this.Dismiss();
				callBack(elemToSubtract);

			};

			view.FindViewById<Button>(Resource.Id.btnClose).Click += (c, e) => {
				this.Dismiss();
			};

			Dialog.Window.RequestFeature(WindowFeatures.NoTitle);
			var titleTextView = view.FindViewById<TextView>(Resource.Id.titleDialog);
			titleTextView.Text = title;

			return view;
		}

		public override void OnDismiss(IDialogInterface dialog) {
			base.OnDismiss(dialog);
			Activity.HideSoftKeyboard();
		}
	}
}
