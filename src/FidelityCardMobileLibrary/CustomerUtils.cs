/*
 * Helpers for the customer app: local paths for card and product images in the application data
 * folder, downloads of those images from a server, a network check, points formatting, and reading
 * a MAC address from a local status service. The server base address is read from the FC_APP_URL
 * environment variable, with a fixed default when it is unset. LoadCardAndStartCustomerActivity
 * chains an asynchronous card download to the UI object, so UI must be set before calling it.
 */
using System;
using System.Net;
using FidelityCardMobileLibrary.Models;
using FidelityCardMobileLibrary.UI;

namespace FidelityCardMobileLibrary
{
	public partial class CustomerUtils
	{
		public CustomerUserInterface UI;

		/// <summary>
		/// The application's own data folder, where card and product images are kept.
		/// </summary>
		public string BaseImagesFilename ()
		{
			return Environment.GetFolderPath (Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);
		}

		public virtual bool IsNetworkAvailable ()
		{
			return System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable ();
		}

		/// <summary>
		/// Downloads the card of the customer's business, then starts the customer screen.
		/// </summary>
		public void LoadCardAndStartCustomerActivity (CustomerLoginResult result)
		{
			// The handler ignores the completion arguments, so the customer screen starts even
			// when the download failed or was cancelled.
			DoDownloadCard ((s, e) => UI.StartCustomerActivity (result), result.Customer.BussinesAdministratorID);
		}

		public static string PointsToString (decimal points) {
			// At most two decimals and no trailing zeros: 12.50 gives "12.5", 3 gives "3", 1.234
			// gives "1.23"; the decimal separator follows the current culture.
			return points.ToString ("0.##");
		}

		public string CardImageFilename (int baID)
		{
			// For business 7 this gives card7.jpg in the data folder, the same path DoDownloadCard
			// writes to.
			return System.IO.Path.Combine (BaseImagesFilename (), string.Format ("card{0}.jpg", baID));
		}

		public string ImageIDFilename (int imageID)
		{
			return System.IO.Path.Combine (BaseImagesFilename (), "Image" + imageID.ToString ());
		}

		public void DoDownloadCard (System.ComponentModel.AsyncCompletedEventHandler donwloadCompleted, int BAID)
		{
			WebClient wb = new WebClient ();
			wb.DownloadFileCompleted += donwloadCompleted;
			// DownloadFileAsync returns at once; the completion handler runs after the file is
			// written or the download fails.
			wb.DownloadFileAsync (new Uri (string.Format ((Environment.GetEnvironmentVariable ("FC_APP_URL") ?? "http://fcapp.example") + "/Home/GetCardImage/{0}", BAID)), CardImageFilename (BAID));
		}

		public void DoDownloadImageID (int ImageID, bool thumbnail)
		{
			// A thumbnail request adds "ThumbNail" to the route; both variants are saved to the
			// same local file for that image ID.
			var address = string.Format ((Environment.GetEnvironmentVariable ("FC_APP_URL") ?? "http://fcapp.example") + "/Home/GetImage{0}/{1}", thumbnail ? "ThumbNail" : "", ImageID);

			WebClient wb = new WebClient ();
			wb.DownloadFile (new Uri (address), ImageIDFilename (ImageID));
		}

        public string GetMacFromCoova()
        {
            try
            {
                String jsonData = "";
                WebClient web = new WebClient();
                // Runs the download on a pool thread and blocks until it ends, so this method is
                // synchronous for its caller.
                System.Threading.Tasks.Task.Run(async () =>
                {
                    jsonData = await web.DownloadStringTaskAsync((Environment.GetEnvironmentVariable("FC_COOVA_URL") ?? "http://192.168.182.1:3660") + "/json/status");
                }).Wait();
                var jsonInfo = Newtonsoft.Json.Linq.JObject.Parse(jsonData);
                return (String)jsonInfo["redir"]["macAddress"];
            }
            catch
            {
                // Any failure, whether network, parsing or a missing "redir" object, ends up here
                // as an empty string.
                return "";
            }
        }
	}
}
