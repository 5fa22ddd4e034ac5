/*
 * Base class for the point and credit dialogs. On API level 10 or lower, it applies the normal
 * style with the AppCompat light dialog theme. This is done in the constructor, before the dialog
 * is created. On newer levels, the default styling is kept.
 */
using Android.Content;

using Android.Support.V4.App;
using Fragment = Android.Support.V4.App.Fragment;
using FragmentManager = Android.Support.V4.App.FragmentManager;
using FragmentTransaction = Android.Support.V4.App.FragmentTransaction;
using DialogFragment = Android.Support.V4.App.DialogFragment;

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

using FidelityCardMobileLibrary.Models;

using Android.Graphics.Drawables;
using Android.Graphics;

namespace FidelityCardMobile
{
    public class MyDialogFragment : DialogFragment
    {
        public MyDialogFragment() : base()
        {
			if((int)Android.OS.Build.VERSION.SdkInt <= 10)
			{
				var style = DialogFragment.StyleNormal;
				var theme = Resource.Style.Theme_AppCompat_Light_Dialog;
				this.SetStyle(style, theme);
			}
        }
    }
}
