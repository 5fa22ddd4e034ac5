// Stand-in placeholders: one type, named as in Android, for each namespace the app imports without using it.
namespace Android.Graphics.Drawables { public class Drawable : Java.Lang.Object { } }
namespace Android.Hardware.Fingerprints { public class FingerprintManager : Java.Lang.Object { } }
namespace Android.Preferences { public class PreferenceManager : Java.Lang.Object { } }
namespace Android.Support.V7.Widget { public class Toolbar : Java.Lang.Object { } }
namespace Android.Views.Animations { public class Animation : Java.Lang.Object { } }
namespace Java.Interop { public sealed class ExportAttribute : System.Attribute { } }
namespace ZXing.Net.Mobile.Android { public class PermissionsHandler { } }
