using System;
using System.Net;

namespace FidelityCardMobileLibrary
{
	public partial class CustomerUtils
	{
		public static string PointsToString (decimal points) {
			return points.ToString ("0.##");
		}

		public string CardImageFilename (int baID)
		{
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
			wb.DownloadFileAsync (new Uri (string.Format ("http://fcapp.example/Home/GetCardImage/{0}", BAID)), CardImageFilename (BAID));
		}

		public void DoDownloadImageID (int ImageID, bool thumbnail)
		{
			var address = string.Format ("http://fcapp.example/Home/GetImage{0}/{1}", thumbnail ? "ThumbNail" : "", ImageID);

			WebClient wb = new WebClient ();
			wb.DownloadFile (new Uri (address), ImageIDFilename (ImageID));
		}

        public string GetMacFromCoova()
        {
            try
            {
                String jsonData = "";
                WebClient web = new WebClient();
                System.Threading.Tasks.Task.Run(async () =>
                {
                    jsonData = await web.DownloadStringTaskAsync("http://192.168.182.1:3660/json/status");
                }).Wait();
                var jsonInfo = Newtonsoft.Json.Linq.JObject.Parse(jsonData);
                return (String)jsonInfo["redir"]["macAddress"];
            }
            catch
            {
                return "";
            }
        }
	}
}
