/*
 * Defines the data passed to and from the API for customer operations: a shared result base with
 * success text, operation ID, receipt flag, company points balance and updated customer; a set of
 * results, each adding the amounts of one operation; and request and filter models. The base
 * constructor starts SuccessMsg as an empty string, because callers compare it with "" to decide
 * whether there is a message to show.
 */
using System;

// CommonAPIOperationResult and all derived classes
namespace FidelityCardMobileLibrary.Models
{
    /// <summary>
    /// ErrorMsg and HttpStatusCode, which CustomerJobs checks on these results, come from
    /// CommonAPIResult, as they are not declared here.
    /// </summary>
    public class CommonAPIOperationResult : CommonAPIResult
    {
        public string SuccessMsg { get; set; }
        public int OperationID { get; set; }
        public bool PrintReceipt { get; set; }
        public int CompanyPointsBalance { get; set; }
        /// <summary>
        /// Null until filled from a reply. DoRetire_Book_Reward copies it into the session as the
        /// current customer.
        /// </summary>
        public Customer Customer { get; set; }

        public CommonAPIOperationResult()
        {
            SuccessMsg = "";
            OperationID = 0;
            PrintReceipt = false;
            Customer = null;
            CompanyPointsBalance = 0;
        }
    }

    public class LoadPointsByAmountSpentResult : CommonAPIOperationResult
    {
        public decimal LoadedPoints { get; set; }
        public decimal ChargedDiscount { get; set; }
    }


    public class RechargeCreditResult : CommonAPIOperationResult
    {
        public decimal LoadedPoints { get; set; }
        public decimal CreditRecharged { get; set; }
    }

    public class PayWithDiscountResult : CommonAPIOperationResult
    {
        public decimal AmountCharged { get; set; }
        public decimal RemainingAmountToBePaid { get; set; }
    }


    public class LoadDiscountByAmountSpentResult : CommonAPIOperationResult
    {
        public decimal LoadedPoints { get; set; }
        public decimal LoadedDiscount { get; set; }
    }

    public class BuyPointsResult : CommonAPIOperationResult
    {
        public decimal LoadedPoints { get; set; }
        public decimal LoadedDiscount { get; set; }
        public decimal AmountToPay { get; set; }
    }

    public class PointsToCreditResult : CommonAPIOperationResult
    {
        public decimal ChargedPoints { get; set; }
        public decimal CreditRecharged { get; set; }
    }

    public class CreditToPointsResult : CommonAPIOperationResult
    {
        public decimal LoadedPoints { get; set; }
        public decimal AmountCharged { get; set; }
    }

    public class PayWithPointsResult : CommonAPIOperationResult
    {
        public decimal ChargedPoints { get; set; }
        public decimal AmountPayed { get; set; }
    }


    public class RechargeOtherCustomerResult : CommonAPIOperationResult
    {
        public decimal AmountRecharged { get; set; }
        public string OtherCustomer { get; set; }
    }


    public class Retire_BookRewardResult : CommonAPIOperationResult
    {
        public decimal Contribuition { get; set; }
        public decimal PointsCharged { get; set; }
        public bool Retired { get; set; }
    }

    public class CustomerSubscriptionOperationResult : CommonAPIOperationResult
    {
        public CustomerSubscription CustomerSubscription { get; set; }
    }

    public class CustomerRepeatPurchasOperationResult : CommonAPIOperationResult
    {
        public CustomerRepeatPurchas CustomerRepeatPurchas { get; set; }
    }



    public class RechargeOtherCustomerModel
    {
        public decimal AmountToRecharge { get; set; }
        public int OtherCustomerID { get; set; }
    }

    /// <summary>
    /// Built by DoRetire_Book_Reward from its three parameters.
    /// </summary>
    public class Retire_BookRewardModel
    {
        public int RewardID { get; set; }
        public bool Retire { get; set; }
        public bool OnlyPoints { get; set; }
    }

    /// <summary>
    /// Starts with every text field empty, on page 0, with 30 entries per page.
    /// </summary>
    public class CustomerFilter
    {
        public string CardCode { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Name { get; set; }

        public string CardCode_Name {get; set;}

        public bool ExactMatch { get; set; }
        public int PageIndex { get; set; }
        public int PageSize { get; set; }

        public CustomerFilter()
        {
            CardCode_Name = "";
            CardCode = "";
            FirstName = "";
            LastName = "";
            Name = "";
            ExactMatch = false;
            PageIndex = 0;
            PageSize = 30;
        }

        public bool UseFilters()
        {
            // Concatenation treats null as empty, so this is false only when all five text fields
            // are null or empty. Example: CardCode "" and Name "Ro" gives "Ro", so filters are
            // used.
            return CardCode_Name + CardCode + FirstName + LastName + Name != "";
        }
    }

    /// <summary>
    /// Passed unchanged to CustomerMoviments; PeriodType is not interpreted here.
    /// </summary>
    public class PeriodFilterModel
    {
        public int PeriodType { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
    }

    /// <summary>
    /// DoGetStores builds this from a single free-text string.
    /// </summary>
    public class StoreFilter
    {
        public string TextFilter { get; set; }
    }

}
