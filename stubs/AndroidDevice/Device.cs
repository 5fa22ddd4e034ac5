// Stand-in device: plays the phone for the app on the Android stand-in, takes taps and typing, shows the screens as text.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Android.App;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Support.V4.View;
using Android.Support.V7.App;
using Android.Views;
using Android.Webkit;
using Android.Widget;

namespace AndroidDevice
{
	public class Device
	{
		const int SettleMs = 150, QuietTimeoutMs = 30000;
		readonly List<string> notes = new List<string>();

		class DeviceError : Exception
		{
			public DeviceError(string message) : base(message) { }
		}

		// A fresh start of the app's process (phone locale it-IT), its data in dataDir, on the launcher activity.
		public Device(string dataDir)
		{
			var it = new CultureInfo("it-IT");
			CultureInfo.DefaultThreadCurrentCulture = it;
			CultureInfo.DefaultThreadCurrentUICulture = it;
			Directory.CreateDirectory(dataDir);
			Looper.Clear();
			Looper.Errors(true);
			Looper.Send(() =>
			{
				CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = it;
				ActivityThread.Start(typeof(FidelityCardMobile.FCApp), dataDir);
				return 0;
			});
			RunUntilQuiet();
		}

		public string Screen => Looper.Send(Render);

		// Runs one command, lets the app settle, and returns the screen.
		public string Run(string command)
		{
			notes.Clear();
			var p = command.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
			try
			{
				if (p.Length == 0)
					return Screen;
				if (p[0] == "wait")
					Thread.Sleep(Int(p, 1));
				else
					Looper.Send(() => { Execute(p, command); return 0; });
			}
			catch (DeviceError e) { notes.Add("! " + e.Message); }
			catch (Exception e) { notes.Add("! crash: " + e); }
			RunUntilQuiet();
			// A crash is shown on the screen after the command that saw it.
			return Looper.Send(() =>
			{
				string s = Render();
				Looper.Errors(true);
				return s;
			});
		}

		// Lets the app run until the screen shows text, and returns the screen; throws with the screen on timeout.
		public string WaitFor(string text, int timeoutMs = 10000)
		{
			long end = Looper.Now + timeoutMs;
			while (true)
			{
				RunUntilQuiet();
				string s = Screen;
				if (s.Contains(text))
					return s;
				if (Looper.Now > end)
					throw new TimeoutException("\"" + text + "\" not on the screen after " + timeoutMs + " ms:\n" + s);
				Thread.Sleep(50);
			}
		}

		// Until nothing is queued or running for a moment and no progress dialog is open.
		public void RunUntilQuiet()
		{
			long end = Looper.Now + QuietTimeoutMs;
			while (Looper.Now < end && !(Looper.Quiet(SettleMs) && Volatile.Read(ref ActivityThread.OpenProgress) == 0))
				Thread.Sleep(10);
		}

		static int Int(string[] p, int i) =>
			i < p.Length && int.TryParse(p[i], out int n) ? n : throw new DeviceError("a number is missing: " + string.Join(" ", p));

		static string Rest(string line, int n) => Regex.Match(line.Trim(), @"^(\S+\s+){" + n + @"}(.*)$").Groups[2].Value;

		static Dialog TopDialog => ActivityThread.Top?.dialogs.LastOrDefault();

