/*
 * Base class for the main tabs, so callers can refresh any of them through UpdateTab. The default
 * does nothing; the credit, discount, points and subscription tabs override it.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Support.V4.App;
using Fragment = Android.Support.V4.App.Fragment;
using FragmentManager = Android.Support.V4.App.FragmentManager;
using FragmentTransaction = Android.Support.V4.App.FragmentTransaction;
using Java.Interop;

using FidelityCardMobile.PlatformSpecific;
using Android.Support.V7.App;
using Android.Support.V4.View;

using Android.Support.V7.App;

using FidelityCardMobileLibrary.Models;

namespace FidelityCardMobile
{
	public class FragmentTab : Fragment
	{
		public virtual void UpdateTab()
		{ }
	}
}
