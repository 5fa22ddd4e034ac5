/*
 * Data types exchanged as JSON with the server and stored on the device: login requests, saved
 * accounts, customers, stores, groups, products and their offers, and the server's replies. Each
 * reply derives from CommonAPIResult, so every one carries an error message and an HTTP status.
 * Apart from plain properties, only a few members compute anything: Customer's copy constructor,
 * Store.HasPosition, Reward's points text and availability, and APIElemsResult.ToList.
 */
using System;
using System.Net;
using System.Collections.Generic;
using System.Linq;

namespace FidelityCardMobileLibrary.Models
{
    /// <summary>
    /// Operator login request; ClientVersion is always set to 105 by the constructor.
    /// </summary>
    public class OperatorUser
    {
        public string Username { get; set; }
        public string Password { get; set; }
        public string applicationSecret { get; set; }
        public int ClientVersion { get; set; }

        public OperatorUser(string username, string password, string appSecret)
        {
            Username = username;
            Password = password;
            applicationSecret = appSecret;
            ClientVersion = 105;
        }
    }

	/// <summary>
	/// Credentials of one saved customer account; AccountManager matches accounts on Username plus
	/// BussinessAdministratorID.
	/// </summary>
	public class CustomerAccount
	{
        public string Username { get; set; }
        public string Password { get; set; }
		public int BussinessAdministratorID { get; set; }

        public CustomerAccount() {
        }

		public CustomerAccount(string username, string password, int baID) {
			Username = username;
			Password = password;
			BussinessAdministratorID = baID;
		}

		public bool IsMAC (){
			// True only when the username equals the password, is 17 characters long and has its
			// first dash at index 2, the shape of a dash-separated MAC address such as
			// 00-11-22-33-44-55.
			return (Username == Password && Username.Length == 17 && Username.IndexOf("-") == 2);
		}
	}

    /// <summary>
    /// A saved account together with the last login result; AccountManager treats an entry whose
    /// LoginResult is null as not logged in and skips it on load.
    /// </summary>
    public class CustomerAccountData : CustomerAccount
    {
        public CustomerLoginResult LoginResult { get; set; }

        /// <summary>
        /// Parameterless constructor, used for deserializing accountN.json and for the empty result
        /// of a missing file.
        /// </summary>
        public CustomerAccountData () : base() 
        {

        }

        /// <summary>
        /// Copies the three credential properties field by field, so the copy can get a different
        /// Password without touching the source.
        /// </summary>
        public CustomerAccountData(CustomerAccount account, CustomerLoginResult loginResult) : base()
        {
            Username = account.Username;
            Password = account.Password;
            BussinessAdministratorID = account.BussinessAdministratorID;
            LoginResult = loginResult;
        }
    }


    /// <summary>
    /// Customer login request: the account credentials plus the application secret, with
    /// ClientVersion always set to 105.
    /// </summary>
    public class CustomerUser : CustomerAccount
    {
        public string applicationSecret { get; set; }
        public int ClientVersion { get; set; }

        public CustomerUser(string username, string password, int baID, string appSecret) : base()
        {
            Username = username;
            Password = password;
            applicationSecret = appSecret;
            BussinessAdministratorID = baID;
            ClientVersion = 105;
        }

    }

    public class FaceBookData
    {
        public string EMail { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Hometown { get; set; }
        public bool CanCreateAccount { get; set; }
        public string ApplicationSecret { get; set; }

        public FaceBookData(string email, string firstName, string lastName, string hometown, string appSecr, bool canCreateAccount)
        {
            EMail = email;
            FirstName = firstName;
            LastName = lastName;
            Hometown = hometown;
            CanCreateAccount = canCreateAccount;
            ApplicationSecret = appSecr;
        }
    }


