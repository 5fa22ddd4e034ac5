// The Xamarin form of R: the app's resource ids, as aapt numbers them (types in the same order).
namespace FidelityCardMobile
{
	public partial class Resource
	{
		public partial class Array
		{
			public const int document_types = 2131099648;
		}

		public partial class Drawable
		{
			public const int icon = 2130837504;
			public const int TabCredit = 2130837505;
			public const int TabDiscount = 2130837506;
			public const int TabPoints = 2130837507;
			public const int TabRepeatPurchases = 2130837508;
			public const int TabSubscriptions = 2130837509;
		}

		public partial class Id
		{
			public const int account_btn_close = 2131361792;
			public const int action_account_info = 2131361793;
			public const int action_add_customer = 2131361794;
			public const int action_configuration = 2131361795;
			public const int action_edit_customer = 2131361796;
			public const int action_logout = 2131361797;
			public const int action_present_customer = 2131361798;
			public const int action_search = 2131361799;
			public const int activeSubscriptions = 2131361800;
			public const int addSubList = 2131361801;
			public const int addSubscriptionQtyToAdd = 2131361802;
			public const int amountToRecharge_editText = 2131361803;
			public const int btBornDate = 2131361804;
			public const int btBuyPointsCancel = 2131361805;
			public const int btBuyPointsConfirm = 2131361806;
			public const int btCreditToPointCancel = 2131361807;
			public const int btCreditToPointConfirm = 2131361808;
			public const int btDiscountPayWithCredit = 2131361809;
			public const int btDocumentIssuedOnDate = 2131361810;
			public const int btFlash = 2131361811;
			public const int btGotoRegistration = 2131361812;
			public const int btInsertSubscription = 2131361813;
			public const int btLoadDiscountInfo = 2131361814;
			public const int btLoadPointsInfo = 2131361815;
			public const int btLogin = 2131361816;
			public const int btn_Scan = 2131361817;
			public const int btnAddSubscription = 2131361818;
			public const int btnClose = 2131361819;
			public const int btnCloseDialogRecharge = 2131361820;
			public const int btnConferm = 2131361821;
			public const int btnErrorRetry = 2131361822;
			public const int btnRecharge = 2131361823;
			public const int btnSearchCustomerToRecharge = 2131361824;
			public const int btPayPointsCancel = 2131361825;
			public const int btPayPointsConfirm = 2131361826;
			public const int btPointToCreditCancel = 2131361827;
			public const int btPointToCreditConfirm = 2131361828;
			public const int btRechargeCredit = 2131361829;
			public const int btRechargeCreditOtherCustomer = 2131361830;
			public const int btScanCode = 2131361831;
			public const int btUpdate = 2131361832;
			public const int cbConsensoProf = 2131361833;
			public const int cbEMailAnn = 2131361834;
			public const int cbEMailBen = 2131361835;
			public const int cbEMailPro = 2131361836;
			public const int cbLoginRemember = 2131361837;
			public const int cbSMSAnn = 2131361838;
			public const int cbSMSBen = 2131361839;
			public const int cbSMSPro = 2131361840;
			public const int configure_btnOK = 2131361841;
			public const int creditOperationListView = 2131361842;
			public const int customerName = 2131361843;
			public const int editAcquistatiBtn = 2131361844;
			public const int editBalanceBtn = 2131361845;
			public const int etAddress = 2131361846;
			public const int etBuyPointsAmount = 2131361847;
			public const int etCardCode = 2131361848;
			public const int etCF = 2131361849;
			public const int etCity = 2131361850;
			public const int etCountry = 2131361851;
			public const int etCredit = 2131361852;
			public const int etCreditPurchasesAmount = 2131361853;
			public const int etCreditRechargeAmount = 2131361854;
			public const int etCustomerName = 2131361855;
			public const int etDiscount = 2131361856;
			public const int etDiscountPayAmount = 2131361857;
			public const int etDiscountPurchasesAmount = 2131361858;
			public const int etDocumentIssuedBy = 2131361859;
			public const int etDocumentNumber = 2131361860;
			public const int etEMail = 2131361861;
			public const int etFirstName = 2131361862;
			public const int etLastName = 2131361863;
			public const int etLoginEmail = 2131361864;
			public const int etLoginPassword = 2131361865;
			public const int etMobilePhoneNumber = 2131361866;
			public const int etNote = 2131361867;
			public const int etPhoneNumber = 2131361868;
			public const int etPoints = 2131361869;
			public const int etPointsPurchasesAmount = 2131361870;
			public const int etPointToCreditAppointment = 2131361871;
			public const int etProvince = 2131361872;
			public const int etZIP = 2131361873;
			public const int flash_button = 2131361874;
			public const int imgLogo = 2131361875;
			public const int info_circuitName = 2131361876;
			public const int info_companyName = 2131361877;
			public const int info_operatorName = 2131361878;
			public const int info_passwordExpiration = 2131361879;
			public const int info_pointsBalance = 2131361880;
			public const int info_serviceExpiration = 2131361881;
			public const int info_smsAvailable = 2131361882;
			public const int info_storeName = 2131361883;
			public const int infoWebView = 2131361884;
			public const int listviewItem = 2131361885;
			public const int listViewSubscriptions = 2131361886;
			public const int llPager = 2131361887;
			public const int llStatusBar = 2131361888;
			public const int lvCustomers = 2131361889;
			public const int lvStores = 2131361890;
			public const int modifyBalanceBtn = 2131361891;
			public const int name = 2131361892;
			public const int picture = 2131361893;
			public const int points = 2131361894;
			public const int pointsOperationListView = 2131361895;
			public const int removeBtn = 2131361896;
			public const int renewBtn = 2131361897;
			public const int residuoSubscription = 2131361898;
			public const int retireBtn = 2131361899;
			public const int rewaList = 2131361900;
			public const int search_close = 2131361901;
			public const int searchSrc_text = 2131361902;
			public const int spDocument = 2131361903;
			public const int spGroup = 2131361904;
			public const int spinnerCustomersGroups = 2131361905;
			public const int state = 2131361906;
			public const int subscriptionListView = 2131361907;
			public const int tbMale = 2131361908;
			public const int textViewStatusBar = 2131361909;
			public const int titleDialog = 2131361910;
			public const int titles = 2131361911;
			public const int tvActiveSubscriptionsSubscription = 2131361912;
			public const int tvCompanyLink = 2131361913;
			public const int tvCreditCredit = 2131361914;
			public const int tvCreditToPointAmount = 2131361915;
			public const int tvCustomerGroupName = 2131361916;
			public const int tvDiscountSale = 2131361917;
			public const int tvFound = 2131361918;
			public const int tvGotoRegistration = 2131361919;
			public const int tvOperationsItemDescription = 2131361920;
			public const int tvPointsBalance = 2131361921;
			public const int tvPresentedBy = 2131361922;
			public const int tvRegistrationLink = 2131361923;
			public const int tvTextBuyPointsTotalPotins = 2131361924;
			public const int tvTextCreditToPointPoints = 2131361925;
			public const int tvTextPayPointsAmount = 2131361926;
			public const int tvTextPayPointsPoints = 2131361927;
			public const int tvTextPointToCreditCredit = 2131361928;
			public const int tvTextRegistration = 2131361929;
			public const int view_pager = 2131361930;
			public const int viewTextRegistration = 2131361931;
			public const int webViewTop = 2131361932;
			public const int webViewWT = 2131361933;
		}

