/*
 * Shows a dialog for editing the customer held in FCApp.FCData.CurrentEditingCustomer and saving
 * it. OnCreateView inflates the layout, FindViews looks up the widgets and wires their handlers,
 * then UpdateFields copies the customer into the widgets. When the user taps update, GetFields
 * checks the input and copies it back into that same shared customer object. Only if every check
 * passes is the customer handed to FCApp.Jobs.DoUpdateCustomer, whose callback closes the dialog
 * and reloads. The two date pickers write straight into the shared customer when a date is picked,
 * without waiting for update.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using ZXing.Mobile;
using Android.Support.V4.App;


using FidelityCardMobile.PlatformSpecific;
using FidelityCardMobileLibrary.Models;
using FidelityCardMobileLibrary;

namespace FidelityCardMobile
{
	/// <summary>
	/// Holds only widget references, never its own copy of the customer, so every read and write
	/// goes through whatever object CurrentEditingCustomer points to at that moment.
	/// </summary>
	public class FragmentEditCustomer : MyDialogFragment
	{
		/// <summary>
		/// Filled by FindViews during OnCreateView and null before then.
		/// </summary>
		EditText etCardCode;
		EditText etFirstName;
		EditText etLastName;
		EditText etPoints;
		EditText etCredit;
		EditText etDiscount;
		EditText etAddress;
		EditText etZIP;
		EditText etCity;
		EditText etProvince;
		EditText etCountry;
		EditText etEMail;
		EditText etMobilePhoneNumber;
		EditText etPhoneNumber;
		EditText etDocumentNumber;
		EditText etDocumentIssuedBy;
		EditText etCF;
		EditText etNote;
		TextView tvPresentedBy;

		/// <summary>
		/// Selecting one of these spinners by focus opens its list at once, because of the
		/// FocusChange handlers wired in FindViews.
		/// </summary>
		Spinner spGroup;
		Spinner spDocument;

		ToggleButton tbMale;
		Button btBornDate;
		Button btDocumentIssuedOnDate;

		/// <summary>
		/// Each box stands for one bit of SMSSendType or EMailSendType, using the masks set in
		/// UpdateFields and GetFields.
		/// </summary>
		CheckBox cbSMSAnn;
		CheckBox cbSMSPro;
		CheckBox cbSMSBen;
		CheckBox cbEMailAnn;
		CheckBox cbEMailPro;
		CheckBox cbEMailBen;
		CheckBox cbConsensoProf;

		/// <summary>
		/// Only calls the base class; all view setup happens in OnCreateView.
		/// </summary>
		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
		}

		/// <summary>
		/// Must run before UpdateFields, which writes into the fields assigned here.
		/// </summary>
		private void FindViews(ViewGroup view)
		{
			etCardCode = view.FindViewById<EditText>(Resource.Id.etCardCode);
			etFirstName = view.FindViewById<EditText>(Resource.Id.etFirstName);
			etLastName = view.FindViewById<EditText>(Resource.Id.etLastName);
			etPoints = view.FindViewById<EditText>(Resource.Id.etPoints);
			etCredit = view.FindViewById<EditText>(Resource.Id.etCredit);
			etDiscount = view.FindViewById<EditText>(Resource.Id.etDiscount);
			etAddress = view.FindViewById<EditText>(Resource.Id.etAddress);
			etZIP = view.FindViewById<EditText>(Resource.Id.etZIP);
			etCity = view.FindViewById<EditText>(Resource.Id.etCity);
			etProvince = view.FindViewById<EditText>(Resource.Id.etProvince);
			etCountry = view.FindViewById<EditText>(Resource.Id.etCountry);

			spGroup = view.FindViewById<Spinner>(Resource.Id.spGroup);
			// When focus lands on the spinner, for example by moving to the next field,
			// PerformClick opens its dropdown so a choice is made without a second tap.
			spGroup.FocusChange += delegate (object sender, View.FocusChangeEventArgs e)
			{
				if (e.HasFocus)
				{
					spGroup.PerformClick();
				}
			};

			spGroup.Focusable = true;
			spGroup.FocusableInTouchMode = true;

			tbMale = view.FindViewById<ToggleButton>(Resource.Id.tbMale);
			btBornDate = view.FindViewById<Button>(Resource.Id.btBornDate);
			// Opens the picker on the current BornDate, which may be null. The callback stores the
			// picked date on the customer at once and shows it as day/month/year, so 5 March 1990
			// displays as "05/03/1990". Closing the dialog without updating leaves that date
			// already changed.
			btBornDate.Click += delegate (object sender, EventArgs args)
			{
				var ft = Activity.SupportFragmentManager.BeginTransaction();
				var dialog = new DatePickerDialog.DatePickerDialogFragment(Activity, FCApp.FCData.CurrentEditingCustomer.BornDate,
					(send, e) =>
					{
						FCApp.FCData.CurrentEditingCustomer.BornDate = (send as DatePickerDialog.DatePickerDialogFragment).Date;
						btBornDate.Text = FCApp.FCData.CurrentEditingCustomer.BornDate.Value.ToString("dd/MM/yyyy");
					}
				);
				dialog.Show(ft, "date_picker");
			};
			etEMail = view.FindViewById<EditText>(Resource.Id.etEMail);
			etMobilePhoneNumber = view.FindViewById<EditText>(Resource.Id.etMobilePhoneNumber);
			etPhoneNumber = view.FindViewById<EditText>(Resource.Id.etPhoneNumber);
			etDocumentNumber = view.FindViewById<EditText>(Resource.Id.etDocumentNumber);
			etDocumentIssuedBy = view.FindViewById<EditText>(Resource.Id.etDocumentIssuedBy);
			etCF = view.FindViewById<EditText>(Resource.Id.etCF);
			etNote = view.FindViewById<EditText>(Resource.Id.etNote);
			tvPresentedBy = view.FindViewById<TextView>(Resource.Id.tvPresentedBy);
			spDocument = view.FindViewById<Spinner>(Resource.Id.spDocument);

			spDocument.Focusable = true;
			spDocument.FocusableInTouchMode = true;

			spDocument.FocusChange += delegate (object sender, View.FocusChangeEventArgs e)
			{
				if (e.HasFocus)
				{
					spDocument.PerformClick();
				}
			};
			btDocumentIssuedOnDate = view.FindViewById<Button>(Resource.Id.btDocumentIssuedOnDate);
			// Works like the birth date picker, but for the document issue date.
			btDocumentIssuedOnDate.Click += delegate (object sender, EventArgs args)
			{
				var ft = Activity.SupportFragmentManager.BeginTransaction();
				var dialog = new DatePickerDialog.DatePickerDialogFragment(Activity, FCApp.FCData.CurrentEditingCustomer.DocumentIssuedDate,
					(send, e) =>
					{
						FCApp.FCData.CurrentEditingCustomer.DocumentIssuedDate = (send as DatePickerDialog.DatePickerDialogFragment).Date;
						btDocumentIssuedOnDate.Text = FCApp.FCData.CurrentEditingCustomer.DocumentIssuedDate.Value.ToString("dd/MM/yyyy");
					}
				);
				dialog.Show(ft, null);
			};

			cbSMSAnn = view.FindViewById<CheckBox>(Resource.Id.cbSMSAnn);
			cbSMSPro = view.FindViewById<CheckBox>(Resource.Id.cbSMSPro);
			cbSMSBen = view.FindViewById<CheckBox>(Resource.Id.cbSMSBen);
			cbEMailAnn = view.FindViewById<CheckBox>(Resource.Id.cbEMailAnn);
			cbEMailPro = view.FindViewById<CheckBox>(Resource.Id.cbEMailPro);
			cbEMailBen = view.FindViewById<CheckBox>(Resource.Id.cbEMailBen);
			cbConsensoProf = view.FindViewById<CheckBox>(Resource.Id.cbConsensoProf);

			// Declared outside the handler and assigned again on every scan. Each tap creates a
			// new scanner with a freshly inflated overlay.
			View zxingOverlay;
			Button flashButton;
			Button btScanCode = view.FindViewById<Button>(Resource.Id.btScanCode);
			Button btUpdate = view.FindViewById<Button>(Resource.Id.btUpdate);
			btScanCode.Click += async (c, e) =>
			{
				var scanner = new MobileBarcodeScanner();
				zxingOverlay = LayoutInflater.FromContext(Activity).Inflate(Resource.Layout.ZxingCustomOverlay, null);
				flashButton = zxingOverlay.FindViewById<Button>(Resource.Id.btFlash);
				// The flash button toggles the torch of the scanner created for this same tap.
				flashButton.Click += (object sender, EventArgs p) =>
				{
					scanner.ToggleTorch();
				};
				scanner.CustomOverlay = zxingOverlay;
				scanner.UseCustomOverlay = true;
				// A null result ends the scan without touching the card code. A scanned value only
				// fills the text box; it reaches the customer when GetFields runs.
				var result = await scanner.Scan();

				if (result != null)
				{
					etCardCode.Text = result.Text;
					etCardCode.RequestFocus();
					Activity.HideSoftKeyboard();
				}
			};

			// If GetFields fails, nothing is sent and the dialog stays open showing the message
			// GetFields raised.
			btUpdate.Click += (c, e) =>
			{
				if (GetFields())
				{
					// After the update, the callback closes the dialog and reloads the customer.
					// For a newly created customer that has a presenter, it also records who
					// presented them.
					FCApp.Jobs.DoUpdateCustomer(FCApp.FCData.CurrentEditingCustomer, (result) =>
							{
								Dismiss();
								FCApp.Jobs.ReloadCustomer();
								if (result.NewCustomer)
								{
									if (result.Customer.PresentedByCustomerID != null)
									{
										// The cast from the nullable ID is reached only after the
										// null check above.
										FCApp.Jobs.DoPresentNewCustomer(result.Customer.CustomerID, (int)result.Customer.PresentedByCustomerID);
									}
								}
							}
					);
				}
			};
		}

		/// <summary>
		/// The layout is inflated with attachToRoot false, so the dialog framework adds the view
		/// itself. Widgets are bound before being filled.
		/// </summary>
		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			var rootView = (ViewGroup)inflater.Inflate(Resource.Layout.fragment_edit_customer, container, false);

			FindViews(rootView);

			UpdateFields();

			return rootView;
		}

		private void UpdateFields()
		{
			// customer's groups
			var customersGroupsAdapter = new CustomersGroupsAdapter(Activity, FCApp.FCData.CurrentCustomersGroups);
			// A group ID of 0 counts as unset and is replaced by the first group's ID. This
			// indexes [0], so an empty group list throws here.
			spGroup.Adapter = customersGroupsAdapter;
			if (FCApp.FCData.CurrentEditingCustomer.CustomersGroupID == 0)
			{
				FCApp.FCData.CurrentEditingCustomer.CustomersGroupID =
					FCApp.FCData.CurrentCustomersGroups[0].CustomersGroupID;
			}
			// The adapter and GetFields both use positions in CurrentCustomersGroups, so a list
			// index serves as the spinner position.
			var cgp = FCApp.FCData.CurrentCustomersGroups.FindIndex(
				(g) => g.CustomersGroupID == FCApp.FCData.CurrentEditingCustomer.CustomersGroupID);
			spGroup.SetSelection(cgp);

			// card code 
			etCardCode.Text = FCApp.FCData.CurrentEditingCustomer.CardCode;

			// names
			etFirstName.Text = FCApp.FCData.CurrentEditingCustomer.FirstName;
			etLastName.Text = FCApp.FCData.CurrentEditingCustomer.LastName;

			// points, credit and discount credit
			etPoints.Text = Utils.PointsToString(FCApp.FCData.CurrentEditingCustomer.Points);
			// The format gives two decimals, and any comma is turned into a dot, so 12.5 shows as
			// "12.50" whatever the culture. GetFields turns the dot back into a comma.
			etCredit.Text = FCApp.FCData.CurrentEditingCustomer.Credit.ToString("#0.00").Replace(",", ".");
			etDiscount.Text = FCApp.FCData.CurrentEditingCustomer.DiscountCredit.ToString("#0.00").Replace(",", ".");

			// addresses
			etAddress.Text = FCApp.FCData.CurrentEditingCustomer.Address;
			etZIP.Text = FCApp.FCData.CurrentEditingCustomer.ZipCode;
			etCity.Text = FCApp.FCData.CurrentEditingCustomer.City;
			etProvince.Text = FCApp.FCData.CurrentEditingCustomer.Province;
			etCountry.Text = FCApp.FCData.CurrentEditingCustomer.Country;

			// male and brown date
			tbMale.Checked = FCApp.FCData.CurrentEditingCustomer.Male;
			// With no date set, the button shows a placeholder label instead of a date.
			btBornDate.Text = (FCApp.FCData.CurrentEditingCustomer.BornDate != null) ?
				FCApp.FCData.CurrentEditingCustomer.BornDate.Value.ToString("dd/MM/yyyy") : "Data di nascita";

			// contacts
			etEMail.Text = FCApp.FCData.CurrentEditingCustomer.EMail;
			etMobilePhoneNumber.Text = FCApp.FCData.CurrentEditingCustomer.MobilePhone;
			etPhoneNumber.Text = FCApp.FCData.CurrentEditingCustomer.Telephone;

			// delivery documents and tax code
			etDocumentNumber.Text = FCApp.FCData.CurrentEditingCustomer.DocumentNumber;
			etDocumentIssuedBy.Text = FCApp.FCData.CurrentEditingCustomer.DocumentIssuedBy;
			etCF.Text = FCApp.FCData.CurrentEditingCustomer.TaxCode;
			etNote.Text = FCApp.FCData.CurrentEditingCustomer.Note;
			// The presenter is appended through string concatenation. Invisible keeps the view's
			// space in the layout, unlike Gone.
			if (FCApp.FCData.CurrentEditingCustomer.PresentedByCustomer != null)
			{
				tvPresentedBy.Text = "Presentato da: " + FCApp.FCData.CurrentEditingCustomer.PresentedByCustomer;
				tvPresentedBy.Visibility = ViewStates.Visible;
			}
			else
			{
				tvPresentedBy.Visibility = ViewStates.Invisible;
			}

			// document type and issued date
			spDocument.SetSelection(FCApp.FCData.CurrentEditingCustomer.DocumentTypeID);
			btDocumentIssuedOnDate.Text = (FCApp.FCData.CurrentEditingCustomer.DocumentIssuedDate != null) ?
				FCApp.FCData.CurrentEditingCustomer.DocumentIssuedDate.Value.ToString("dd/MM/yyyy") : "Data di rilascio";

			// type sending SMS
			cbSMSAnn.Checked = ((FCApp.FCData.CurrentEditingCustomer.SMSSendType & 1) != 0);
			cbSMSBen.Checked = ((FCApp.FCData.CurrentEditingCustomer.SMSSendType & 2) != 0);
			cbSMSPro.Checked = ((FCApp.FCData.CurrentEditingCustomer.SMSSendType & 4) != 0);

			// type sending eMail
			cbEMailAnn.Checked = ((FCApp.FCData.CurrentEditingCustomer.EMailSendType & 1) != 0);
			cbEMailBen.Checked = ((FCApp.FCData.CurrentEditingCustomer.EMailSendType & 2) != 0);
			cbEMailPro.Checked = ((FCApp.FCData.CurrentEditingCustomer.EMailSendType & 4) != 0);

			// allow profiling
			cbConsensoProf.Checked = FCApp.FCData.CurrentEditingCustomer.AllowProfiling;
		}

		/// <summary>
		/// Returns false at the first invalid field, after showing a message. Fields checked before
		/// the failure have already been written to the shared customer.
		/// </summary>
		private bool GetFields()
		{
			// customer group
			if (spGroup.SelectedItemPosition >= 0)
				FCApp.FCData.CurrentEditingCustomer.CustomersGroupID = FCApp.FCData.CurrentCustomersGroups[spGroup.SelectedItemPosition].CustomersGroupID;
			else
			{
				FCApp.UI.ShowMessage("Il gruppo non è valido!", null);
				return false;
			}

			// card code must has at least 4 character (and no more than 20)
			FCApp.FCData.CurrentEditingCustomer.CardCode = etCardCode.Text.Trim();
			if (FCApp.FCData.CurrentEditingCustomer.CardCode.Length < 4 || FCApp.FCData.CurrentEditingCustomer.CardCode.Length > 20)
			{
				FCApp.UI.ShowMessage("Il codice della card deve essere compreso tra 4 e 20 caratteri!", null);
				return false;
			}

			// names
			FCApp.FCData.CurrentEditingCustomer.FirstName = etFirstName.Text.Trim();
			// Text made only of spaces trims to empty and is rejected the same way as blank text.
			if (FCApp.FCData.CurrentEditingCustomer.FirstName.Length == 0)
			{
				etFirstName.RequestFocus();
				FCApp.UI.ShowMessage("Il nome del cliente è obbligatorio!", null);
				return false;
			}
			FCApp.FCData.CurrentEditingCustomer.LastName = etLastName.Text.Trim();
			if (FCApp.FCData.CurrentEditingCustomer.LastName.Length == 0)
			{
				etLastName.RequestFocus();
				FCApp.UI.ShowMessage("Il cognome del cliente è obbligatorio!", null);
				return false;
			}

			// points, value and discount credit
			try
			{
				// Parsing uses the current culture, with a typed dot read as a comma as for credit.
				// Any parse failure, including empty text, focuses the field and stops the save.
				FCApp.FCData.CurrentEditingCustomer.Points = decimal.Parse(etPoints.Text.Replace(".", ","));
			}
			catch
			{
				etPoints.RequestFocus();
				FCApp.UI.ShowMessage("Il valore dei punti non è valido!", null);
				return false;
			}
			try
			{
				// A typed dot is turned into a comma before parsing, the reverse of the display
				// format, so "12.50" is parsed as 12,50.
				FCApp.FCData.CurrentEditingCustomer.Credit = Decimal.Parse(etCredit.Text.Replace(".", ","));
			}
			catch
			{
				etCredit.RequestFocus();
				FCApp.UI.ShowMessage("Il valore del credito non è valido!", null);
				return false;
			}
			try
			{
				// Parsed the same way as credit, with its own message and focus on failure.
				FCApp.FCData.CurrentEditingCustomer.DiscountCredit = Decimal.Parse(etDiscount.Text.Replace(".", ","));
			}
			catch
			{
				etDiscount.RequestFocus();
				FCApp.UI.ShowMessage("Il valore dello sconto accumulato non è valido!", null);
				return false;
			}

			// addresses
			FCApp.FCData.CurrentEditingCustomer.Address = etAddress.Text.Trim();
			FCApp.FCData.CurrentEditingCustomer.ZipCode = etZIP.Text.Trim();
			FCApp.FCData.CurrentEditingCustomer.City = etCity.Text.Trim();
			FCApp.FCData.CurrentEditingCustomer.Province = etProvince.Text.Trim();
			FCApp.FCData.CurrentEditingCustomer.Country = etCountry.Text.Trim();

			// male
			FCApp.FCData.CurrentEditingCustomer.Male = tbMale.Checked;

			// contacts
			FCApp.FCData.CurrentEditingCustomer.EMail = etEMail.Text.Trim();
			FCApp.FCData.CurrentEditingCustomer.MobilePhone = etMobilePhoneNumber.Text.Trim();
			FCApp.FCData.CurrentEditingCustomer.Telephone = etPhoneNumber.Text.Trim();

			// delivery documents and tax code
			FCApp.FCData.CurrentEditingCustomer.DocumentNumber = etDocumentNumber.Text.Trim();
			FCApp.FCData.CurrentEditingCustomer.DocumentIssuedBy = etDocumentIssuedBy.Text.Trim();
			FCApp.FCData.CurrentEditingCustomer.TaxCode = etCF.Text.Trim();
			FCApp.FCData.CurrentEditingCustomer.Note = etNote.Text.Trim();

			// document type
			FCApp.FCData.CurrentEditingCustomer.DocumentTypeID = spDocument.SelectedItemPosition;

			// type sending SMS
			FCApp.FCData.CurrentEditingCustomer.SMSSendType = 0;
			if (cbSMSAnn.Checked)
				FCApp.FCData.CurrentEditingCustomer.SMSSendType += 1;
			if (cbSMSBen.Checked)
				FCApp.FCData.CurrentEditingCustomer.SMSSendType += 2;
			if (cbSMSPro.Checked)
				FCApp.FCData.CurrentEditingCustomer.SMSSendType += 4;

			// type sending eMail
			FCApp.FCData.CurrentEditingCustomer.EMailSendType = 0;
			if (cbEMailAnn.Checked)
				FCApp.FCData.CurrentEditingCustomer.EMailSendType += 1;
			if (cbEMailBen.Checked)
				FCApp.FCData.CurrentEditingCustomer.EMailSendType += 2;
			if (cbEMailPro.Checked)
				FCApp.FCData.CurrentEditingCustomer.EMailSendType += 4;

			// re-changed check type
			cbSMSAnn.Checked = ((FCApp.FCData.CurrentEditingCustomer.SMSSendType & 1) != 0);
			cbSMSBen.Checked = ((FCApp.FCData.CurrentEditingCustomer.SMSSendType & 2) != 0);
			cbSMSPro.Checked = ((FCApp.FCData.CurrentEditingCustomer.SMSSendType & 4) != 0);
			cbEMailAnn.Checked = ((FCApp.FCData.CurrentEditingCustomer.EMailSendType & 1) != 0);
			cbEMailBen.Checked = ((FCApp.FCData.CurrentEditingCustomer.EMailSendType & 2) != 0);
			cbEMailPro.Checked = ((FCApp.FCData.CurrentEditingCustomer.EMailSendType & 4) != 0);

			FCApp.FCData.CurrentEditingCustomer.AllowProfiling = cbConsensoProf.Checked;

			// Reached only when every check above has passed. The caller then sends the customer.
			return true;
		}
	}
}
