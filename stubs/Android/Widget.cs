// Stand-in for Android.Widget and Android.Webkit: the widgets of the app's layouts, adapters, and a web view that
// shows the text of the app's asset pages.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Text;
using Android.Text.Method;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;

namespace Android.Widget
{
	public class TextView : View
	{
		string text = "";

		public TextView(Context context, IAttributeSet attrs) : base(context, attrs) { }

		// Every change of the text, typed or set, tells the watchers.
		public string Text
		{
			get => text;
			set
			{
				text = value ?? "";
				AfterTextChanged?.Invoke(this, new AfterTextChangedEventArgs());
			}
		}

		public string Hint { get; set; }
		public ImeAction ImeOptions { get; set; }
		public IMovementMethod MovementMethod { get; set; }
		internal string InputType;

		public event EventHandler<AfterTextChangedEventArgs> AfterTextChanged;
		public event EventHandler<EditorActionEventArgs> EditorAction;

		public class EditorActionEventArgs : EventArgs
		{
			internal EditorActionEventArgs(ImeAction actionId) { ActionId = actionId; }
			public ImeAction ActionId { get; }
			public bool Handled { get; set; }
		}

		/// <summary>
		/// Has no effect in this stub and stores no width; on Android it fixes the view's width at
		/// that many pixels.
		/// </summary>
		public void SetWidth(int pixels) { }
		internal void OnEditorAction() => EditorAction?.Invoke(this, new EditorActionEventArgs(ImeOptions == ImeAction.Unspecified ? ImeAction.Done : ImeOptions));

		internal override void Apply(XElement e)
		{
			base.Apply(e);
			text = Resources.Text(Resources.Attr(e, "text")) ?? "";
			Hint = Resources.Text(Resources.Attr(e, "hint"));
			InputType = Resources.Attr(e, "inputType");
		}
	}

	public class EditText : TextView
	{
		public EditText(Context context, IAttributeSet attrs) : base(context, attrs) { Focusable = FocusableInTouchMode = true; }
	}

	public class Button : TextView
	{
		public Button(Context context, IAttributeSet attrs) : base(context, attrs) { Focusable = true; }
	}

	public class CompoundButton : Button
	{
		public CompoundButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public bool Checked { get; set; }

		public override bool PerformClick()
		{
			Checked = !Checked;
			return base.PerformClick();
		}

		internal override void Apply(XElement e)
		{
			base.Apply(e);
			Checked = Resources.Attr(e, "checked") == "true";
		}
	}

	public class CheckBox : CompoundButton
	{
		public CheckBox(Context context, IAttributeSet attrs) : base(context, attrs) { }
	}

	public class ToggleButton : CompoundButton
	{
		/// <summary>
		/// Checked never changes Text in this stub, unlike Android's ToggleButton, which shows
		/// TextOn or TextOff as its text.
		/// </summary>
		internal string TextOn = "ON", TextOff = "OFF";
		public ToggleButton(Context context, IAttributeSet attrs) : base(context, attrs) { }

		internal override void Apply(XElement e)
		{
			base.Apply(e);
			TextOn = Resources.Text(Resources.Attr(e, "textOn")) ?? TextOn;
			TextOff = Resources.Text(Resources.Attr(e, "textOff")) ?? TextOff;
		}
	}

	public class ImageView : View
	{
		public ImageView(Context context, IAttributeSet attrs) : base(context, attrs) { }
	}

	public class ImageButton : ImageView
	{
		public ImageButton(Context context, IAttributeSet attrs) : base(context, attrs) { Focusable = true; }
	}

	public class LinearLayout : ViewGroup
	{
		public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
	}

	public class RelativeLayout : ViewGroup
	{
		public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
	}

	public class FrameLayout : ViewGroup
	{
		public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
	}