		public partial class Layout
		{
			public const int BuyPoints = 2130903040;
			public const int CreditTab = 2130903041;
			public const int CreditToPoints = 2130903042;
			public const int CustomerFragmentActivity = 2130903043;
			public const int CustomerRepeatPurchasListItem = 2130903044;
			public const int CustomerRewardListItem = 2130903045;
			public const int CustomerSubscriptionListItem = 2130903046;
			public const int DiscountsTab = 2130903047;
			public const int fragment_edit_customer = 2130903048;
			public const int FragmentAddRepeatPurchas = 2130903049;
			public const int FragmentAddSubscription = 2130903050;
			public const int FragmentInputNumber = 2130903051;
			public const int FragmentRechargeOtherCustomer = 2130903052;
			public const int FragmentRepeatPurchasesTab = 2130903053;
			public const int FragmentRewards = 2130903054;
			public const int FragmentSearchCustomer = 2130903055;
			public const int FragmentSelectStore = 2130903056;
			public const int InfoAccountFragment = 2130903057;
			public const int InfoConfigFragment = 2130903058;
			public const int IntroActivity = 2130903059;
			public const int IntroFragment = 2130903060;
			public const int listitem_customersearch = 2130903061;
			public const int listitem_customersgroup = 2130903062;
			public const int LoginLayout = 2130903063;
			public const int OperationsListItem = 2130903064;
			public const int PayWithPoints = 2130903065;
			public const int PointsTab = 2130903066;
			public const int PointsToCredit = 2130903067;
			public const int SearchActionView = 2130903073;
			public const int SubscriptionsTab = 2130903068;
			public const int TabActionBarItem = 2130903069;
			public const int TabFragment_CustomerCard = 2130903070;
			public const int zxing_overlay = 2130903071;
			public const int ZxingCustomOverlay = 2130903072;
		}

		public partial class Menu
		{
			public const int custom_fragment_menu = 2131623936;
		}

		public partial class Style
		{
			public const int Theme_AppCompat_Light_Dialog = 2131558678;
			public const int Theme_Fidelity = 2131427329;
		}
	}
}
