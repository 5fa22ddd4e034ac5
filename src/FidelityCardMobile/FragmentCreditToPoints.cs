/*
 * Dialog converting an amount of credit into points. The user types an amount, and a label shows
 * the points it would yield as they type. Confirm passes the raw text to Jobs.DoCreditToPoints and
 * closes. The keyboard is shown on open and hidden on confirm, cancel and dismiss.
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

namespace FidelityCardMobile
{
    public class FragmentCreditToPoints : MyDialogFragment
    {
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.CreditToPoints, container, false);

            var tvAmountToConvert = view.FindViewById<TextView>(Resource.Id.tvCreditToPointAmount);
            var tvPoints = view.FindViewById<TextView>(Resource.Id.tvTextCreditToPointPoints);

            view.FindViewById<Button>(Resource.Id.btCreditToPointConfirm).Click += (c, e) =>
            {
                // Only the raw text is sent; parsing is left to DoCreditToPoints, and the preview
                // value is not reused.
                FCApp.Jobs.DoCreditToPoints(tvAmountToConvert.Text);
                this.Dismiss();

                this.Activity.HideSoftKeyboard();

            };

            view.FindViewById<Button>(Resource.Id.btCreditToPointCancel).Click += (c, e) =>
            {
                this.Dismiss();
                this.Activity.HideSoftKeyboard();
            };

            this.Dialog.SetTitle("Conv. credito in punti");

            tvAmountToConvert.RequestFocus();
            // Opens the keyboard together with the dialog, since the amount field already has
            // focus.
            this.Dialog.Window.SetSoftInputMode(SoftInput.StateVisible);
            tvPoints.Text = "Punti:";

            // Points are the amount divided by PointPurchaisingCost, the same rate
            // FragmentBuyPoints multiplies by, so the two conversions are inverses. For example,
            // 5.00 at 0.10 gives 50 points. Empty or invalid text resets the label. A zero rate
            // makes the decimal division throw DivideByZeroException.
            tvAmountToConvert.AfterTextChanged += (object sender, Android.Text.AfterTextChangedEventArgs args) =>
            {
                decimal result;
                decimal amountConvert;

                if (decimal.TryParse(tvAmountToConvert.Text, out amountConvert))
                {
                    result = amountConvert / FCApp.FCData.CurrentCustomerCustomersGroup.PointPurchaisingCost;
                    tvPoints.Text = "Punti: " + FidelityCardMobileLibrary.Utils.PointsToString(result);
                }
                else
                    tvPoints.Text = "Punti:";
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
