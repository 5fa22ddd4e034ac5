/*
 * Launcher screen showing intro pages in a ViewPager with a circle indicator. The button goes to
 * LoginActivity and finishes this activity. After registering with FCApp.UI and initialising
 * FCData, white-label mode skips the intro and opens login at once.
 */
using System;

using Android.App;
using Android.OS;
using Android.Support.V4.View;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using FidelityCardMobileLibrary;
using Android.Content.PM;

namespace FidelityCardMobile
{
    [Activity(Label = "Fidelity Card POS", MainLauncher = true, Icon = "@drawable/icon", ScreenOrientation = ScreenOrientation.Portrait)]
    public class IntroActivity : FragmentActivity
    {


        public IntroPageFragmentAdapter mAdapter;
        public ViewPager mViewPager;

        public PageIndicator mIndicator;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            // Android requires window features to be requested before SetContentView.
            RequestWindowFeature(WindowFeatures.NoTitle);

            // Set our view from the "main" layout resource
            SetContentView(Resource.Layout.IntroActivity);

            var buttonGoToLogin = FindViewById<Button>(Resource.Id.btnErrorRetry);
            buttonGoToLogin.Click += (sender, e) =>
            {
                StartActivity(typeof(LoginActivity));
                Finish();
            };


            mAdapter = new IntroPageFragmentAdapter(this.SupportFragmentManager);
            mViewPager = FindViewById<ViewPager>(Resource.Id.view_pager);
            mViewPager.Adapter = mAdapter;

            mIndicator = FindViewById<CirclePageIndicator>(Resource.Id.titles);
            mIndicator.SetViewPager(mViewPager);

            mIndicator.SetCurrentItem(0);  // setcurrent item to the first viewpager 
            // The dispatcher forwards scroll-state changes as PageScrollStateChanged events, with
            // the pager as sender; page-selected and scrolled callbacks do nothing.
            mIndicator.SetOnPageChangeListener(new OnPageChangeEventDispatcher(mViewPager));

            //notify method to give some action.
            mAdapter.NotifyDataSetChanged();

            FCApp.UI.SetFragmentActivity(this);

            // FCData must be initialised before IsWhiteLabel is read.
            FCApp.FCData.Init();

            if (FCApp.FCData.IsWhiteLabel)
            {
                StartActivity(typeof(LoginActivity));
                Finish();
            }


        }

        public class PageScrollStateChangedEventArgs : EventArgs
        {
            public int State { get; internal set; }
        }

        class OnPageChangeEventDispatcher : Java.Lang.Object, ViewPager.IOnPageChangeListener
        {
            private ViewPager sender;

            public OnPageChangeEventDispatcher(ViewPager sender)
            {
                this.sender = sender;
            }

            internal EventHandler<PageScrollStateChangedEventArgs> PageScrollStateChanged;

            public void OnPageScrollStateChanged(int p0)
            {
                // Copying the handler first means a subscriber removed between the null check and
                // the call cannot cause a null call.
                var handler = PageScrollStateChanged;
                if (handler != null)
                    handler(sender, new PageScrollStateChangedEventArgs() { State = p0 });
            }

            public void OnPageSelected(int p0)
            {
            }

            public void OnPageScrolled(int p0, float p1, int p2)
            {
            }
        }
    }
}
