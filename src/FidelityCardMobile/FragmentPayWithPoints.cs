/*
 * Dialog for paying an amount with points. The user types the amount, and a label shows the points
 * needed as they type. Confirm passes the raw text to Jobs.DoPayWithPoints and closes. The
 * keyboard is shown on open and hidden on confirm, cancel and dismiss.
 */
using Android.Support.V4.App;
using Fragment = Android.Support.V4.App.Fragment;
using FragmentManager = Android.Support.V4.App.FragmentManager;
using FragmentTransaction = Android.Support.V4.App.FragmentTransaction;

using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Java.Interop;

using Android.Support.V7.App;
using Android.Support.V4.View;

using FidelityCardMobile.PlatformSpecific;
using Android.Text;

using Android.Content;
using FidelityCardMobileLibrary;

namespace FidelityCardMobile
{
    public class FragmentPayWithPoints : MyDialogFragment
    {
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.PayWithPoints, container, false);

            var etAmountToPay = view.FindViewById<TextView>(Resource.Id.tvTextPayPointsAmount);
            var tvPointsNeeded = view.FindViewById<TextView>(Resource.Id.tvTextPayPointsPoints);


            view.FindViewById<Button>(Resource.Id.btPayPointsConfirm).Click += (c, e) =>
            {
                // Sends the typed text unparsed; the points estimate shown below is display only
                // and is not passed on.
                FCApp.Jobs.DoPayWithPoints(etAmountToPay.Text);
                this.Dismiss();
                this.Activity.HideSoftKeyboard();
            };

            view.FindViewById<Button>(Resource.Id.btPayPointsCancel).Click += (c, e) =>
            {
                this.Dismiss();
                this.Activity.HideSoftKeyboard();
            };

            this.Dialog.SetTitle("Pagamento con i punti");
            etAmountToPay.RequestFocus();

            // Opens the keyboard with the dialog, since the amount field already has focus.
            this.Dialog.Window.SetSoftInputMode(SoftInput.StateVisible);

            tvPointsNeeded.Text = "Punti necessari:";

            // Points needed are the amount divided by PointValue, the per-point value that
            // FragmentPointsToCredit multiplies by. For example, 12.00 with a PointValue of 0.05
            // needs 240 points. Empty or unparseable text resets the label, and a zero PointValue
            // makes the division throw.
            etAmountToPay.AfterTextChanged += (object sender, Android.Text.AfterTextChangedEventArgs args) =>
            {
                decimal result;
                decimal amount;

                if (decimal.TryParse(etAmountToPay.Text, out amount))
                {
                    result = amount / FCApp.FCData.CurrentCustomerCustomersGroup.PointValue;
                    tvPointsNeeded.Text = "Punti necessari: " + FidelityCardMobileLibrary.Utils.PointsToString(result);
                }
                else
                    tvPointsNeeded.Text = "Punti necessari:";
            };

            return view;
            
        }

        public override void OnDismiss(Android.Content.IDialogInterface dialog)
        {
            base.OnDismiss(dialog);
            this.Activity.HideSoftKeyboard();
        }
    }
}
