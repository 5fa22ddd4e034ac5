// Stand-in for Android.Content, Android.OS, Android.Net and Android.Runtime: contexts, resources read from the app's
// XML files, preferences saved in the device's data folder, the UI looper, the network switch.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Android.App;
using Android.Content.PM;
using Android.Net;
using Android.Views.InputMethods;

namespace Android
{
	public sealed class Resource
	{
		public sealed class Layout { public const int SimpleListItem1 = 17367043; }
		public sealed class Id { public const int Text1 = 16908308; }
	}
}

namespace Android.Content
{
	public enum FileCreationMode { Private = 0 }

	public abstract class Context : Java.Lang.Object
	{
		public const string ConnectivityService = "connectivity";
		public const string InputMethodService = "input_method";

		public PackageManager PackageManager => new PackageManager();
		public string PackageName => (string)PackageManager.Manifest.Attribute("package");

		public void StartActivity(Type type) => ActivityThread.StartActivity(type);

		public void StartActivity(Intent intent)
		{
			if (intent.Action != Intent.ActionView)
				throw new InvalidOperationException("android.content.ActivityNotFoundException: " + intent.Action);
			// Only VIEW intents are handled here, and each one opens the browser screen whatever
			// its URI. Android would look for any activity that handles the intent and throw only
			// if none does.
			ActivityThread.OpenBrowser(intent.Data.ToString());
		}

		/// <summary>
		/// Services other than these two give null here, unlike Android.
		/// </summary>
		public Java.Lang.Object GetSystemService(string name) =>
			name == ConnectivityService ? new ConnectivityManager() : name == InputMethodService ? new InputMethodManager() : (Java.Lang.Object)null;

		public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode)
		{
			lock (ActivityThread.Prefs)
			{
				if (!ActivityThread.Prefs.TryGetValue(name, out var p))
					ActivityThread.Prefs[name] = p = new SharedPreferences(Path.Combine(ActivityThread.DataDir, "shared_prefs", name + ".xml"));
				return p;
			}
		}
	}

	public class Intent : Java.Lang.Object
	{
		public const string ActionView = "android.intent.action.VIEW";
		public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }
		public string Action { get; }
		public Android.Net.Uri Data { get; }
	}

	public interface IDialogInterface
	{
		void Cancel();
		void Dismiss();
	}

	public class DialogClickEventArgs : EventArgs
	{
		public DialogClickEventArgs(int which) { Which = which; }
		public int Which { get; }
	}

	public interface ISharedPreferences
	{
		string GetString(string key, string defValue);
		int GetInt(string key, int defValue);
		bool GetBoolean(string key, bool defValue);
		ISharedPreferencesEditor Edit();
	}

	public interface ISharedPreferencesEditor
	{
		ISharedPreferencesEditor Remove(string key);
		ISharedPreferencesEditor PutString(string key, string value);
		ISharedPreferencesEditor PutInt(string key, int value);
		ISharedPreferencesEditor PutBoolean(string key, bool value);
		bool Commit();
	}

	// Saved as Android does, one XML map per name in shared_prefs.
	sealed class SharedPreferences : Java.Lang.Object, ISharedPreferences
	{
		readonly string path;
		readonly Dictionary<string, object> values = new Dictionary<string, object>();

		public SharedPreferences(string path)
		{
			this.path = path;
			if (File.Exists(path))
				foreach (var e in XDocument.Load(path).Root.Elements())
				{
					string v = (string)e.Attribute("value");
					values[(string)e.Attribute("name")] = e.Name.LocalName == "int" ? int.Parse(v) : e.Name.LocalName == "boolean" ? bool.Parse(v) : (object)e.Value;
				}
		}

		T Get<T>(string key, T defValue) { lock (values) return values.TryGetValue(key, out var v) ? (T)v : defValue; }
		public string GetString(string key, string defValue) => Get(key, defValue);
		public int GetInt(string key, int defValue) => Get(key, defValue);
		public bool GetBoolean(string key, bool defValue) => Get(key, defValue);
		public ISharedPreferencesEditor Edit() => new Editor(this);

		sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
		{
			readonly SharedPreferences prefs;
			readonly Dictionary<string, object> changes = new Dictionary<string, object>();
			public Editor(SharedPreferences prefs) { this.prefs = prefs; }
			ISharedPreferencesEditor Set(string key, object value) { changes[key] = value; return this; }
			public ISharedPreferencesEditor Remove(string key) => Set(key, null);
			public ISharedPreferencesEditor PutString(string key, string value) => Set(key, value);
			public ISharedPreferencesEditor PutInt(string key, int value) => Set(key, value);
			public ISharedPreferencesEditor PutBoolean(string key, bool value) => Set(key, value);

			/// <summary>
			/// Writes the file at once and returns true. A write error throws here, where Android's
			/// Commit returns false.
			/// </summary>
			public bool Commit()
			{
				lock (prefs.values)
				{
					foreach (var c in changes)
						if (c.Value == null)
							prefs.values.Remove(c.Key);
						else
							prefs.values[c.Key] = c.Value;
					Directory.CreateDirectory(Path.GetDirectoryName(prefs.path));
					new XDocument(new XElement("map", prefs.values.Select(v => v.Value is string s
						? new XElement("string", new XAttribute("name", v.Key), s)
						: new XElement(v.Value is int ? "int" : "boolean", new XAttribute("name", v.Key), new XAttribute("value", v.Value.ToString().ToLowerInvariant()))))).Save(prefs.path);
				}
				return true;
			}
		}
	}
}

