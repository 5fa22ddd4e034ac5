/*
 * Shared helpers: points formatting, a default new customer, and virtual hooks for network and
 * login storage that throw NotImplementedException here and must be overridden before use.
 */
using System;
using FidelityCardMobileLibrary.Models;

namespace FidelityCardMobileLibrary
{
	public class Utils
	{
		public static string PointsToString (decimal points) {
			// Same formatting as CustomerUtils.PointsToString: up to two decimals, trailing zeros
			// dropped, so 7.10 gives "7.1".
			return points.ToString ("0.##");
		}

		public Customer DefaultCustomer () {
			var customer = new Customer();
			customer.CustomerID = 0;
			// The three flags are combined with OR into one bit mask, so by default the customer
			// gets birthday, credit and purchase messages.
			customer.SMSSendType = (int) Enums.SMSSendType.BirthDay | (int) Enums.SMSSendType.Credit | (int) Enums.SMSSendType.Purchases;
			// Email notifications start with the same flags as SMS.
			customer.EMailSendType = customer.SMSSendType;
			customer.AllowProfiling = true;
			return customer;
		}

		public virtual bool IsNetworkAvailable () {
			throw new NotImplementedException ();
		}

		/// <summary>
		/// Returns "" when the login data is stored, else the error text.
		/// </summary>
		public virtual string StoreLoginData (string username, string password, bool savePassword, LoginResult loginResult) {
			throw new NotImplementedException ();
		}

		public virtual string LoadLoginData (ref string username, ref string password, ref bool savePassword) {
			throw new NotImplementedException ();
		}

		public virtual void GetAccountInfos (ref int BussinesAdministratorID, ref int ResellerID, ref int Flags) {
			throw new NotImplementedException ();
		}
	}
}