    /// <summary>
    /// Full customer record. SMSSendType and EMailSendType hold bit flags from Enums.SMSSendType,
    /// combined with OR in Utils.DefaultCustomer.
    /// </summary>
    public class Customer
    {
        public int CustomerID { get; set; }
        public int BussinesAdministratorID { get; set; }
        public int CompanyOwnerID { get; set; }
        public string CardCode { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Address { get; set; }
        public string City { get; set; }
        public string Province { get; set; }
        public string ZipCode { get; set; }

        public DateTime? BornDate { get; set; }
        public DateTime? RegistrationDate { get; set; }
        public DateTime? DocumentIssuedDate { get; set; }
        public string DocumentNumber { get; set; }
        public string DocumentIssuedBy { get; set; }
        public string Country { get; set; }
        public string Telephone { get; set; }
        public string EMail { get; set; }
        public string MobilePhone { get; set; }
        public string TaxCode { get; set; }
        public string Note { get; set; }
        public string Description { get; set; }
        public bool AllowProfiling { get; set; }
        public decimal Credit { get; set; }
        public decimal DiscountCredit { get; set; }
        public decimal Points { get; set; }
        public bool Male { get; set; }
        public int CustomersGroupID { get; set; }
        public int DocumentTypeID { get; set; }
        public int SMSSendType { get; set; }
        public int EMailSendType { get; set; }
        public int? PresentedByCustomerID { get; set; }
        public string PresentedByCustomer { get; set; }
        public int Flags { get; set; }

        public Customer()
        {
        }

        /// <summary>
        /// Copies every property of Customer one by one, so a property added to the class has to be
        /// added here as well or the copy will leave it at its default.
        /// </summary>
        public Customer(Customer c)
        {
            this.BussinesAdministratorID = c.BussinesAdministratorID;
            this.CustomerID = c.CustomerID;
            this.CompanyOwnerID = c.CompanyOwnerID;
            this.CardCode = c.CardCode;
            this.FirstName = c.FirstName;
            this.LastName = c.LastName;
            this.Address = c.Address;
            this.City = c.City;
            this.Province = c.Province;
            this.ZipCode = c.ZipCode;
            this.DocumentIssuedBy = c.DocumentIssuedBy;
            this.BornDate = c.BornDate;
            this.RegistrationDate = c.RegistrationDate;
            this.DocumentIssuedDate = c.DocumentIssuedDate;
            this.DocumentNumber = c.DocumentNumber;
            this.Country = c.Country;

            this.Telephone = c.Telephone;
            this.EMail = c.EMail;
            this.MobilePhone = c.MobilePhone;
            this.TaxCode = c.TaxCode;
            this.Note = c.Note;
            this.Description = c.Description;
            this.AllowProfiling = c.AllowProfiling;
            this.Credit = c.Credit;
            this.DiscountCredit = c.DiscountCredit;
            this.Points = c.Points;
            this.Male = c.Male;
            this.CustomersGroupID = c.CustomersGroupID;
            this.DocumentTypeID = c.DocumentTypeID;
            this.SMSSendType = c.SMSSendType;
            this.EMailSendType = c.EMailSendType;
            this.PresentedByCustomerID = c.PresentedByCustomerID;
            this.PresentedByCustomer = c.PresentedByCustomer;
            this.Flags = c.Flags;
        }
    }

    /// <summary>
    /// A store as listed in LoginResult.Stores. Distance is a plain public field, unlike the other
    /// members, which are properties.
    /// </summary>
    public class Store
	{
        public int StoreID { get; set; }
		public string StoreName { get; set; }
		public string Telephone { get; set; }
		public string MobilePhone { get; set; }
		public string ZipCode { get; set; }
		public string Fax { get; set; }
		public string EMail { get; set; }
		public DateTime CreationDate { get; set; }
        public string Address { get; set; }
		public string Province { get; set; }
		public string City { get; set; }
		public string Country { get; set; }
        public int? CompanyID { get; set; }
        public double? Longitude { get; set; }
        public double? Latitude { get; set; }
		public double? Distance;
		public string MarketDescription { get; set; }

        /// <summary>
        /// True only when both coordinates are present. The setter discards any value, so writing
        /// this member, for example while deserializing, leaves it unchanged.
        /// </summary>
        public bool HasPosition
        {
            get
            {
                return (Latitude != null && Longitude != null);
            }
            set
            {
            }
        }
	}

