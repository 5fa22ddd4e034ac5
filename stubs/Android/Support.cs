// Stand-in for the Android support libraries (v4 fragments and ViewPager, v7 AppCompatActivity and its tabbed ActionBar).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Views;
using FragmentTransaction = Android.Support.V4.App.FragmentTransaction;

namespace Android.Support.V4.App
{
	public class FragmentActivity : Activity
	{
		public FragmentActivity() { SupportFragmentManager = new FragmentManager(this); }

		public FragmentManager SupportFragmentManager { get; }
		protected virtual void OnResumeFragments() { }

		internal override void PerformStart(bool restart)
		{
			base.PerformStart(restart);
			SupportFragmentManager.ExecutePending();
		}

		internal override void ResumeFragments()
		{
			SupportFragmentManager.Resume();
			OnResumeFragments();
		}

		internal override void PerformDestroy()
		{
			base.PerformDestroy();
			SupportFragmentManager.Destroy();
		}
	}

	public class Fragment : Java.Lang.Object
	{
		internal int containerId;

		public FragmentActivity Activity { get; internal set; }
		public Android.Views.View View { get; internal set; }
		public virtual void OnCreate(Bundle savedInstanceState) { }
		public virtual Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
		public virtual void OnResume() { }
	}

	public class DialogFragment : Fragment
	{
		public const int StyleNormal = 0;
		public const int StyleNoFrame = 2;
		bool dismissed;

		public Dialog Dialog { get; internal set; }
		/// <summary>
		/// Style and theme are ignored in this stub, unlike the support library, which applies them
		/// to the dialog it creates.
		/// </summary>
		public void SetStyle(int style, int theme) { }
		public virtual Dialog OnCreateDialog(Bundle savedInstanceState) => new Dialog(Activity);
		public virtual void OnDismiss(IDialogInterface dialog) => Dismiss();

		public int Show(FragmentTransaction transaction, string tag) => transaction.Add(this, tag).Commit();

		public void Dismiss()
		{
			if (dismissed)
				return;
			dismissed = true;
			Dialog?.Dismiss();
			Activity?.SupportFragmentManager.BeginTransaction().Remove(this).Commit();
		}
	}

	public class FragmentManager : Java.Lang.Object
	{
		readonly FragmentActivity activity;
		readonly List<Fragment> added = new List<Fragment>();
		readonly List<FragmentTransaction> pending = new List<FragmentTransaction>();
		bool destroyed;

		internal FragmentManager(FragmentActivity activity) { this.activity = activity; }

		public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);

		// A commit (from any thread) runs later on the UI thread, as Android does.
		internal void Enqueue(FragmentTransaction t)
		{
			lock (pending)
				pending.Add(t);
			Looper.Post(ExecutePending);
		}

		internal void ExecutePending()
		{
			while (true)
			{
				FragmentTransaction t;
				lock (pending)
				{
					if (pending.Count == 0 || destroyed)
						return;
					t = pending[0];
					pending.RemoveAt(0);
				}
				t.Run();
			}
		}

		// A dialog fragment (no container) gets its dialog before its view; the view goes into the dialog.
		internal void Add(Fragment f, ViewGroup container, int containerId)
		{
			if (added.Contains(f))
				throw new InvalidOperationException("java.lang.IllegalStateException: Fragment already added");
			added.Add(f);
			f.Activity = activity;
			f.containerId = containerId;
			f.OnCreate(null);
			var d = f as DialogFragment;
			if (d != null && container == null)
			{
				d.Dialog = d.OnCreateDialog(null);
				d.Dialog.dismissed = dialog => d.OnDismiss(dialog);
			}
			f.View = f.OnCreateView(LayoutInflater.FromContext(activity), container, null);
			if (f.View != null && container != null)
				container.AddView(f.View);
			else if (f.View != null)
				d?.Dialog.SetContentView(f.View);
			d?.Dialog?.Show();
			if (activity.resumed)
				f.OnResume();
		}

