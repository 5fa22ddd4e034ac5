// Stand-in for Android.App: the application, activities with their lifecycle and back stack, and dialogs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

[assembly: InternalsVisibleTo("AndroidDevice")]

namespace Android.App
{
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ActivityAttribute : Attribute
	{
		public string Label, Icon, Theme;
		public bool MainLauncher;
		public ScreenOrientation ScreenOrientation;
		public SoftInput WindowSoftInputMode;
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ApplicationAttribute : Attribute { }

	public enum Result { Canceled = 0, Ok = -1 }

	public class Application : Context
	{
		public Application(IntPtr javaReference, JniHandleOwnership transfer) { }
		public static Android.Content.Context Context => ActivityThread.App;
		public virtual void OnCreate() { }
	}

	public class Activity : Context
	{
		internal readonly List<Dialog> dialogs = new List<Dialog>();
		internal readonly Window window = new Window();
		internal readonly FrameLayout content;
		internal MenuBuilder menu;
		internal bool started, resumed;

		public Activity() { content = new FrameLayout(this, null); }

		public Application Application => ActivityThread.App;
		public LayoutInflater LayoutInflater => LayoutInflater.FromContext(this);
		public MenuInflater MenuInflater => new MenuInflater(this);
		public View CurrentFocus => content.focused;
		public bool IsFinishing { get; private set; }
		internal string Label => GetType().GetCustomAttribute<ActivityAttribute>()?.Label;

		public bool RequestWindowFeature(WindowFeatures featureId) => window.RequestFeature(featureId);
		public void SetContentView(int layoutResID) { content.RemoveAllViews(); LayoutInflater.Inflate(layoutResID, content, true); }
		public T FindViewById<T>(int id) where T : View => (T)content.FindViewById(id);

		public void RunOnUiThread(Action action)
		{
			if (Looper.IsUiThread)
				action();
			else
				Looper.Post(action);
		}

		public void Finish()
		{
			if (IsFinishing)
				return;
			IsFinishing = true;
			Looper.Post(() => ActivityThread.Remove(this));
		}

		public virtual void OnBackPressed() => Finish();
		protected virtual void OnCreate(Bundle savedInstanceState) { }
		protected virtual void OnStart() { }
		protected virtual void OnRestart() { }
		protected virtual void OnResume() { }
		protected virtual void OnPause() { }
		protected virtual void OnSaveInstanceState(Bundle outState) { }
		protected virtual void OnStop() { }
		protected virtual void OnDestroy() { }
		protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
		public virtual bool OnCreateOptionsMenu(IMenu menu) => true;
		public virtual bool OnPrepareOptionsMenu(IMenu menu) => true;
		public virtual bool OnOptionsItemSelected(IMenuItem item) => false;

		/// <summary>
		/// OnCreate always gets a null bundle here, as activities are never recreated; Android
		/// passes the saved state when it recreates one.
		/// </summary>
		internal void PerformCreate() => OnCreate(null);
		internal virtual void PerformStart(bool restart)
		{
			if (restart)
				OnRestart();
			started = true;
			OnStart();
		}
		internal void PerformResume()
		{
			resumed = true;
			OnResume();
			ResumeFragments();
			ActivityThread.RequestLayout();
			// The options menu is built once, after the first resume.
			if (menu == null)
			{
				var m = new MenuBuilder();
				// Android calls OnPrepareOptionsMenu again each time the menu is shown. Here it
				// runs only with this first build, and a false from either call leaves the menu
				// empty.
				menu = OnCreateOptionsMenu(m) && OnPrepareOptionsMenu(m) ? m : new MenuBuilder();
			}
		}
		internal virtual void ResumeFragments() { }
		internal void PerformPause() { resumed = false; OnPause(); }
		/// <summary>
		/// The bundle filled by OnSaveInstanceState is thrown away, unlike Android, which keeps it
		/// to recreate the activity.
		/// </summary>
		internal void PerformStop() { OnSaveInstanceState(new Bundle()); started = false; OnStop(); }
		internal virtual void PerformDestroy()
		{
			foreach (var d in dialogs.ToArray())
				d.Hide();
			OnDestroy();
		}
	}

	// The main thread's side of the app: back stack, the browser and the scanner screens over it.
	internal static class ActivityThread
	{
		internal static Assembly AppAssembly;
		internal static string DataDir;
		internal static bool NetworkOn = true;
		internal static Application App;
		internal static readonly List<Activity> Activities = new List<Activity>();
		internal static string BrowserUrl;
		internal static ZXing.Mobile.MobileBarcodeScanner Scanner;
		internal static int OpenProgress;
		internal static readonly Dictionary<string, SharedPreferences> Prefs = new Dictionary<string, SharedPreferences>();

		static bool layoutPosted;

		// A layout pass of the screen shown (activity, action views, dialogs) builds the adapter views changed since.
		internal static void RequestLayout()
		{
			lock (Activities)
			{
				if (layoutPosted)
					return;
				layoutPosted = true;
			}
			Looper.Post(() =>
			{
				lock (Activities)
					layoutPosted = false;
				var a = Top;
				if (a != null && a.resumed)
					foreach (var root in (a.menu?.Items.Select(i => i.ActionView) ?? new View[0]).Append(a.content).Concat(a.dialogs.Select(d => d.ContentView)).ToArray())
						Layout(root);
			});
		}

		static void Layout(View v)
		{
			if (v == null || v.Visibility == ViewStates.Gone)
				return;
			if (v is AdapterView av && av.dirty)
			{
				av.dirty = false;
				av.Refresh();
			}
			if (v is ViewGroup g)
				for (int i = 0; i < g.ChildCount; i++)
					Layout(g.GetChildAt(i));
		}

		internal static Activity Top => Activities.Count > 0 ? Activities[Activities.Count - 1] : null;
		internal static bool Covered => BrowserUrl != null || Scanner != null;

		// Runs on the UI thread: a fresh process for the app of appType, with its data in dataDir.
		internal static void Start(Type appType, string dataDir)
		{
			Activities.Clear();
			Prefs.Clear();
			BrowserUrl = null;
			Scanner = null;
			OpenProgress = 0;
			NetworkOn = true;
			DataDir = dataDir;
			AppAssembly = appType.Assembly;
			App = (Application)Activator.CreateInstance(appType, IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
			App.OnCreate();
			Launch();
		}

		internal static void Launch()
		{
			if (Activities.Count == 0)
				StartActivity(AppAssembly.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true));
		}

		internal static void StartActivity(Type type) => Looper.Post(() =>
		{
			var prev = Top;
			if (prev != null && prev.resumed)
				prev.PerformPause();
			var a = (Activity)Activator.CreateInstance(type);
			Activities.Add(a);
			a.PerformCreate();
			if (!a.IsFinishing)
			{
				a.PerformStart(false);
				a.PerformResume();
			}
			if (prev != null && prev.started)
				prev.PerformStop();
		});

		internal static void Remove(Activity a)
		{
			if (!Activities.Contains(a))
				return;
			bool top = a == Top;
			if (a.resumed)
				a.PerformPause();
			Activities.Remove(a);
			if (top && Top != null && !Covered)
				Show(Top);
			if (a.started)
				a.PerformStop();
			a.PerformDestroy();
		}

		static void Show(Activity a)
		{
			if (!a.started)
				a.PerformStart(true);
			if (!a.resumed)
				a.PerformResume();
		}

		static void Cover()
		{
			var a = Top;
			if (a == null)
				return;
			if (a.resumed)
				a.PerformPause();
			if (a.started)
				a.PerformStop();
		}

		internal static void OpenBrowser(string url) => Looper.Post(() => { Cover(); BrowserUrl = url; });

		internal static void OpenScanner(ZXing.Mobile.MobileBarcodeScanner scanner) => Looper.Post(() => { Cover(); Scanner = scanner; });

		// Closes the browser or the scanner (with the code read, or null) and brings the activity back.
		internal static void Uncover(string code)
		{
			var s = Scanner;
			BrowserUrl = null;
			Scanner = null;
			if (Top != null)
				Show(Top);
			s?.Complete(code);
		}

		internal static void Back()
		{
			var a = Top;
			if (Covered)
				Uncover(null);
			else if (a == null)
				return;
			else if (a.dialogs.Count > 0)
				a.dialogs[a.dialogs.Count - 1].Cancel();
			else if (a.menu?.Items.FirstOrDefault(i => i.IsActionViewExpanded) is MenuItemImpl item)
				item.CollapseActionView();
			else
				a.OnBackPressed();
		}
	}

	public class Dialog : Java.Lang.Object, IDialogInterface
	{
		readonly Activity owner;
		internal Action<Dialog> dismissed;

		public Dialog(Context context) { owner = context as Activity; }

		public Window Window { get; } = new Window();
		public bool IsShowing { get; private set; }
		internal string Title { get; private set; }
		internal View ContentView { get; private set; }

		public void SetTitle(string title) => Title = title;
		public void SetContentView(View view) => ContentView = view;

		public void Show()
		{
			if (!Looper.IsUiThread)
			{
				Looper.Post(Show);
				return;
			}
			// A context that is not an activity in the stack makes Show do nothing here, where
			// Android throws a BadTokenException.
			if (IsShowing || owner == null || ActivityThread.Activities.IndexOf(owner) < 0)
				return;
			IsShowing = true;
			owner.dialogs.Add(this);
			if (this is ProgressDialog)
				ActivityThread.OpenProgress++;
		}

		// Takes the dialog off the screen without telling anyone (its activity is going away).
		internal bool Hide()
		{
			if (!IsShowing)
				return false;
			IsShowing = false;
			owner.dialogs.Remove(this);
			if (this is ProgressDialog)
				ActivityThread.OpenProgress--;
			return true;
		}

		public void Dismiss()
		{
			if (!Looper.IsUiThread)
				Looper.Post(Dismiss);
			else if (Hide())
				dismissed?.Invoke(this);
		}

		/// <summary>
		/// Cancel is only Dismiss here; Android also reports the cancel to a cancel listener first.
		/// </summary>
		public void Cancel() => Dismiss();
	}

	public class AlertDialog : Dialog
	{
		// Buttons by Android's "which": -1 positive, -2 negative, -3 neutral.
		internal readonly SortedDictionary<int, (string text, EventHandler<DialogClickEventArgs> handler)> buttons = new SortedDictionary<int, (string, EventHandler<DialogClickEventArgs>)>();
		internal string Message { get; private set; }

		internal AlertDialog(Context context) : base(context) { }

		public void SetMessage(string message) => Message = message;
		public void SetButton(string text, EventHandler<DialogClickEventArgs> handler) => buttons[-1] = (text, handler);
		public void SetButton2(string text, EventHandler<DialogClickEventArgs> handler) => buttons[-2] = (text, handler);

		internal void Press(int which)
		{
			buttons[which].handler?.Invoke(this, new DialogClickEventArgs(which));
			Dismiss();
		}

		public class Builder : Java.Lang.Object
		{
			readonly AlertDialog dialog;
			public Builder(Context context) { dialog = new AlertDialog(context); }
			public Builder SetMessage(string message) { dialog.SetMessage(message); return this; }
			public Builder SetMessage(Java.Lang.ICharSequence message) => SetMessage(message.ToString());
			public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { dialog.buttons[-1] = (text, handler); return this; }
			public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { dialog.buttons[-2] = (text, handler); return this; }
			public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) { dialog.buttons[-3] = (text, handler); return this; }
			/// <summary>
			/// Every Show call shows the same dialog object, so a second call while it is showing
			/// does nothing; Android's builder creates a new dialog on each show.
			/// </summary>
			public AlertDialog Show() { dialog.Show(); return dialog; }
		}
	}

	public class ProgressDialog : AlertDialog
	{
		public ProgressDialog(Context context) : base(context) { }
	}

	public class DatePickerDialog : AlertDialog
	{
		readonly DatePicker mDatePicker;

		public DatePickerDialog(Context context, EventHandler<DateSetEventArgs> callBack, int year, int monthOfYear, int dayOfMonth) : base(context)
		{
			mDatePicker = new DatePicker(context, null);
			mDatePicker.UpdateDate(year, monthOfYear, dayOfMonth);
			SetContentView(mDatePicker);
			SetButton("OK", (s, e) => callBack?.Invoke(this, new DateSetEventArgs(mDatePicker.DateTime)));
			// Button texts are fixed in Italian here; Android takes them from its own resources in
			// the device's language.
			SetButton2("Annulla", null);
		}

		public class DateSetEventArgs : EventArgs
		{
			public DateSetEventArgs(DateTime date) { Date = date; }
			public DateTime Date { get; }
		}
	}
}