    public class CustomersGroup
    {
        public int CustomersGroupID { get; set; }
        public decimal PointsEachMoneyUnit { get; set; }
        public decimal PointPurchaisingCost { get; set; }
        public decimal PointValue { get; set; }
        public string Name { get; set; }
        public int DiscountPercentage { get; set; }
        public bool DiscountPercentageOnPointsPurchasing { get; set; }
        public bool DiscountPercentageOnSubscriptionPurchasing { get; set; }
        public bool DiscountPercentageOnPointsLoading { get; set; }
        public bool LoadPointsOnSubscriptionPuchaising { get; set; }
        public bool LoadPointsOnCreditLoading { get; set; }
        public bool LoadPointsOnDiscountLoading { get; set; }
        public int OnFriendPresentationGivesPoints { get; set; }
        public decimal OnFriendPresentationGivesCredit { get; set; }
        public string OnFriendPresentationGivesSubscription { get; set; }
        public int? OnFriendPresentationGivesSubscriptionID { get; set; }
        public int OnFirstAppLoginGivesPoints { get; set; }
        public decimal OnFirstAppLoginGivesCredit { get; set; }
        public int? OnFirstAppLoginGivesSubscriptionID { get; set; }
        public int OnFBLikeGivesPoints { get; set; }
        public decimal OnFBLikeGivesCredit { get; set; }
        public int? OnFBLikeGivesSubscriptionID { get; set; }
        public bool FBLikeRequired { get; set; }
        public string FBPageToLike { get; set; }

        public int ShowWebPage { get; set; }
        public string WebPageToshow { get; set; }

        /// <summary>
        /// Returning Name means a group shows its name wherever it is turned into text, for example
        /// in a list.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }

    public class Product
    {
        public int ProductID { get; set; }
        public string Name { get; set; }
        public decimal Price { get; set; }
        public int ProductType { get; set; }
        public int ImageID { get; set; }
        public int? AvailableProducts { get; set; }
    }

    public class Subscription
    {
        public int SubscriptionID { get; set; }
        public decimal Price { get; set; }
        public string Name { get; set; }
        public int Quantity { get; set; }
        public Product Product { get; set; }
    }

    public class RepeatPurchas
    {
        public int RepeatPurchasID { get; set; }
        public int Threshold { get; set; }
        public int PointsToLoad { get; set; }
        public decimal CreditToCharge { get; set; }
        public string Name { get; set; }
        public decimal PurchasePrice { get; set; }
        public Product Product { get; set; }
    }

    public class Reward
    {
        public int RewardID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int ClaimingMode { get; set; }
        public int PointsWithContribuition { get; set; }
        public int PointsWithoutContribuition { get; set; }
        public decimal Contribuition { get; set; }
        public Product Product { get; set; }

        /// <summary>
        /// Worked case with PointsWithoutContribuition 100, PointsWithContribuition 50 and
        /// Contribuition 5: a required contribution gives "50 + " and 5 in currency format, an
        /// optional one gives "100 / 50 + " and the amount, and any other mode gives "100".
        /// </summary>
        public string GetPointsDescription()
        {
            switch (ClaimingMode)
            {
                case (int)Enums.RewardClaimingMode.ContribuitionRequired:
                    // "C2" formats the amount as currency with two decimals, using the symbol of
                    // the current culture.
                    return PointsWithContribuition.ToString() + " + " + Contribuition.ToString("C2");
                case (int)Enums.RewardClaimingMode.ContribuitionOptional:
                    return PointsWithoutContribuition.ToString() + " / " + PointsWithContribuition.ToString() + " + " + Contribuition.ToString("C2");
                default: //Enums.RewardClaimingMode.PointsOnly
                    return PointsWithoutContribuition.ToString();
            }
        }

        /// <summary>
        /// A static good is always available; any other product needs AvailableProducts above 0,
        /// and a null count compares false, so it reads as unavailable.
        /// </summary>
        public bool Available
        {
            get
            {
                return (Product.ProductType == (int)Enums.ProductType.StaticGood ||
                        Product.AvailableProducts > 0);
            }
            // The setter discards any value, as HasPosition's does, so the value is always
            // computed from Product.
            set
            {
            }
        }
    }

	public class CustomerMoviment 
	{
		public int OperationID { get; set; }
        public string OperationTypeDescription { get; set; }
        public int OperationCodeType { get; set; }
		public decimal PointsMoviment { get; set; }
		public decimal AmountOfPurchase { get; set; }
		public decimal AmountReceived { get; set; }
		public decimal PointsBalance { get; set; }

        public decimal CreditMoviment { get; set; } //ricarica di Credito o Addebito sul Credito
        public decimal CreditBalance { get; set; }
        public decimal DiscountMoviment { get; set; } //ricarica di sconto o addebito sullo sconto
        public decimal DiscountBalance { get; set; }
        public DateTime Date { get; set; }
	}

    public class CustomerSubscription
    {
        public int CustomerSubscriptionID { get; set; }
        public int CustomerID { get; set; }
        public int AvailableProducts { get; set; }
        public DateTime PurchaisingDate { get; set; }
        public Subscription Subscription { get; set; }

    }

