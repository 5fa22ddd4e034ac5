/*
 * Dialog converting points into credit. The user types a point count, and a label shows the
 * resulting amount as they type. Confirm passes the raw text to Jobs.DoPointsToCredit and closes.
 * The keyboard opens with the dialog and is hidden on confirm, cancel and dismiss.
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
    public class FragmentPointsToCredit : MyDialogFragment
    {
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.PointsToCredit, container, false);

            var tvPointToConvert = view.FindViewById<TextView>(Resource.Id.etPointToCreditAppointment);
            var tvCost = view.FindViewById<TextView>(Resource.Id.tvTextPointToCreditCredit);


            view.FindViewById<Button>(Resource.Id.btPointToCreditConfirm).Click += (c, e) =>
            {
                // The raw text goes to Jobs; the previewed amount is not reused.
                FCApp.Jobs.DoPointsToCredit(tvPointToConvert.Text);
                this.Dismiss();
                this.Activity.HideSoftKeyboard();
            };

            view.FindViewById<Button>(Resource.Id.btPointToCreditCancel).Click += (c, e) =>
            {
                this.Dismiss();
                this.Activity.HideSoftKeyboard();
            };

            this.Dialog.SetTitle("Conv. dei punti in credito");
            tvPointToConvert.RequestFocus();
            this.Dialog.Window.SetSoftInputMode(SoftInput.StateVisible);

            tvCost.Text = "Importo convertito:";

            // The amount is the point count times PointValue, formatted as currency, the inverse
            // of the division in FragmentPayWithPoints. For example, 200 points at 0.05 gives
            // 10.00. Fractional point counts also parse, and empty or invalid text resets the
            // label.
            tvPointToConvert.AfterTextChanged += (object sender, Android.Text.AfterTextChangedEventArgs args) =>
            {
                decimal result;

                if (decimal.TryParse(tvPointToConvert.Text, out result))
                    tvCost.Text = "Importo convertito: " + ((decimal)(result * FCApp.FCData.CurrentCustomerCustomersGroup.PointValue)).ToString("C2");
                else
                    tvCost.Text = "Importo convertito:";
            };

            return view;
            
        }

        /// <summary>
        /// Also hides the keyboard when the dialog is closed by back or by touching outside, paths
        /// that skip the button handlers.
        /// </summary>
        public override void OnDismiss(Android.Content.IDialogInterface dialog)
        {
            base.OnDismiss(dialog);
            this.Activity.HideSoftKeyboard();
        }
    }
}
