/*
 * Shows a dialog with no title bar that holds a bundled local HTML help page in a WebView with
 * JavaScript off, and a button that dismisses the dialog.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.Webkit;

namespace FidelityCardMobile
{
	public class InfoConfigFragment : MyDialogFragment
	{
		public override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);
		}

		public override View OnCreateView (LayoutInflater inflater,
			ViewGroup container, Bundle savedInstanceState)
		{
			View v = inflater.Inflate (Resource.Layout.InfoConfigFragment, container, false);

			WebView webView = v.FindViewById<WebView>(Resource.Id.infoWebView);
			webView.Settings.JavaScriptEnabled = false;
			webView.SetWebChromeClient (new Android.Webkit.WebChromeClient ());
			webView.LoadUrl("file:///android_asset/WebContent/infoConfig.html");

			// This hides the dialog's title bar, so only the page and the button show.
			Dialog.Window.RequestFeature(WindowFeatures.NoTitle);

			Button closeButton = v.FindViewById<Button>(Resource.Id.configure_btnOK);
			closeButton.Click += (o, e) => Dismiss ();

			return v;
		} 
	}
}
