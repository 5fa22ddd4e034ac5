// Stand-in for the Fidelity Card servers: the state they keep in memory, seeded from data.json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using FidelityCardMobileLibrary.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace FidelityCardApi
{
    /// <summary>
    /// An answer other than 200: the status code with the message as plain-text body.
    /// </summary>
    public class Fail : Exception
    {
        public int Code;
        public Fail(int code, string msg) : base(msg) { Code = code; }
    }

    public class Business
    {
        public int ID, ResellerID, Flags, AvailableSMS;
        public string Description, CircuitName;
        public decimal PointsBalance;
        public DateTime ServiceExpiration;
        public List<int> Stores;
    }

    public class Operator
    {
        public int OperatorID, BAID, VersionCode = 105;
        public string Username, Password, Name, EMail;
        public DateTime PasswordExpiration;
        public List<int> Stores;
    }

    public class Account
    {
        public string Username, Password;
        public int BAID, CustomerID;
    }

    /// <summary>
    /// A live token: an operator's (Op) or a customer's (Acc).
    /// </summary>
    public class Session
    {
        public Operator Op;
        public Account Acc;
        public int BAID, StoreID;
    }

    public class Data
    {
        public static readonly CultureInfo It = new CultureInfo("it-IT");

        public string MacAddress;
        public List<Business> Businesses;
        public List<Operator> Operators;
        public List<Account> Accounts;
        public List<Store> Stores;
        public List<CustomersGroup> Groups;
        public List<Customer> Customers;
        public List<Product> Products;
        public List<Reward> Rewards;
        public List<Subscription> Subscriptions;
        public List<RepeatPurchas> RepeatPurchases;
        public List<CustomerSubscription> CustomerSubscriptions;
        public List<CustomerRepeatPurchas> CustomerRepeatPurchases;
        public List<JObject> Moviments;

        // The business of each entry of the catalogue (groups, products, rewards, subscriptions, repeat purchases): its "BAID" in data.json.
        [JsonIgnore] public Dictionary<object, int> BAIDs = new Dictionary<object, int>();
        [JsonIgnore] public Dictionary<string, Session> Sessions = new Dictionary<string, Session>();
        [JsonIgnore] public List<KeyValuePair<int, CustomerMoviment>> Moves = new List<KeyValuePair<int, CustomerMoviment>>();
        int lastOperation;

        /// <summary>
        /// Loads the file and points every {"ProductID": n} or {"SubscriptionID": n} at the one
        /// shared object, so stock and quantities change in one place.
        /// </summary>
        public static Data Load(string path)
        {
            string text = File.ReadAllText(path);
            Data d = JsonConvert.DeserializeObject<Data>(text);
            JObject raw = JObject.Parse(text);
            foreach (KeyValuePair<string, IList> l in new Dictionary<string, IList> { { "Groups", d.Groups }, { "Products", d.Products }, { "Rewards", d.Rewards }, { "Subscriptions", d.Subscriptions }, { "RepeatPurchases", d.RepeatPurchases } })
                for (int i = 0; i < l.Value.Count; i++)
                    d.BAIDs[l.Value[i]] = (int)raw[l.Key][i]["BAID"];
            Func<Product, Product> prod = p => d.Products.First(x => x.ProductID == p.ProductID);
            d.Rewards.ForEach(r => r.Product = prod(r.Product));
            d.Subscriptions.ForEach(s => s.Product = prod(s.Product));
            d.RepeatPurchases.ForEach(s => s.Product = prod(s.Product));
            d.CustomerSubscriptions.ForEach(s => s.Subscription = d.Subscriptions.First(x => x.SubscriptionID == s.Subscription.SubscriptionID));
            d.CustomerRepeatPurchases.ForEach(s => s.RepeatPurchas = d.RepeatPurchases.First(x => x.RepeatPurchasID == s.RepeatPurchas.RepeatPurchasID));
            foreach (JObject j in d.Moviments)
            {
                CustomerMoviment m = j.ToObject<CustomerMoviment>();
                m.OperationID = ++d.lastOperation;
                m.Date = DateTime.Now.AddDays(-(int)j["DaysAgo"]);
                d.Moves.Add(new KeyValuePair<int, CustomerMoviment>((int)j["CustomerID"], m));
            }
            return d;
        }

        public static string Pts(decimal v) { return v.ToString("0.##", It); }
        public static string Eur(decimal v) { return v.ToString("C2", It); }
        public static string Name(Customer c) { return (c.FirstName + " " + c.LastName).Trim(); }

        public Business BA(int id) { return Businesses.First(b => b.ID == id); }

        public CustomersGroup Group(int id, int baid)
        {
            return Groups.FirstOrDefault(g => g.CustomersGroupID == id && BAIDs[g] == baid) ?? throw new Fail(400, "Il gruppo non è valido!");
        }

        public string NewToken(Session s)
        {
            string t = Guid.NewGuid().ToString("N");
            Sessions[t] = s;
            return t;
        }

        /// <summary>
        /// Records a movement with the customer's balances after the operation; returns its id.
        /// </summary>
        public int Move(Customer c, int code, string desc, decimal pts = 0, decimal credit = 0, decimal disc = 0, decimal purchase = 0, decimal received = 0)
        {
            CustomerMoviment m = new CustomerMoviment
            {
                OperationID = ++lastOperation, OperationCodeType = code, OperationTypeDescription = desc, Date = DateTime.Now,
                PointsMoviment = pts, CreditMoviment = credit, DiscountMoviment = disc, AmountOfPurchase = purchase, AmountReceived = received,
                PointsBalance = c.Points, CreditBalance = c.Credit, DiscountBalance = c.DiscountCredit
            };
            Moves.Add(new KeyValuePair<int, CustomerMoviment>(c.CustomerID, m));
            return m.OperationID;
        }

        public CustomerSubscription AddSubscription(Customer c, Subscription s)
        {
            CustomerSubscription cs = new CustomerSubscription
            {
                CustomerSubscriptionID = CustomerSubscriptions.Select(x => x.CustomerSubscriptionID).DefaultIfEmpty().Max() + 1,
                CustomerID = c.CustomerID, AvailableProducts = s.Quantity, PurchaisingDate = DateTime.Now, Subscription = s
            };
            CustomerSubscriptions.Add(cs);
            return cs;
        }

        /// <summary>
        /// The points a reward needs at least: with contribution where it is required, the lower
        /// of the two where the customer may choose.
        /// </summary>
        public static decimal MinPoints(Reward r)
        {
            switch (r.ClaimingMode)
            {
                case 2: return r.PointsWithContribuition;
                case 3: return Math.Min(r.PointsWithContribuition, r.PointsWithoutContribuition);
                default: return r.PointsWithoutContribuition;
            }
        }

        /// <summary>
        /// Whether a reward can be retired now: a service always, a product while it is in stock.
        /// </summary>
        public static bool Available(Reward r)
        {
            return r.Product.ProductType == (int)ProductsType.Service || r.Product.AvailableProducts > 0;
        }

        /// <summary>
        /// A reward as it is sent, with its availability computed here.
        /// </summary>
        public static JObject Send(Reward r)
        {
            JObject j = JObject.FromObject(r);
            j["Available"] = Available(r);
            return j;
        }

        /// <summary>
        /// Start (inclusive) and end (exclusive) of a statistic period.
        /// </summary>
        public static DateTime[] Period(PeriodFilterModel f)
        {
            DateTime today = DateTime.Today, from = DateTime.MinValue, to = DateTime.MaxValue;
            int[] days = { 7, 30, 60, 90, 180, 365 };
            switch ((StatisticPeriodTypes)f.PeriodType)
            {
                case StatisticPeriodTypes.All: break;
                case StatisticPeriodTypes.ThisWeek: from = today.AddDays(-(((int)today.DayOfWeek + 6) % 7)); break;
                case StatisticPeriodTypes.ThisMonth: from = new DateTime(today.Year, today.Month, 1); break;
                case StatisticPeriodTypes.ThisYear: from = new DateTime(today.Year, 1, 1); break;
                case StatisticPeriodTypes.Interval: from = f.StartDate.Date; to = f.EndDate.Date.AddDays(1); break;
                default:
                    if (f.PeriodType < 4 || f.PeriodType > 9)
                        throw new Fail(400, "Periodo non valido.");
                    from = today.AddDays(-days[f.PeriodType - 4]);
                    break;
            }
            return new[] { from, to };
        }
    }
}
