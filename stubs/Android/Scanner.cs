// Stand-in for the scanner of ZXing.Net.Mobile: a scanner screen over the app that reads what the device's camera is shown.
using System.Threading.Tasks;
using Android.App;

namespace ZXing.Mobile
{
	public class MobileBarcodeScanner
	{
		TaskCompletionSource<Result> scan;
		internal bool Torch;

		public static void Initialize(Application app) { }
		public bool UseCustomOverlay { get; set; }
		public Android.Views.View CustomOverlay { get; set; }
		public void ToggleTorch() => Torch = !Torch;

		// Completes with the code read, or null when the user goes back.
		public Task<Result> Scan()
		{
			scan = new TaskCompletionSource<Result>();
			ActivityThread.OpenScanner(this);
			return scan.Task;
		}

		internal void Complete(string code) => scan.TrySetResult(code == null ? null : new Result(code, null, null, BarcodeFormat.CODE_128));
	}
}
