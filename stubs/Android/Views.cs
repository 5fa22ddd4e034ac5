// Stand-in for Android.Views, Android.Graphics, Android.Text and Android.Util: views with their state and events,
// the layout inflater over the app's XML, menus, and a canvas that records what a view draws.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Util;
using Android.Widget;

namespace Android.Views
{
	public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }
	public enum WindowFeatures { NoTitle = 1 }
	[Flags] public enum SoftInput { StateVisible = 4, AdjustResize = 16, AdjustPan = 32 }

	public class InflateException : Exception
	{
		public InflateException(string message) : base("android.view.InflateException: " + message) { }
	}

	public class Window : Java.Lang.Object
	{
		internal bool NoTitle;
		public bool RequestFeature(WindowFeatures featureId) { NoTitle |= featureId == WindowFeatures.NoTitle; return true; }
		/// <summary>
		/// The mode is ignored in this stub, unlike Android, which applies it to the keyboard
		/// behaviour of the window.
		/// </summary>
		public void SetSoftInputMode(SoftInput mode) { }
	}

	public class View : Java.Lang.Object
	{
		internal View focused;
		internal string Description;

		public View(Context context, IAttributeSet attrs) { Context = context; }

		public Context Context { get; }
		public int Id { get; set; }
		public ViewStates Visibility { get; set; }
		public bool Enabled { get; set; } = true;
		public bool Focusable { get; set; }
		public bool FocusableInTouchMode { get; set; }
		public bool IsFocused { get; private set; }
		public bool HasFocus => Root.focused?.Within(this) == true;
		/// <summary>
		/// Every view in this stub reports 720 pixels, unlike Android, which gives the width
		/// measured at layout.
		/// </summary>
		public int Width => 720;
		/// <summary>
		/// This stub always gives null, unlike Android, which gives a token while the view is
		/// attached to a window.
		/// </summary>
		public IBinder WindowToken => null;
		internal ViewGroup Parent { get; set; }
		internal View Root => Parent == null ? this : Parent.Root;

		public event EventHandler Click;
		public event EventHandler<FocusChangeEventArgs> FocusChange;

		public class FocusChangeEventArgs : EventArgs
		{
			public FocusChangeEventArgs(bool hasFocus) { HasFocus = hasFocus; }
			public bool HasFocus { get; }
		}

		public virtual bool PerformClick()
		{
			Click?.Invoke(this, EventArgs.Empty);
			return Click != null;
		}

		// The device is always in touch mode: only views focusable in touch mode take the focus.
		public bool RequestFocus()
		{
			// A group that cannot take focus itself never passes it on to its children here,
			// unlike Android's ViewGroup, which tries its descendants.
			if (!Focusable || !FocusableInTouchMode || !Enabled || Visibility != ViewStates.Visible)
				return false;
			var root = Root;
			if (root.focused != this)
			{
				root.focused?.SetFocus(false);
				root.focused = this;
				SetFocus(true);
			}
			return true;
		}

		public void ClearFocus()
		{
			var root = Root;
			if (root.focused == this)
			{
				root.focused = null;
				SetFocus(false);
			}
		}

		internal void SetFocus(bool hasFocus)
		{
			IsFocused = hasFocus;
			FocusChange?.Invoke(this, new FocusChangeEventArgs(hasFocus));
		}

		internal bool Within(View ancestor) => this == ancestor || (Parent != null && Parent.Within(ancestor));

		public void SetBackgroundResource(int resid) { }
		/// <summary>
		/// Nothing is redrawn in this stub: OnDraw runs only when Draw is called directly.
		/// </summary>
		public void Invalidate() { }
		public void Draw(Canvas canvas) => OnDraw(canvas);
		protected virtual void OnDraw(Canvas canvas) { }
		public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);
		public View FindViewById(int id) => Find(id);
		internal virtual View Find(int id) => Id == id ? this : null;

		internal virtual void Apply(XElement e)
		{
			string v = Resources.Attr(e, "id");
			if (v != null)
				Id = Resources.Ref(v);
			v = Resources.Attr(e, "visibility");
			Visibility = v == "gone" ? ViewStates.Gone : v == "invisible" ? ViewStates.Invisible : ViewStates.Visible;
			Enabled = Resources.Attr(e, "enabled") != "false";
			if ((v = Resources.Attr(e, "focusable")) != null)
				Focusable = v == "true";
			if ((v = Resources.Attr(e, "focusableInTouchMode")) != null)
				Focusable = FocusableInTouchMode = v == "true";
			Description = Resources.Text(Resources.Attr(e, "contentDescription"));
		}
	}

	public class ViewGroup : View
	{
		readonly List<View> children = new List<View>();

		public ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public int ChildCount => children.Count;
		public View GetChildAt(int index) => index >= 0 && index < children.Count ? children[index] : null;

		public void AddView(View child)
		{
			if (child.Parent != null)
				throw new InvalidOperationException("java.lang.IllegalStateException: The specified child already has a parent.");
			child.Parent = this;
			children.Add(child);
			// A focus requested while the child was detached moves to this tree.
			var f = child.focused;
			child.focused = null;
			var root = Root;
			if (f != null && root.focused != f)
			{
				root.focused?.SetFocus(false);
				root.focused = f;
			}
		}

		public void RemoveView(View child)
		{
			var root = Root;
			if (!children.Remove(child))
				return;
			child.Parent = null;
			// The focus stays with the detached views.
			if (root.focused != null && root.focused.Within(child))
			{
				child.focused = root.focused;
				root.focused = null;
			}
		}

		public void RemoveAllViews()
		{
			foreach (var c in children.ToArray())
				RemoveView(c);
		}

		internal override View Find(int id) => base.Find(id) ?? children.Select(c => c.Find(id)).FirstOrDefault(v => v != null);
	}

	public class LayoutInflater : Java.Lang.Object
	{
		static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();
		readonly Context context;

		LayoutInflater(Context context) { this.context = context; }

		public static LayoutInflater FromContext(Context context) => new LayoutInflater(context);

		public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

		public View Inflate(int resource, ViewGroup root, bool attachToRoot)
		{
			var view = resource == Android.Resource.Layout.SimpleListItem1 ? new TextView(context, null) { Id = Android.Resource.Id.Text1 } : Build(Resources.Xml("Layout", resource));
			if (root == null || !attachToRoot)
				return view;
			root.AddView(view);
			return root;
		}

		View Build(XElement e)
		{
			var view = (View)Activator.CreateInstance(ViewType(e.Name.LocalName), context, null);
			view.Apply(e);
			foreach (var c in e.Elements())
				(view as ViewGroup ?? throw new InflateException(e.Name.LocalName + " cannot have children")).AddView(Build(c));
			return view;
		}

		// Android widgets by their simple name, others by full name (namespace case ignored), in the stand-in or the app.
		static Type ViewType(string name)
		{
			lock (types)
			{
				if (types.TryGetValue(name, out var t))
					return t;
				var names = name.Contains('.') ? new[] { name } : new[] { "Android.Widget." + name, "Android.Webkit." + name, "Android.Views." + name };
				t = new[] { typeof(View).Assembly, ActivityThread.AppAssembly }.SelectMany(a => a.GetTypes())
					.FirstOrDefault(x => !x.IsAbstract && typeof(View).IsAssignableFrom(x) && names.Contains(x.FullName, StringComparer.OrdinalIgnoreCase));
				return types[name] = t ?? throw new InflateException("Error inflating class " + name);
			}
		}
	}

	public interface IMenu
	{
		IMenuItem FindItem(int id);
	}

	public interface IMenuItem
	{
		int ItemId { get; }
		View ActionView { get; }
		bool CollapseActionView();
		bool ExpandActionView();
		IMenuItem SetEnabled(bool enabled);
		IMenuItem SetVisible(bool visible);
	}

	sealed class MenuBuilder : Java.Lang.Object, IMenu
	{
		internal readonly List<MenuItemImpl> Items = new List<MenuItemImpl>();
		public IMenuItem FindItem(int id) => Items.FirstOrDefault(i => i.ItemId == id);
	}

	sealed class MenuItemImpl : Java.Lang.Object, IMenuItem
	{
		internal string Title, ShowAsAction;
		internal bool Visible = true, Enabled = true, IsActionViewExpanded;

		public int ItemId { get; set; }
		public View ActionView { get; set; }
		internal bool Collapsible => ShowAsAction.Contains("collapseActionView");

		public bool CollapseActionView()
		{
			bool was = IsActionViewExpanded;
			IsActionViewExpanded = false;
			return was;
		}

		public bool ExpandActionView() => IsActionViewExpanded = ActionView != null && Collapsible;
		public IMenuItem SetEnabled(bool enabled) { Enabled = enabled; return this; }
		public IMenuItem SetVisible(bool visible) { Visible = visible; return this; }
	}

	public class MenuInflater : Java.Lang.Object
	{
		readonly Context context;

		internal MenuInflater(Context context) { this.context = context; }

		public void Inflate(int menuRes, IMenu menu)
		{
			foreach (var e in Resources.Xml("Menu", menuRes).Elements().Where(x => x.Name.LocalName == "item"))
			{
				string layout = Resources.Attr(e, "actionLayout");
				((MenuBuilder)menu).Items.Add(new MenuItemImpl
				{
					ItemId = Resources.Ref(Resources.Attr(e, "id")),
					Title = Resources.Text(Resources.Attr(e, "title")),
					ShowAsAction = Resources.Attr(e, "showAsAction") ?? "never",
					Visible = Resources.Attr(e, "visible") != "false",
					Enabled = Resources.Attr(e, "enabled") != "false",
					ActionView = layout == null ? null : LayoutInflater.FromContext(context).Inflate(Resources.Ref(layout), null)
				});
			}
		}
	}
}