    public class CustomerRepeatPurchas
    {
        public int CustomerRepeatPurchasID { get; set; }
        public int CustomerID { get; set; }
        public int ProductsConsumed { get; set; }
        public RepeatPurchas RepeatPurchas { get; set; }
    }

    /// <summary>
    /// Reply to a customer search; CustomerFound and LastOperationID describe the customer matched.
    /// </summary>
    public class CustomerSearchResult : CommonAPIResult
    {
        public Customer CustomerFound;
        public int LastOperationID { get; set; }
    }

    public class CustomersGroupResult : CommonAPIResult
    {
        public CustomersGroup CustomersGroup;
    }

    public class CustomerEditingResult : CommonAPIResult
    {
        public Customer Customer;
        public bool NewCustomer;
    }

    public class AmountModel
    {
        public decimal Amount { get; set; }
    }

    public class ChangeCustomerPasswordModel
    {
        public string AspNetUsername { get; set; }
        public string OldPassword { get; set; }
        public string NewPassword { get; set; }
    }

    /// <summary>
    /// Base of every server reply. A new one has an empty ErrorMsg and HttpStatusCode.Accepted
    /// until filled in from the response.
    /// </summary>
    public class CommonAPIResult
    {
        public string ErrorMsg { get; set; }
        public HttpStatusCode HttpStatusCode { get; set; }

        public CommonAPIResult()
        {
            ErrorMsg = "";
            HttpStatusCode = HttpStatusCode.Accepted;
        }

        /// <summary>
        /// Does nothing in this base class, and none of the replies here override it.
        /// </summary>
        public virtual void SetElems<T>(IEnumerable<T> elems) 
        {
        }
	}

	/// <summary>
	/// Operator login reply; Token starts as "" and Stores as an empty list, so a reply without
	/// them can still be looped over.
	/// </summary>
	public class LoginResult : CommonAPIResult
	{
		public string Token { get; set; }
		public bool NewAccount { get; set; }
		public bool PasswordExpired { get; set; }
        public int BussinesAdministratorID { get; set; }
        public int ResellerID { get; set; }
        public int Flags { get; set; }
        public int CurrentFCPOSVersionCode { get; set; }
		public List<Store> Stores { get; set; }

		public LoginResult() {
			Token = "";
			Stores = new List<Store> ();
		}
	}

    /// <summary>
    /// Customer login reply, kept in CustomerAccountData.LoginResult and passed to
    /// LoadCardAndStartCustomerActivity, which reads Customer.BussinesAdministratorID from it.
    /// </summary>
    public class CustomerLoginResult : CommonAPIResult
    {
        public string Token { get; set; }
        public Customer Customer { get; set; }
        public CustomersGroup CustomersGroup { get; set; }
        public bool NewAccount { get; set; }
        public bool PasswordExpired { get; set; }
        public int BAResellerID { get; set; }
        public int BAFlags { get; set; }
        public string BADescription { get; set; }
        public int CustomersFound { get; set; }
        public string AspNetUserName { get; set; }
        public string SuccessMsg { get; set; }
        public string PushConnectionString { get; set; }
        public int CurrentVFCVersionCode { get; set; }

        /// <summary>
        /// Token starts as "" and CurrentVFCVersionCode as 0 when the reply does not set them.
        /// </summary>
        public CustomerLoginResult()
        {
            Token = "";
            CurrentVFCVersionCode = 0;
        }
    }

    public class CustomerChangePasswordResult : CommonAPIResult
    {
    }

    public class AccountInfoResult : CommonAPIResult
    {
        public string OperatorName { get; set; }
        public string CircuitName { get; set; }
        public string StoreName { get; set; }
        public string CompanyName { get; set; }
        public int AvailableSMS { get; set; }
        public decimal PointsBalance { get; set; }
        public bool IsCircuit { get; set; }
        public DateTime ServiceExpiration { get; set; }
        public DateTime AccountPasswordExpiration { get; set; }

        public AccountInfoResult()
        {
            ErrorMsg = "";
        }
    }

    public class APIElemsResult : CommonAPIResult
    {
        public List<object> Elems { get; set; }

        /// <summary>
        /// Cast&lt;T&gt; casts each element in turn, so an element that is not a T throws
        /// InvalidCastException when the list is built.
        /// </summary>
        public List<T> ToList<T>() 
        {
            return Elems.Cast<T>().ToList();
        }
    }	
}