		internal void Replace(int containerId, Fragment f)
		{
			var container = activity.FindViewById<ViewGroup>(containerId) ?? throw new ArgumentException("java.lang.IllegalArgumentException: No view found for id " + containerId);
			foreach (var old in added.Where(x => x.containerId == containerId && x != f).ToArray())
				Remove(old);
			if (!added.Contains(f))
				Add(f, container, containerId);
		}

		internal void Remove(Fragment f)
		{
			if (!added.Remove(f))
				return;
			if (f.View?.Parent is ViewGroup g)
				g.RemoveView(f.View);
			if (f is DialogFragment d)
				d.Dialog?.Hide();
			f.View = null;
			f.Activity = null;
		}

		internal void SetVisible(Fragment f, bool visible)
		{
			if (f.View != null)
				f.View.Visibility = visible ? ViewStates.Visible : ViewStates.Gone;
		}

		internal void Resume()
		{
			foreach (var f in added.ToArray())
				f.OnResume();
		}

		internal void Destroy()
		{
			destroyed = true;
			foreach (var f in added.ToArray())
				Remove(f);
		}
	}

	public class FragmentTransaction : Java.Lang.Object
	{
		readonly FragmentManager fm;
		readonly List<Action> ops = new List<Action>();

		internal FragmentTransaction(FragmentManager fm) { this.fm = fm; }

		internal bool IsEmpty => ops.Count == 0;
		FragmentTransaction Op(Action op) { ops.Add(op); return this; }

		/// <summary>
		/// The tag is dropped in this stub, unlike the support library, which keeps it for finding
		/// the fragment by tag later.
		/// </summary>
		public FragmentTransaction Add(Fragment fragment, string tag) => Op(() => fm.Add(fragment, null, 0));
		public FragmentTransaction Replace(int containerViewId, Fragment fragment) => Op(() => fm.Replace(containerViewId, fragment));
		public FragmentTransaction Hide(Fragment fragment) => Op(() => fm.SetVisible(fragment, false));
		internal FragmentTransaction Remove(Fragment fragment) => Op(() => fm.Remove(fragment));

		public int Commit()
		{
			fm.Enqueue(this);
			// This stub gives 0 for every commit, unlike the support library, which gives a
			// negative number unless the transaction was added to the back stack.
			return 0;
		}

		internal void Run()
		{
			foreach (var op in ops)
				op();
		}
	}

	public abstract class FragmentStatePagerAdapter : Android.Support.V4.View.PagerAdapter
	{
		readonly FragmentManager fm;
		Fragment current;

		protected FragmentStatePagerAdapter(FragmentManager fm) { this.fm = fm; }

		public abstract Fragment GetItem(int position);

		/// <summary>
		/// Only the current page's fragment is kept here: the previous one is removed, unlike
		/// ViewPager, which also keeps neighbouring pages attached.
		/// </summary>
		internal override void ShowPage(Android.Support.V4.View.ViewPager pager, int position)
		{
			var f = GetItem(position);
			if (f == current && f.View?.Parent == pager)
				return;
			if (current != null)
				fm.Remove(current);
			current = f;
			fm.Add(f, pager, pager.Id);
		}
	}
}

namespace Android.Support.V4.View
{
	public abstract class PagerAdapter : Java.Lang.Object
	{
		internal ViewPager pager;
		public abstract int Count { get; }
		public virtual IParcelable SaveState() => null;
		public void NotifyDataSetChanged() => pager?.Populate();
		internal abstract void ShowPage(ViewPager pager, int position);
	}

	// Shows the current page's fragment, asked of the adapter.
	public class ViewPager : ViewGroup
	{
		readonly List<IOnPageChangeListener> listeners = new List<IOnPageChangeListener>();
		PagerAdapter adapter;
		int current;

