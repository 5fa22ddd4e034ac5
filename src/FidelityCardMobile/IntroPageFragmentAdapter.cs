/*
 * Supplies a view pager with seven intro pages. The adapter builds all seven page fragments in its
 * constructor and returns the same instance for a position every time. Each fragment loads its own
 * bundled HTML file into a WebView with JavaScript off.
 */
using System;
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Android.Graphics;

namespace FidelityCardMobile
{
	public class IntroPageFragmentAdapter : FragmentStatePagerAdapter
	{
		private PagerContentFragment[] frags = new PagerContentFragment[7];

		public IntroPageFragmentAdapter(FragmentManager fm) : base(fm)
		{
			for (int i = 0; i < 7; i++)
			{
				frags[i] = new PagerContentFragment(i);
			}
		}

		public override Fragment GetItem(int position)
		{
			// Position must be from 0 to 6; any other value throws IndexOutOfRangeException.
			return frags[position];	
		}

		public override int Count => 7;

		public override IParcelable SaveState ()
		{
			return null;
		}
	}

	public class PagerContentFragment : Fragment
	{
		private int pageIndex;

		public PagerContentFragment (int page)
		{
			pageIndex = page;
		}

		public override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);
		}

		public override View OnCreateView (LayoutInflater inflater, ViewGroup container,
			Bundle savedInstanceState)
		{
			View v = inflater.Inflate (Resource.Layout.IntroFragment, container, false);

			WebView webview = v.FindViewById<WebView> (Resource.Id.webViewWT);
			webview.Settings.JavaScriptEnabled = false;
			webview.SetWebChromeClient (new WebChromeClient ());
			// For example, page index 2 loads page2.html from the WebContent assets folder.
			webview.LoadUrl(String.Format("file:///android_asset/WebContent/page{0}.html", pageIndex));

			return v;
		}
	}
}
