/*
 * Dialog for buying points. The user types a quantity, and a label shows its cost as they type.
 * Confirm hands the raw text to Jobs.DoBuyPoints and closes. The soft keyboard is forced open with
 * the dialog and hidden on every close path, including OnDismiss.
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
    public class FragmentBuyPoints : MyDialogFragment
    {
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.BuyPoints, container, false);

            var tvPointToBuy = view.FindViewById<TextView>(Resource.Id.etBuyPointsAmount);
            var tvCost = view.FindViewById<TextView>(Resource.Id.tvTextBuyPointsTotalPotins);


            // Passes the text unparsed, so parsing and validation are left to DoBuyPoints.
            view.FindViewById<Button>(Resource.Id.btBuyPointsConfirm).Click += (c, e) =>
            {
                FCApp.Jobs.DoBuyPoints(tvPointToBuy.Text);
                this.Dismiss();

                this.Activity.HideSoftKeyboard();
            };

            view.FindViewById<Button>(Resource.Id.btBuyPointsCancel).Click += (c, e) =>
            {
                this.Dismiss();
                this.Activity.HideSoftKeyboard();
            };

            this.Dialog.SetTitle("Acquisto Punti");
            tvPointToBuy.RequestFocus();


            // StateVisible opens the keyboard with the dialog, so the focused quantity field can
            // be typed into at once.
            this.Dialog.Window.SetSoftInputMode(SoftInput.StateVisible);
            tvCost.Text = "Costo dei punti selezionati:";

            // Recomputes the cost on every edit as quantity times the group's
            // PointPurchaisingCost, parsed and formatted with the current culture. For example, 50
            // points at 0.10 shows 5.00 with the currency symbol. Empty or unparseable text resets
            // the label. This assumes CurrentCustomerCustomersGroup is loaded, since it is
            // dereferenced directly.
            tvPointToBuy.AfterTextChanged += (object sender, Android.Text.AfterTextChangedEventArgs args) => {

                decimal result;

                

                if (decimal.TryParse(tvPointToBuy.Text, out result))
                    tvCost.Text = "Costo dei punti selezionati: " + ((decimal)(result * FCApp.FCData.CurrentCustomerCustomersGroup.PointPurchaisingCost)).ToString("C2");
                else
                    tvCost.Text = "Costo dei punti selezionati:";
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