	public class ScrollView : FrameLayout
	{
		public ScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }
	}

	public class DatePicker : FrameLayout
	{
		public DatePicker(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public DateTime DateTime { get; private set; } = DateTime.Today;
		public void UpdateDate(int year, int month, int dayOfMonth) => DateTime = new DateTime(year, month + 1, dayOfMonth);
	}

	public abstract class BaseAdapter : Java.Lang.Object
	{
		internal readonly List<AdapterView> views = new List<AdapterView>();
		public abstract int Count { get; }
		public abstract long GetItemId(int position);
		public abstract View GetView(int position, View convertView, ViewGroup parent);

		public void NotifyDataSetChanged()
		{
			foreach (var v in views.ToArray())
				v.Invalidated();
		}
	}

	public abstract class BaseAdapter<T> : BaseAdapter
	{
		public abstract T this[int position] { get; }
	}

	public class ArrayAdapter : BaseAdapter
	{
		readonly Context context;
		readonly int resource;
		readonly IList objects;

		public ArrayAdapter(Context context, int textViewResourceId, IList objects)
		{
			this.context = context;
			resource = textViewResourceId;
			this.objects = objects;
		}

		public override int Count => objects.Count;
		public override long GetItemId(int position) => position;

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			// A layout whose root is not a TextView falls back to its Text1 child here, whereas
			// Android's ArrayAdapter built with this constructor throws.
			var v = convertView ?? LayoutInflater.FromContext(context).Inflate(resource, parent, false);
			(v as TextView ?? v.FindViewById<TextView>(Android.Resource.Id.Text1)).Text = objects[position]?.ToString();
			return v;
		}
	}

	// The rows (a list) or the selected item (a spinner) are built through the adapter as children, at the next
	// layout of the screen that shows the view, as on Android.
	public abstract class AdapterView : ViewGroup
	{
		BaseAdapter adapter;
		internal bool dirty;

		protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public BaseAdapter Adapter
		{
			get => adapter;
			set
			{
				adapter?.views.Remove(this);
				adapter = value;
				adapter?.views.Add(this);
				Changed();
			}
		}

		internal virtual void Changed() => Invalidated();
		internal abstract void Refresh();

		internal void Invalidated()
		{
			dirty = true;
			ActivityThread.RequestLayout();
		}

		internal override void Apply(XElement e)
		{
			base.Apply(e);
			string entries = Resources.Attr(e, "entries");
			if (entries != null)
				Adapter = new ArrayAdapter(Context, Android.Resource.Layout.SimpleListItem1, Resources.StringArray(entries));
		}

		public class ItemClickEventArgs : EventArgs
		{
			internal ItemClickEventArgs(View view, int position, long id) { View = view; Position = position; Id = id; }
			public View View { get; }
			public int Position { get; }
			public long Id { get; }
		}
	}

	public class ListView : AdapterView
	{
		public ListView(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public event EventHandler<ItemClickEventArgs> ItemClick;

		internal override void Refresh()
		{
			var old = new List<View>();
			for (int i = 0; i < ChildCount; i++)
				old.Add(GetChildAt(i));
			// Every item of the adapter becomes a child here, whereas Android's ListView builds
			// only the rows that fit on the screen.
			RemoveAllViews();
			for (int i = 0; Adapter != null && i < Adapter.Count; i++)
				AddView(Adapter.GetView(i, i < old.Count ? old[i] : null, this));
		}

		internal void PerformItemClick(int position) => ItemClick?.Invoke(this, new ItemClickEventArgs(GetChildAt(position), position, Adapter.GetItemId(position)));
	}

	public class Spinner : AdapterView
	{
		public Spinner(Context context, IAttributeSet attrs) : base(context, attrs) { Focusable = true; }

		public int SelectedItemPosition { get; private set; } = -1;

		public void SetSelection(int position)
		{
			SelectedItemPosition = position;
			Invalidated();
		}

		internal override void Changed()
		{
			SelectedItemPosition = Adapter != null && Adapter.Count > 0 ? 0 : -1;
			Invalidated();
		}

		internal override void Refresh()
		{
			var old = GetChildAt(0);
			RemoveAllViews();
			if (Adapter != null && SelectedItemPosition >= 0 && SelectedItemPosition < Adapter.Count)
				AddView(Adapter.GetView(SelectedItemPosition, old, this));
		}
	}
}

namespace Android.Webkit
{
	public class WebSettings : Java.Lang.Object
	{
		public bool JavaScriptEnabled { get; set; }
	}

	public class WebChromeClient : Java.Lang.Object { }

	// Shows the text of a page; only the app's own assets load, nothing is fetched from the web.
	public class WebView : View
	{
		const string Assets = "file:///android_asset/";

		public WebView(Context context, IAttributeSet attrs) : base(context, attrs) { Focusable = true; }

		public WebSettings Settings { get; } = new WebSettings();
		internal string Url, Text;

		/// <summary>
		/// Does nothing in this stub; on Android this client receives the page's JavaScript
		/// dialogs, title and progress.
		/// </summary>
		public void SetWebChromeClient(WebChromeClient client) { }

		public void LoadUrl(string url)
		{
			Url = url;
			string path = url.StartsWith(Assets) ? Path.Combine(AppContext.BaseDirectory, "Assets", url.Substring(Assets.Length)) : null;
			Text = path != null && File.Exists(path) ? Html.ToText(File.ReadAllText(path)) : "Pagina web non disponibile: " + url;
		}

		/// <summary>
		/// mimeType, encoding and historyUrl are ignored here, and data is always read as HTML.
		/// </summary>
		public void LoadDataWithBaseURL(string baseUrl, string data, string mimeType, string encoding, string historyUrl)
		{
			Url = baseUrl;
			Text = Html.ToText(data);
		}
	}
}
