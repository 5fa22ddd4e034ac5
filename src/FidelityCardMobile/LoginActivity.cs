/*
 * Login screen. It clears any current customer, binds the shared UI and runner to itself,
 * pre-fills credentials from Utils.LoadLoginData, and sends the entered email, password and
 * remember flag to Jobs.DoLogin. The registration button opens IntroActivity and finishes this
 * one. When FCData.IsWhiteLabel is set, CheckWhiteLabel hides the registration elements and the
 * static logo and shows a web view with a remotely loaded logo.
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
using Android.Support.V4.View;
using Java.Interop;
using Android.Preferences;
using Android.Text;

namespace FidelityCardMobile
{
    [Activity(Label = "Fidelity Card POS", MainLauncher = false, Icon = "@drawable/icon", ScreenOrientation = ScreenOrientation.Portrait)]
    public class LoginActivity : FragmentActivity
    {
        /// <summary>
        /// Coming back from another activity resets the customer and rebinds the shared objects, as
        /// OnCreate does.
        /// </summary>
        protected override void OnRestart()
        {
            base.OnRestart();


            FCApp.FCData.CurrentCustomer = null;
            FCApp.SetFragmentActivity(this);
            Console.WriteLine("OnRestart");

        }

        #region Override Callbacks
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Must come before SetContentView, since window features cannot be requested after the
            // content is set.
            RequestWindowFeature(WindowFeatures.NoTitle);

            FCApp.FCData.CurrentCustomer = null;

            FCApp.SetFragmentActivity(this);
            SetContentView(Resource.Layout.LoginLayout);


            var tv = FindViewById<TextView>(Resource.Id.tvRegistrationLink);
            // LinkMovementMethod makes links inside these texts respond to taps.
            tv.MovementMethod = Android.Text.Method.LinkMovementMethod.Instance;

            var tv1 = FindViewById<TextView>(Resource.Id.tvCompanyLink);
            tv1.MovementMethod = Android.Text.Method.LinkMovementMethod.Instance;

            // The fields are read when the button is tapped, so edits made after the saved values
            // are loaded below are used.
            FindViewById<Button>(Resource.Id.btLogin).Click += (object sender, EventArgs e) =>
            {
                FCApp.Jobs.DoLogin(FindViewById<TextView>(Resource.Id.etLoginEmail).Text, FindViewById<TextView>(Resource.Id.etLoginPassword).Text, FindViewById<CheckBox>(Resource.Id.cbLoginRemember).Checked);
            };

            FindViewById<Button>(Resource.Id.btGotoRegistration).Click += (object sender, EventArgs e) =>
            {
                StartActivity(typeof(IntroActivity));
                // Finishing removes the login screen from the back stack.
                this.Finish();
            };

            // Load Last Data
            string userName = "";
            string password = "";
            bool rememberMe = false;

            // The empty and false defaults remain if LoadLoginData assigns nothing.
            FCApp.Utils.LoadLoginData(ref userName, ref password, ref rememberMe);

            FindViewById<TextView>(Resource.Id.etLoginEmail).Text = userName;
            FindViewById<TextView>(Resource.Id.etLoginPassword).Text = password;
            FindViewById<CheckBox>(Resource.Id.cbLoginRemember).Checked = rememberMe;

            this.CheckWhiteLabel();
        }


        /// <summary>
        /// Calls FCData.Init again before reading IsWhiteLabel, Flags and the IDs, so they reflect
        /// a fresh load and not only the one from the FCApp constructor.
        /// </summary>
        public void CheckWhiteLabel()
        {
            // check if white label


            FCApp.FCData.Init();
            bool whiteLabel = FCApp.FCData.IsWhiteLabel;

            var noRegistration = FindViewById<TextView>(Resource.Id.tvTextRegistration);
            noRegistration.Visibility = whiteLabel ? Android.Views.ViewStates.Gone : Android.Views.ViewStates.Visible;

            // The divider, company link, registration button and logo all copy the registration
            // text's visibility, so they appear or vanish together.
            FindViewById<View>(Resource.Id.viewTextRegistration).Visibility = noRegistration.Visibility;
            FindViewById<TextView>(Resource.Id.tvCompanyLink).Visibility = noRegistration.Visibility;
            FindViewById<Button>(Resource.Id.btGotoRegistration).Visibility = noRegistration.Visibility;
            // This label stays visible in both modes; only its wording changes.
            FindViewById<TextView>(Resource.Id.tvGotoRegistration).Text = whiteLabel ? "Effettua l'accesso" : "Ho già un account";

            FindViewById<ImageView>(Resource.Id.imgLogo).Visibility = noRegistration.Visibility;

            var logoWebView = FindViewById<Android.Webkit.WebView>(Resource.Id.webViewTop);
            logoWebView.Visibility = whiteLabel ? ViewStates.Visible : ViewStates.Gone;

            if (whiteLabel)
            {
                // When the 2 bit of Flags is set, the logo comes from BussinesAdministratorID;
                // otherwise it comes from ResellerID. In both cases an ID of zero or less hides
                // the web view instead of loading an image.
                if ((FCApp.FCData.Flags & 2) != 0)
                {
                    // Loads inline HTML with no base URL and empty MIME type and encoding; the
                    // image size is fixed in the markup.
                    if (FCApp.FCData.BussinesAdministratorID > 0)
                        logoWebView.LoadDataWithBaseURL(null, @"<center><img height='90px' width='240px' src='http://fcapp.example/home/GetCircuitLogo/" + FCApp.FCData.BussinesAdministratorID + @"'></center>", "", "", null);
                    else
                        logoWebView.Visibility = ViewStates.Gone;
                }
                else
                {
                    if (FCApp.FCData.ResellerID > 0)
                        logoWebView.LoadDataWithBaseURL(null, @"<center><img height='90px' width='240px' src='http://fcapp.example/home/GetMainLogo/" + FCApp.FCData.ResellerID + @"'/></center>", "", "", null);
                    else
                        logoWebView.Visibility = ViewStates.Gone;
                }

            }
        }


        protected override void OnResume()
        {
            base.OnResume();

            // Clearing on every resume means any customer selected before returning here is
            // dropped.
            FCApp.FCData.CurrentCustomer = null;
            FCApp.SetFragmentActivity(this);
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);

        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
        }

        protected override void OnPause()
        {
            base.OnPause();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
        }

        #endregion

        private enum PendingAction
        {
            NONE,
            POST_LINK
        }
    }
}