namespace Android.Views.InputMethods
{
	public enum ImeAction { Unspecified = 0, Search = 3, Done = 6 }

	public class InputMethodManager : Java.Lang.Object
	{
		/// <summary>
		/// Both methods do nothing and report success in this stub, unlike Android, which hides or
		/// shows the keyboard.
		/// </summary>
		public bool HideSoftInputFromWindow(IBinder windowToken, int flags) => true;
		public bool ShowSoftInput(Android.Views.View view, int flags) => true;
	}
}

namespace Android.Util
{
	public interface IAttributeSet { }
}

namespace Android.Graphics
{
	public class Paint : Java.Lang.Object
	{
		internal Style style = Style.Fill;
		public void SetStyle(Style style) => this.style = style;

		public sealed class Style : Java.Lang.Object
		{
			public static readonly Style Fill = new Style(), Stroke = new Style();
		}
	}

	// Records the circles drawn on it, which the device shows as ● (filled) and ○ (stroked).
	public class Canvas : Java.Lang.Object
	{
		internal readonly List<(float cx, bool filled)> Circles = new List<(float, bool)>();
		/// <summary>
		/// Only the x centre and whether the paint fills are kept; the y centre and radius are
		/// ignored and nothing is drawn.
		/// </summary>
		public void DrawCircle(float cx, float cy, float radius, Paint paint) => Circles.Add((cx, paint.style != Paint.Style.Stroke));
	}
}