namespace Android.Content.PM
{
	public enum ScreenOrientation { Unspecified = -1, Portrait = 1 }

	public class PackageInfo : Java.Lang.Object
	{
		public int VersionCode { get; internal set; }
		public string VersionName { get; internal set; }
	}

	public class PackageManager : Java.Lang.Object
	{
		internal XElement Manifest => XDocument.Load(Path.Combine(AppContext.BaseDirectory, "Properties", "AndroidManifest.xml")).Root;

		public PackageInfo GetPackageInfo(string packageName, int flags)
		{
			XNamespace a = Res.Resources.AndroidNs;
			var m = Manifest;
			// The package name and flags are ignored, so every name gets the app's own manifest;
			// Android throws NameNotFoundException for an unknown package.
			return new PackageInfo { VersionCode = (int)m.Attribute(a + "versionCode"), VersionName = (string)m.Attribute(a + "versionName") };
		}
	}
}

namespace Android.Content.Res
{
	// The app's resources: ids and names from its Resource class, layouts, menus and values from its XML files.
	public sealed class Resources
	{
		internal const string AndroidNs = "http://schemas.android.com/apk/res/android";
		static Dictionary<string, Dictionary<string, int>> fields = new Dictionary<string, Dictionary<string, int>>();
		static XElement[] values;

		public class NotFoundException : Exception
		{
			public NotFoundException(string message) : base("android.content.res.Resources$NotFoundException: " + message) { }
		}

		internal static Dictionary<string, int> Fields(string kind)
		{
			lock (fields)
			{
				if (!fields.TryGetValue(kind, out var f))
				{
					var r = ActivityThread.AppAssembly.GetTypes().First(t => t.Name == "Resource" && t.GetNestedType("Layout") != null);
					fields[kind] = f = r.GetNestedType(kind).GetFields().ToDictionary(x => x.Name, x => (int)x.GetValue(null));
				}
				return f;
			}
		}

		// "@+id/name", "@id/name", "@layout/name", "@android:id/text1" ...
		internal static int Ref(string reference)
		{
			if (reference == "@android:id/text1")
				return Android.Resource.Id.Text1;
			var m = Regex.Match(reference, @"^@\+?(\w+)/(\w+)$");
			if (m.Success && Fields(char.ToUpper(m.Groups[1].Value[0]) + m.Groups[1].Value.Substring(1)).TryGetValue(m.Groups[2].Value, out int id))
				return id;
			throw new NotFoundException("no resource " + reference);
		}

		internal static string IdName(int id) =>
			id == Android.Resource.Id.Text1 ? "android:text1" : Fields("Id").FirstOrDefault(f => f.Value == id).Key ?? id.ToString();

		internal static XElement Xml(string kind, int id)
		{
			string name = Fields(kind).FirstOrDefault(f => f.Value == id).Key;
			string path = Path.Combine(AppContext.BaseDirectory, "Resources", kind.ToLowerInvariant(), name + ".xml");
			if (name == null || !File.Exists(path))
				throw new NotFoundException(kind.ToLowerInvariant() + " resource ID #0x" + id.ToString("x") + " " + name);
			return XDocument.Load(path).Root;
		}

		static IEnumerable<XElement> Values(string type, string name)
		{
			values = values ?? Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Resources", "values"), "*.xml").SelectMany(f => XDocument.Load(f).Root.Elements()).ToArray();
			var e = values.FirstOrDefault(v => v.Name.LocalName == type && (string)v.Attribute("name") == name);
			if (e == null)
				throw new NotFoundException("no " + type + " " + name);
			return e.Elements("item").DefaultIfEmpty(e);
		}

		// A text attribute: a string resource, or the literal with Android's escapes.
		internal static string Text(string value) =>
			value == null ? null : value.StartsWith("@string/") ? Values("string", value.Substring(8)).First().Value
			: value.Replace("\\n", "\n").Replace("\\'", "'").Replace("\\\"", "\"");

		internal static string[] StringArray(string reference) => Values("string-array", reference.Substring(reference.IndexOf('/') + 1)).Select(i => i.Value).ToArray();

