/*
 * Shows a dialog with the account details from the AccountInfoResult given to the constructor,
 * writing each value into a labelled Italian text row when the view is built. The points, company
 * and circuit rows are filled only when the account belongs to a circuit; otherwise those rows are
 * hidden. A close button dismisses the dialog.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using FidelityCardMobileLibrary.Models;

namespace FidelityCardMobile
{
	public class InfoAccountFragment : MyDialogFragment
	{
		private AccountInfoResult accountInfo;

		/// <summary>
		/// OnCreateView reads every value from this object, so ai must not be null.
		/// </summary>
		public InfoAccountFragment(AccountInfoResult ai)
		{
			accountInfo = ai;
		}

		public override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);
		}

		public override View OnCreateView(LayoutInflater inflater, 
			ViewGroup container, 
			Bundle savedInstanceState)
		{
			View v = inflater.Inflate (Resource.Layout.InfoAccountFragment, container, false);

			v.FindViewById<TextView> (Resource.Id.info_operatorName).Text =
				"Operatore: " + accountInfo.OperatorName;
			// Both expiration dates are written day first: two-digit day, two-digit month, then a
			// four-digit year.
			v.FindViewById<TextView> (Resource.Id.info_passwordExpiration).Text =
				"Scadenza password: " + accountInfo.AccountPasswordExpiration.ToString("dd/MM/yyyy");
			v.FindViewById<TextView> (Resource.Id.info_storeName).Text =
				"Punto vendita: " + accountInfo.StoreName;
			v.FindViewById<TextView> (Resource.Id.info_serviceExpiration).Text =
				"Scadenza del servizio: " + accountInfo.ServiceExpiration.ToString("dd/MM/yyyy");
			v.FindViewById<TextView> (Resource.Id.info_smsAvailable).Text =
				"SMS disponibili: " + accountInfo.AvailableSMS.ToString();

			// parte visibile solo se la struttura è circuito
			if(accountInfo.IsCircuit)
			{
				v.FindViewById<TextView> (Resource.Id.info_pointsBalance).Text =
					"Saldo punti: " + accountInfo.PointsBalance.ToString();
				v.FindViewById<TextView> (Resource.Id.info_companyName).Text =
					"Azienda: " + accountInfo.CompanyName;
				v.FindViewById<TextView> (Resource.Id.info_circuitName).Text =
					"Circuito: " + accountInfo.CircuitName;
			}
			// struttura  standalone
			else
			{
				// Invisible rather than Gone, so the three empty rows still keep their space in
				// the layout.
				v.FindViewById<TextView> (Resource.Id.info_pointsBalance).Visibility = ViewStates.Invisible;
				v.FindViewById<TextView> (Resource.Id.info_companyName).Visibility = ViewStates.Invisible;
				v.FindViewById<TextView> (Resource.Id.info_circuitName).Visibility = ViewStates.Invisible;
			}

			// The title is set on the dialog that hosts this fragment, not in the inflated layout.
			Dialog.SetTitle("Informazioni sull'account");

			Button closeButton = v.FindViewById<Button>(Resource.Id.account_btn_close);
			closeButton.Click += (o, e) => Dismiss ();
   
			return v;
		} 
	}
}