namespace Android.Text
{
	public class AfterTextChangedEventArgs : EventArgs { }
	public interface ISpanned : Java.Lang.ICharSequence { }

	public static class Html
	{
		/// <summary>
		/// Only plain text is kept in this stub, unlike Android, which keeps links and styles as
		/// spans.
		/// </summary>
		public static ISpanned FromHtml(string source) => new Spanned { str = ToText(source) };

		// The text a page shows: block ends become line breaks, images show their address.
		internal static string ToText(string html)
		{
			const RegexOptions o = RegexOptions.IgnoreCase | RegexOptions.Singleline;
			string s = Regex.Replace(html, @"<(head|script|style)\b.*?</\1\s*>", "", o);
			s = Regex.Replace(s, @"<img\b[^>]*?\bsrc\s*=\s*['""]([^'""]*)['""][^>]*>", "[img $1]", o);
			s = Regex.Replace(s, @"\s+", " ");
			s = Regex.Replace(s, @"<(br|p|div|li|tr|h\d|/p|/div|/li|/tr|/h\d|/center)\b[^>]*>", "\n", o);
			s = WebUtility.HtmlDecode(Regex.Replace(s, "<[^>]*>", ""));
			return string.Join("\n", s.Split('\n').Select(l => l.Trim()).Where(l => l != ""));
		}

		sealed class Spanned : Java.Lang.Object, ISpanned { }
	}
}

namespace Android.Text.Method
{
	public interface IMovementMethod { }

	public class LinkMovementMethod : Java.Lang.Object, IMovementMethod
	{
		public static IMovementMethod Instance { get; } = new LinkMovementMethod();
	}
}