		public ViewPager(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public interface IOnPageChangeListener
		{
			void OnPageScrollStateChanged(int state);
			void OnPageScrolled(int position, float positionOffset, int positionOffsetPixels);
			void OnPageSelected(int position);
		}

		public PagerAdapter Adapter
		{
			get => adapter;
			set
			{
				// A null adapter throws a NullReferenceException in this stub, unlike ViewPager,
				// which accepts null.
				adapter = value;
				adapter.pager = this;
				current = 0;
				Populate();
			}
		}

		public int CurrentItem
		{
			get => current;
			set
			{
				int item = Math.Max(0, Math.Min(value, (adapter?.Count ?? 1) - 1));
				if (item == current)
					return;
				current = item;
				Populate();
				// Only OnPageSelected is raised in this stub; the scroll callbacks of the listener
				// are never called, unlike ViewPager.
				foreach (var l in listeners.ToArray())
					l.OnPageSelected(item);
			}
		}

		public void AddOnPageChangeListener(IOnPageChangeListener listener) => listeners.Add(listener);

		internal void Populate()
		{
			if (adapter != null && adapter.Count > 0)
				adapter.ShowPage(this, current);
		}
	}

	public static class MenuItemCompat
	{
		public static Android.Views.View GetActionView(IMenuItem item) => item.ActionView;
	}
}

namespace Android.Support.V7.App
{
	public class AppCompatActivity : Android.Support.V4.App.FragmentActivity
	{
		ActionBar bar;
		public ActionBar SupportActionBar => bar ?? (bar = new ActionBar(this));
	}

	// Tabs: selecting one calls its listener with a transaction, committed after; the first tab added is selected.
	public class ActionBar : Java.Lang.Object
	{
		public const int NavigationModeTabs = 2;
		internal readonly Android.Support.V4.App.FragmentActivity activity;
		internal readonly List<Tab> tabs = new List<Tab>();
		internal Tab selected;

		internal ActionBar(Android.Support.V4.App.FragmentActivity activity) { this.activity = activity; }

		public string Title { get; set; }
		public int NavigationMode { get; set; }
		/// <summary>
		/// The home button is never enabled in this stub, unlike ActionBar.
		/// </summary>
		public void SetHomeButtonEnabled(bool enabled) { }
		public Tab NewTab() => new Tab(this);
		public Tab GetTabAt(int index) => tabs[index];

		public void AddTab(Tab tab)
		{
			tab.Position = tabs.Count;
			tabs.Add(tab);
			if (selected == null)
				SelectTab(tab);
		}

		public void SelectTab(Tab tab)
		{
			var ft = activity.SupportFragmentManager.BeginTransaction();
			if (tab == selected)
				tab.listener?.OnTabReselected(tab, ft);
			else
			{
				selected?.listener?.OnTabUnselected(selected, ft);
				selected = tab;
				tab.listener?.OnTabSelected(tab, ft);
			}
			if (!ft.IsEmpty)
				ft.Commit();
		}

		public interface ITabListener
		{
			void OnTabReselected(Tab tab, FragmentTransaction ft);
			void OnTabSelected(Tab tab, FragmentTransaction ft);
			void OnTabUnselected(Tab tab, FragmentTransaction ft);
		}

		public class Tab : Java.Lang.Object
		{
			readonly ActionBar bar;
			internal ITabListener listener;

			internal Tab(ActionBar bar) { this.bar = bar; }

			public int Position { get; internal set; } = -1;
			public string Text { get; private set; }
			public Java.Lang.Object Tag { get; private set; }
			public Android.Views.View CustomView { get; private set; }

			public Tab SetText(string text) { Text = text; return this; }
			public Tab SetTabListener(ITabListener listener) { this.listener = listener; return this; }
			public Tab SetTag(Java.Lang.Object tag) { Tag = tag; return this; }
			public Tab SetCustomView(Android.Views.View view) { CustomView = view; return this; }
			public Tab SetCustomView(int layoutResId) => SetCustomView(LayoutInflater.FromContext(bar.activity).Inflate(layoutResId, null));
		}
	}
}
