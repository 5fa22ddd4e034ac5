using FidelityCardMobileLibrary.Models;

namespace FidelityCardMobileLibrary
{
	public class Utils
	{
		public static string PointsToString (decimal points) {
			return points.ToString ("0.##");
		}

		public Customer DefaultCustomer () {
			var customer = new Customer();
			customer.CustomerID = 0;
			customer.SMSSendType = (int) Enums.SMSSendType.BirthDay | (int) Enums.SMSSendType.Credit | (int) Enums.SMSSendType.Purchases;
			customer.EMailSendType = customer.SMSSendType;
			customer.AllowProfiling = true;
			return customer;
		}
	}
}