		static void Execute(string[] p, string line)
		{
			var top = ActivityThread.Top;
			switch (p[0])
			{
				case "tap":
					if (p.Length > 2 && Find(p[1]) is ListView list)
					{
						int row = Int(p, 2);
						if (row < 0 || row >= list.ChildCount)
							throw new DeviceError("no row " + row + " in " + p[1]);
						if (p.Length > 3)
							Tap(Visible(list.GetChildAt(row)).FirstOrDefault(v => v.Id == Id(p[3])) ?? throw new DeviceError("no " + p[3] + " in row " + row));
						else
							list.PerformItemClick(row);
					}
					else
						Tap(Find(p[1]));
					break;
				case "type":
					var field = Find<EditText>(p);
					if (!field.Enabled)
						throw new DeviceError(p[1] + " is disabled");
					field.RequestFocus();
					// The whole text replaces the field in one assignment, so watchers hear of one
					// change; typing on a phone's keyboard changes the text, and tells the
					// watchers, once per character.
					field.Text = Rest(line, 2);
					break;
				case "enter":
					Find<EditText>(p).OnEditorAction();
					break;
				case "pick":
					var spinner = Find<Spinner>(p);
					int pos = Int(p, 2);
					if (pos < 0 || pos >= (spinner.Adapter?.Count ?? 0))
						throw new DeviceError("no item " + pos + " in " + p[1]);
					// The position is set directly, without the drop-down list that a phone opens
					// when the spinner is tapped.
					spinner.SetSelection(pos);
					break;
				case "menu":
					if (ActivityThread.Covered || TopDialog != null)
						throw new DeviceError("the menu is not on the screen");
					var item = top?.menu?.Items.FirstOrDefault(i => i.Visible && p.Length > 1 && Resources.IdName(i.ItemId) == p[1]) ?? throw new DeviceError("no menu item " + string.Join(" ", p.Skip(1)));
					if (!item.Enabled)
						throw new DeviceError("menu item disabled: " + p[1]);
					top.OnOptionsItemSelected(item);
					item.ExpandActionView();
					break;
				case "tab":
					var bar = (top as AppCompatActivity)?.SupportActionBar;
					int tab = Int(p, 1);
					if (bar == null || tab < 0 || tab >= bar.tabs.Count || ActivityThread.Covered || TopDialog != null)
						throw new DeviceError("no tab " + tab + " on the screen");
					bar.SelectTab(bar.GetTabAt(tab));
					break;
				case "page":
					var pager = Surface().SelectMany(Visible).OfType<ViewPager>().FirstOrDefault() ?? throw new DeviceError("no pages on the screen");
					int page = Int(p, 1);
					if (page < 0 || page >= (pager.Adapter?.Count ?? 0))
						throw new DeviceError("no page " + page);
					pager.CurrentItem = page;
					break;
				case "button":
					string label = Rest(line, 1);
					var dialog = TopDialog as AlertDialog;
					var button = dialog?.buttons.FirstOrDefault(b => string.Equals(b.Value.text, label, StringComparison.OrdinalIgnoreCase));
					if (button?.Value.text == null || ActivityThread.Covered)
						throw new DeviceError("no button " + label);
					dialog.Press(button.Value.Key);
					break;
				case "date":
					var picker = TopDialog?.ContentView as DatePicker ?? throw new DeviceError("no date picker open");
					if (!DateTime.TryParseExact(p.Length > 1 ? p[1] : "", "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
						throw new DeviceError("date as YYYY-MM-DD");
					picker.UpdateDate(date.Year, date.Month - 1, date.Day);
					break;
				case "scan":
					if (ActivityThread.Scanner == null || p.Length < 2)
						throw new DeviceError("the scanner is not open");
					// The scanned code is the rest of the command's text, not an image from a
					// camera.
					ActivityThread.Uncover(Rest(line, 1));
					break;
				case "back":
					ActivityThread.Back();
					break;
				case "network" when p.Length > 1 && (p[1] == "on" || p[1] == "off"):
					ActivityThread.NetworkOn = p[1] == "on";
					break;
				case "launch":
					ActivityThread.Launch();
					break;
				default:
					throw new DeviceError("unknown command: " + line.Trim());
			}
		}

		static int Id(string name) =>
			name == "android:text1" ? Android.Resource.Id.Text1 : Resources.Fields("Id").TryGetValue(name, out int id) ? id : throw new DeviceError("unknown id: " + name);

		// What the user can touch: the scanner's overlay, else the topmost dialog, else the action bar and the activity.
		static IEnumerable<View> Surface()
		{
			var top = ActivityThread.Top;
			if (ActivityThread.Scanner is var s && s != null)
				return s.UseCustomOverlay && s.CustomOverlay != null ? new[] { s.CustomOverlay } : new View[0];
			if (ActivityThread.BrowserUrl != null || top == null)
				return new View[0];
			if (TopDialog != null)
				return TopDialog.ContentView == null ? new View[0] : new[] { TopDialog.ContentView };
			return ActionViews(top).Append(top.content);
		}

		static IEnumerable<View> ActionViews(Activity a) =>
			a.menu?.Items.Where(i => i.Visible && i.ActionView != null && (i.IsActionViewExpanded || !i.Collapsible)).Select(i => i.ActionView) ?? new View[0];

		static IEnumerable<View> Visible(View v)
		{
			if (v.Visibility != ViewStates.Visible)
				yield break;
			yield return v;
			if (v is ViewGroup g)
				for (int i = 0; i < g.ChildCount; i++)
					foreach (var c in Visible(g.GetChildAt(i)))
						yield return c;
		}

		static View Find(string name)
		{
			int id = Id(name);
			return Surface().SelectMany(Visible).FirstOrDefault(v => v.Id == id) ?? throw new DeviceError(name + " is not on the screen");
		}

		static T Find<T>(string[] p) where T : View =>
			Find(p.Length > 1 ? p[1] : "?") as T ?? throw new DeviceError(p[1] + " is not a " + typeof(T).Name);

		static void Tap(View v)
		{
			if (!v.Enabled)
				throw new DeviceError(Resources.IdName(v.Id) + " is disabled");
			// In touch mode a tap on a view that takes the focus gives it the focus first.
			if (v.FocusableInTouchMode && !v.IsFocused && v.RequestFocus())
				return;
			v.PerformClick();
		}

		string Render()
		{
			var sb = new StringBuilder();
			foreach (var n in notes)
				sb.AppendLine(n);
			foreach (var e in Looper.Errors(false))
				sb.AppendLine("! crash: " + e);
			var top = ActivityThread.Top;
			if (ActivityThread.Scanner is var s && s != null)
			{
				sb.AppendLine("== Scanner" + (s.Torch ? " (torch on)" : "") + " ==");
				foreach (var v in Surface())
					Tree(sb, v, 0);
			}
			else if (ActivityThread.BrowserUrl != null)
				sb.AppendLine("== Browser: " + ActivityThread.BrowserUrl + " ==");
			else if (top == null)
				sb.AppendLine("== Home ==");
			else
			{
				var bar = (top as AppCompatActivity)?.SupportActionBar;
				string title = bar != null ? bar.Title ?? top.Label : top.window.NoTitle ? null : top.Label;
				sb.AppendLine("== " + top.GetType().Name + (title != null ? ": " + title : "") + " ==");
				if (bar?.tabs.Count > 0)
					sb.AppendLine("Tabs: " + string.Join(" | ", bar.tabs.Select(t => t.Position + " " + t.Text + (t == bar.selected ? " *" : ""))));
				var items = top.menu?.Items.Where(i => i.Visible).ToList();
				if (items?.Count > 0)
					sb.AppendLine("Menu: " + string.Join(" | ", items.Select(i => Resources.IdName(i.ItemId) + " \"" + i.Title + "\"" + (i.Enabled ? "" : " (disabled)"))));
				foreach (var v in ActionViews(top))
					Tree(sb, v, 0, "ActionView ");
				for (int i = 0; i < top.content.ChildCount; i++)
					Tree(sb, top.content.GetChildAt(i), 0);
				foreach (var d in top.dialogs)
				{
					sb.AppendLine("-- " + d.GetType().Name + (d.Title != null && !d.Window.NoTitle ? ": " + d.Title : "") + " --");
					var a = d as AlertDialog;
					foreach (var l in a?.Message?.Split('\n') ?? new string[0])
						sb.AppendLine("  " + l);
					if (d.ContentView != null)
						Tree(sb, d.ContentView, 1);
					if (a?.buttons.Count > 0)
						sb.AppendLine("  " + string.Join(" ", a.buttons.Values.Select(b => "[" + b.text + "]")));
				}
			}
			return sb.ToString();
		}

		// One line per visible view: type, #id, text or state; circles drawn as ● (filled) and ○.
		static void Tree(StringBuilder sb, View v, int depth, string prefix = "")
		{
			if (v.Visibility != ViewStates.Visible)
				return;
			sb.Append(' ', depth * 2).Append(prefix).Append(v.GetType().Name);
			if (v.Id != 0)
				sb.Append(" #").Append(Resources.IdName(v.Id));
			switch (v)
			{
				case CompoundButton c:
					sb.Append(c.Checked ? " [x] " : " [ ] ").Append(Quote(c is ToggleButton tb ? (c.Checked ? tb.TextOn : tb.TextOff) : c.Text));
					break;
				case TextView t:
					sb.Append(' ').Append(Quote(t.InputType?.Contains("assword") == true ? new string('•', t.Text.Length) : t.Text));
					if (t.Text == "" && t.Hint != null)
						sb.Append(" (").Append(t.Hint).Append(')');
					break;
				case Spinner sp:
					sb.Append(" [").Append(sp.SelectedItemPosition).Append(']');
					break;
				case ViewPager pager:
					sb.Append(" page ").Append(pager.CurrentItem).Append(" of ").Append(pager.Adapter?.Count ?? 0);
					break;
				case DatePicker dp:
					sb.Append(' ').Append(dp.DateTime.ToString("yyyy-MM-dd"));
					break;
			}
			if (v.Description != null)
				sb.Append(" (").Append(v.Description).Append(')');
			if (!v.Enabled)
				sb.Append(" (disabled)");
			// Of what the view draws, only the circles the stub Canvas records reach the screen's
			// text, one mark for each distinct x position.
			var canvas = new Canvas();
			v.Draw(canvas);
			if (canvas.Circles.Count > 0)
				sb.Append(' ').Append(string.Concat(canvas.Circles.GroupBy(c => c.cx).OrderBy(g => g.Key).Select(g => g.Any(c => c.filled) ? "●" : "○")));
			sb.AppendLine();
			if (v is WebView w && w.Text != null)
				foreach (var l in w.Text.Split('\n'))
					sb.Append(' ', depth * 2 + 2).AppendLine(l);
			if (v is ViewGroup g)
				for (int i = 0; i < g.ChildCount; i++)
					Tree(sb, g.GetChildAt(i), depth + 1, v is ListView ? "[" + i + "] " : "");
		}

		static string Quote(string s) => "\"" + s.Replace("\n", " / ") + "\"";

		public static void Main(string[] args)
		{
			Console.OutputEncoding = Encoding.UTF8;
			// What the app itself writes goes to standard error, as a phone's log; the screens to standard output.
			var screen = Console.Out;
			Console.SetOut(Console.Error);
			int i = Array.IndexOf(args, "--data");
			var device = new Device(i >= 0 && i + 1 < args.Length ? args[i + 1] : Path.Combine(Path.GetTempPath(), "AndroidDevice"));
			screen.WriteLine(device.Screen);
			for (string line; (line = Console.ReadLine()) != null && line.Trim() != "quit";)
				if (line.Trim() != "")
				{
					screen.WriteLine("> " + line.Trim());
					screen.WriteLine(device.Run(line));
				}
		}
	}
}