		internal static string Attr(XElement e, string name) =>
			(string)e.Attributes().FirstOrDefault(a => a.Name.LocalName == name && !a.Name.NamespaceName.EndsWith("/tools"));
	}
}

namespace Android.OS
{
	public class Bundle : Java.Lang.Object { }
	public interface IParcelable { }
	public interface IBinder { }
	public enum BuildVersionCodes { Lollipop = 21 }

	public static class Build
	{
		/// <summary>
		/// Always reports API 21, whatever system the app runs on.
		/// </summary>
		public static class VERSION { public static BuildVersionCodes SdkInt => BuildVersionCodes.Lollipop; }
	}

	public class Handler : Java.Lang.Object
	{
		/// <summary>
		/// Posts always go to the single UI looper; an Android Handler posts to the looper of the
		/// thread that created it.
		/// </summary>
		public bool Post(Action action) { Looper.Post(action); return true; }
		public bool PostDelayed(Action action, long delayMillis) { Looper.Post(action, delayMillis); return true; }
	}

	// The app's one UI thread: a queue of (possibly delayed) callbacks run in order, with its SynchronizationContext.
	internal static class Looper
	{
		static readonly object gate = new object();
		static readonly List<(long due, long seq, Action run)> queue = new List<(long, long, Action)>();
		static readonly Stopwatch clock = Stopwatch.StartNew();
		static readonly List<Exception> errors = new List<Exception>();
		static Thread thread;
		static long seq, lastChange;
		static bool busy;

		internal static long Now => clock.ElapsedMilliseconds;
		internal static bool IsUiThread => Thread.CurrentThread == thread;

		// Nothing queued or running for settleMs.
		internal static bool Quiet(int settleMs) { lock (gate) return !busy && queue.Count == 0 && Now - lastChange >= settleMs; }

		internal static Exception[] Errors(bool clear)
		{
			lock (errors)
			{
				var e = errors.ToArray();
				if (clear)
					errors.Clear();
				return e;
			}
		}

		internal static void Clear() { lock (gate) queue.Clear(); }

		internal static void Post(Action run, long delayMs = 0)
		{
			lock (gate)
			{
				if (thread == null)
				{
					thread = new Thread(Loop) { IsBackground = true, Name = "main" };
					thread.Start();
				}
				queue.Add((Now + delayMs, seq++, run));
				lastChange = Now;
				Monitor.PulseAll(gate);
			}
		}

		internal static T Send<T>(Func<T> f)
		{
			if (IsUiThread)
				return f();
			var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
			Post(() =>
			{
				try { done.SetResult(f()); }
				catch (Exception e) { done.SetException(e); }
			});
			return done.Task.GetAwaiter().GetResult();
		}

		static void Loop()
		{
			SynchronizationContext.SetSynchronizationContext(new UiContext());
			while (true)
			{
				Action run;
				lock (gate)
				{
					while (true)
					{
						int next = -1;
						for (int i = 0; i < queue.Count; i++)
							if (next < 0 || queue[i].due < queue[next].due || (queue[i].due == queue[next].due && queue[i].seq < queue[next].seq))
								next = i;
						long wait = next < 0 ? Timeout.Infinite : queue[next].due - Now;
						if (next >= 0 && wait <= 0)
						{
							run = queue[next].run;
							queue.RemoveAt(next);
							busy = true;
							break;
						}
						Monitor.Wait(gate, (int)wait);
					}
				}
				// An exception would crash the app on a phone: it is kept for the device to show.
				try { run(); }
				catch (Exception e) { lock (errors) errors.Add(e); }
				lock (gate)
				{
					busy = false;
					lastChange = Now;
				}
			}
		}

		sealed class UiContext : SynchronizationContext
		{
			public override void Post(SendOrPostCallback d, object state) => Looper.Post(() => d(state));
			public override void Send(SendOrPostCallback d, object state) => Looper.Send(() => { d(state); return 0; });
			public override SynchronizationContext CreateCopy() => this;
		}
	}
}

namespace Android.Net
{
	public sealed class Uri : Java.Lang.Object
	{
		public static Uri Parse(string uriString) => new Uri { str = uriString };
	}

	public class NetworkInfo : Java.Lang.Object
	{
		internal NetworkInfo(bool connected) { IsConnected = connected; }
		public bool IsConnected { get; }
	}

	public class ConnectivityManager : Java.Lang.Object
	{
		/// <summary>
		/// Always a single network, connected or not according to the device's network switch;
		/// Android lists each network it knows.
		/// </summary>
		public NetworkInfo[] GetAllNetworkInfo() => new[] { new NetworkInfo(ActivityThread.NetworkOn) };
	}
}

namespace Android.Runtime
{
	public enum JniHandleOwnership { DoNotTransfer = 0, TransferLocalRef = 1 }

	[AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
	public sealed class GeneratedEnumAttribute : Attribute { }
}
