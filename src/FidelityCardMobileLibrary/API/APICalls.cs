/*
 * Calls a JSON REST service: each public method builds a URL under endPoint, sends or fetches JSON
 * through a new WebClient and deserializes the reply into a result object. The token from a login
 * call is kept in CurrentToken and added as a Token header by GetWebClient to later requests, so
 * calls that need it must follow a login. A WebException raised by a request is caught and turned
 * by HandleWebException into a status code and a message on the result instead of reaching the
 * caller. Generic helpers cover list downloads (blocking and callback-based), POST operations,
 * single-item downloads and deletes, and most public methods are thin wrappers over them.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.IO;
using Newtonsoft.Json;
using FidelityCardMobileLibrary.Models;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace FidelityCardMobileLibrary.API
{
    public class APICalls
    {
        /// <summary>
        /// Base URL for every request; the FC_API_URL environment variable overrides the built-in
        /// address when set. Paths such as /customers/5/BuyPoints are appended to it.
        /// </summary>
        string endPoint = Environment.GetEnvironmentVariable("FC_API_URL") ?? "https://fcapi.example/v1";

        /// <summary>
        /// Reports whether a token is held; any CurrentToken other than the empty string counts,
        /// and the server is not contacted.
        /// </summary>
        public bool Logged()
        {
            return (CurrentToken != "");
        }

        /// <summary>
        /// Session token shared by all requests of this instance. The login methods clear it before
        /// authenticating and then copy the reply's token unless that is the empty string.
        /// </summary>
        public string CurrentToken = "";

        /// <summary>
        /// Builds a fresh client for each request with JSON and Italian-language headers. The Token
        /// header is added only for a non-empty token, so requests made while logged out carry
        /// none.
        /// </summary>
        private WebClient GetWebClient(string token)
        {
            WebClient wb = new WebClient();

            wb.Headers["Accept"] = "application/json";
            wb.Headers["Content-Type"] = "application/json";
            wb.Headers["Accept-Charset"] = "UTF-8";
            wb.Headers["Accept-Language"] = "it";
            if (token != "")
            {
                wb.Headers["Token"] = token;
            }

            return wb;
        }

        /// <summary>
        /// Each call site gets a new client, so each request uses whatever token is current at that
        /// moment.
        /// </summary>
        private WebClient GetWebClient()
        {
            return GetWebClient(CurrentToken);
        }

        /// <summary>
        /// Overload for callers that want only the message; the status code set on the temporary
        /// result is dropped.
        /// </summary>
        private string HandleWebException(WebException ex)
        {
            CommonAPIResult result = new CommonAPIResult();
            HandleWebException(ex, result);

            return result.ErrorMsg;
        }

        /// <summary>
        /// Starts from 500 and a generic connection message, which any status not handled below
        /// keeps. Timeout maps to 408 and name resolution failure to 400.
        /// </summary>
        private void HandleWebException(WebException ex, CommonAPIResult result)
        {
            result.HttpStatusCode = HttpStatusCode.InternalServerError;
            result.ErrorMsg = "Errore nella connessione al server!";

            switch (ex.Status)
            {
                case WebExceptionStatus.ConnectFailure:
                {
                    result.HttpStatusCode = HttpStatusCode.InternalServerError;
                    result.ErrorMsg = "Errore nella connessione al server!";
                    break;
                }
                case WebExceptionStatus.Timeout:
                {
                    result.HttpStatusCode = HttpStatusCode.RequestTimeout;
                    result.ErrorMsg = "Timeout della connessione!";
                    break;
                }
                case WebExceptionStatus.NameResolutionFailure:
                {
                    result.HttpStatusCode = HttpStatusCode.BadRequest;
                    result.ErrorMsg = "Impossibile accedere ad internet!";
                    break;
                }
                // For an HTTP error reply, its status code is copied and the body becomes the
                // message when non-empty. For example, a 404 with an empty body gives "Not
                // Found!", while a 401 with body text passes that text through.
                case WebExceptionStatus.ProtocolError:
                {
                    if (ex.Response != null)
                    {
                        HttpWebResponse resp = (HttpWebResponse)ex.Response;
                        // The body is read before the status switch so the server's own text can
                        // serve as the message.
                        string respText = new StreamReader(ex.Response.GetResponseStream()).ReadToEnd();

                        result.HttpStatusCode = resp.StatusCode;
                        switch (resp.StatusCode)
                        {
                            case HttpStatusCode.Unauthorized:
                            {
                                result.ErrorMsg = (respText != "" ? respText : "Unauthorized!");
                                break;
                            }
                            case HttpStatusCode.NotFound:
                            {
                                result.ErrorMsg = (respText != "" ? respText : "Not Found!");
                                break;
                            }
                            default:
                            {
                                result.ErrorMsg = (respText != "" ? respText : "Connection error!");
                                break;
                            }
                        }
                    }
                    else
                    {
                        result.ErrorMsg = "Errore nella connessione al server!";
                    }

                    break;
                }
            }
        }

        #region Generic requests

        //---- Operazioni sui CLIENTI che hanno come parametri l'ID del cliente ----
        private string CustomerOpUrl(int customerID, string method)
        {
            // For id 42 and "BuyPoints" this gives endPoint + "/customers/42/BuyPoints".
            return string.Format(endPoint + "/customers/{0}/{1}", customerID.ToString(), method);
        }

        private string SerializeVar(string varname, string value)
        {
            // Builds a one-property JSON object by concatenation, always with the value quoted:
            // ("Products", "3") gives {"Products":"3"}.
            return "{\"" + varname + "\":\"" + value + "\"}";
        }

        private string AmountJson(string amount)
        {
            return "{\"Amount\":\"" + amount + "\"}";
        }

        private string PointsJson(decimal points)
        {
            // The number is formatted with the current culture, so 2.5 becomes "2,5" under an
            // Italian culture; it is then sent as a quoted string.
            return "{\"Points\":\"" + points.ToString() + "\"}";
        }


        /// <summary>
        /// Blocking GET of a JSON array of T. The items are boxed into a List&lt;object&gt; so one
        /// result type serves every element type. On a WebException, Elems is null and the status
        /// and message are set instead.
        /// </summary>
        private APIElemsResult GetElems<T>(string url)
        {
            APIElemsResult result = new APIElemsResult();

            try
            {
                string jsonRes = GetWebClient().DownloadString(url);
                List<T> tlist = JsonConvert.DeserializeObject<List<T>>(jsonRes);

                result.Elems = tlist.Cast<object>().ToList();
            }
            catch (WebException ex)
            {
                result.Elems = null;
                HandleWebException(ex, result);
            }

            return result;
        }

        /// <summary>
        /// Starts the request and returns at once; completedCallBack later runs from the completion
        /// handler with either the list or a null Elems plus error details. If starting the
        /// download throws a WebException, the callback runs synchronously from the catch.
        /// </summary>
        private void GetElemsCB<T>(string url, Action<APIElemsResult> completedCallBack)
        {
            APIElemsResult result = new APIElemsResult();

            try
            {
                WebClient wb = GetWebClient();
                // Removes the JSON Content-Type set by GetWebClient, since this request sends no
                // body.
                wb.Headers["Content-Type"] = null;

                // Attached before DownloadStringAsync is called, so the handler is in place when
                // the download completes.
                wb.DownloadStringCompleted += (s, e) =>
                {
                    if (e.Error == null)
                    {
                        string jsonRes = e.Result;
                        List<T> tlist = JsonConvert.DeserializeObject<List<T>>(jsonRes);

                        result.Elems = tlist.Cast<object>().ToList();

                        completedCallBack(result);
                    }
                    else
                    {
                        result.Elems = null;
                        // The error is cast to WebException so the same status mapping as the
                        // blocking paths applies.
                        HandleWebException((WebException)e.Error, result);

                        completedCallBack(result);
                    }
                };

                wb.DownloadStringAsync(new Uri(url));
            }
            catch (WebException ex)
            {
                result.Elems = null;
                HandleWebException(ex, result);

                completedCallBack(result);
            }
        }

        /// <summary>
        /// POSTs jsonData to url and deserializes the reply into TResult. On a WebException, a new
        /// TResult is filled through a cast to CommonAPIResult, so TResult must derive from
        /// CommonAPIResult for that cast to give a usable target.
        /// </summary>
        private TResult DoUploadOperation<TResult>(string url, string jsonData)
            where TResult:new()
        {
            TResult operationResult;

            try
            {
                string jsonRes = GetWebClient().UploadString(url, "POST", jsonData);
                operationResult = JsonConvert.DeserializeObject<TResult>(jsonRes);
            }
            catch (WebException ex)
            {
                operationResult = new TResult();
                HandleWebException(ex, operationResult as CommonAPIResult);
            }

            return operationResult;
        }

        /// <summary>
        /// Returns the empty string with elem filled on success. On failure it returns the error
        /// message, with elem set to default(T) and no status code available to the caller.
        /// </summary>
        public string DoDownloadElem<T>(string url, out T elem)
            where T : new()
        {
            try
            {
                string jsonRes = GetWebClient().DownloadString(url);
                elem = JsonConvert.DeserializeObject<T>(jsonRes);

                return "";
            }
            catch (WebException ex)
            {
                elem = default(T);
                return HandleWebException(ex);
            }
        }

        /// <summary>
        /// Sends DELETE with an empty body and ignores the reply. On success, SuccessMsg gets the
        /// given text; on failure, SuccessMsg keeps its constructed value and the error fields are
        /// filled.
        /// </summary>
        public CommonAPIOperationResult DoDeleteElem(string url, string succMsg)
        {
            CommonAPIOperationResult operationResult = new CommonAPIOperationResult();

            try
            {
                GetWebClient().UploadString(url, "DELETE", "");
                operationResult.SuccessMsg = succMsg;
            }
            catch (WebException ex)
            {
                HandleWebException(ex, operationResult);
            }

            return operationResult;
        }
        #endregion

        #region Login requests
        /// <summary>
        /// Authenticates an operator. The token is cleared first, so this request goes out without
        /// a Token header and a failed attempt leaves the instance with no token.
        /// </summary>
        public LoginResult LoginRequest(string username, string password)
        {
            LoginResult logRes = new LoginResult();
            CurrentToken = "";

            try
            {
                WebClient wb = GetWebClient();

                OperatorUser reqModel = new OperatorUser(username, password, "YOUR_APP_KEY");
                string jsonReqModel = JsonConvert.SerializeObject(reqModel);
                string jsonRes = wb.UploadString(endPoint + "/account/authenticate", "POST", jsonReqModel);

                logRes = JsonConvert.DeserializeObject<LoginResult>(jsonRes);
                if (logRes.Token != "")
                {
                    CurrentToken = logRes.Token;
                }
            }
            catch (WebException ex)
            {
                HandleWebException(ex, logRes);
                // A rejected login (401) is reported as 400, but the message set by
                // HandleWebException, such as the server's body text, is kept.
                if (logRes.HttpStatusCode == HttpStatusCode.Unauthorized)
                {
                    logRes.HttpStatusCode = HttpStatusCode.BadRequest;
                }
            }

            return logRes;
        }

        /// <summary>
        /// Same flow as LoginRequest for a customer account, with BAID sent in the request model
        /// and a different authenticate path.
        /// </summary>
        public CustomerLoginResult CustomerLoginRequest(string username, string password, int BAID)
        {
            CustomerLoginResult logRes = new CustomerLoginResult();
            CurrentToken = "";

            try
            {
                WebClient wb = GetWebClient();

                CustomerUser reqModel = new CustomerUser(username, password, BAID, "YOUR_APP_KEY");
                string jsonReqModel = JsonConvert.SerializeObject(reqModel);
                string jsonRes = wb.UploadString(endPoint + "/customeraccount/authenticate", "POST", jsonReqModel);

                logRes = JsonConvert.DeserializeObject<CustomerLoginResult>(jsonRes);
                if (logRes.Token != "")
                {
                    CurrentToken = logRes.Token;
                }
            }
            catch (WebException ex)
            {
                HandleWebException(ex, logRes);
                if (logRes.HttpStatusCode == HttpStatusCode.Unauthorized)
                {
                    logRes.HttpStatusCode = HttpStatusCode.BadRequest;
                }
            }

            return logRes;
        }

        /// <summary>
        /// Unlike the login calls, this keeps CurrentToken, so the request carries the current
        /// Token header; a 401 reply is still reported as 400.
        /// </summary>
        public CustomerChangePasswordResult CustomerChangePassword(int customerID, ChangeCustomerPasswordModel model)
        {
            CustomerChangePasswordResult logRes = new CustomerChangePasswordResult();

            try
            {
                WebClient wb = GetWebClient();

                ChangeCustomerPasswordModel reqModel = model;
                string jsonReqModel = JsonConvert.SerializeObject(reqModel);

                string jsonRes = wb.UploadString(endPoint + String.Format("/Customers/{0}/changepassword", customerID), "POST", jsonReqModel);

                logRes = JsonConvert.DeserializeObject<CustomerChangePasswordResult>(jsonRes);
            }
            catch (WebException ex)
            {
                HandleWebException(ex, logRes);
                if (logRes.HttpStatusCode == HttpStatusCode.Unauthorized)
                {
                    logRes.HttpStatusCode = HttpStatusCode.BadRequest;
                }
            }

            return logRes;
        }

        /// <summary>
        /// Posts fbData as JSON; as in the other logins, the token is cleared first and replaced by
        /// the returned one.
        /// </summary>
        public LoginResult FaceBookLoginRequest(FaceBookData fbData)
        {
            LoginResult logRes = new LoginResult ();
            CurrentToken = "";

            try
            {
                WebClient wb = GetWebClient();

                string jsonReqModel = JsonConvert.SerializeObject(fbData);

                string jsonRes = wb.UploadString(endPoint + "/FBaccount/FaceBookLogin", "POST", jsonReqModel);
                JObject rss = JObject.Parse(jsonRes);

                logRes = JsonConvert.DeserializeObject<LoginResult>(jsonRes);
                if (logRes.Token != "")
                {
                    CurrentToken = logRes.Token;
                }
            }
            catch (WebException ex)
            {
                HandleWebException(ex, logRes);
                // A refused login is remapped to 400, as in the username and password logins.
                if (logRes.HttpStatusCode == HttpStatusCode.Unauthorized)
                {
                    logRes.HttpStatusCode = HttpStatusCode.BadRequest;
                }
            }

            return logRes;
        }
        #endregion

        /// <summary>
        /// Posts the store ID as {"StoreID":n} and returns the server's result or the mapped error.
        /// </summary>
        public CommonAPIResult SelectStoreForAdministrator(int storeID)
        {
            CommonAPIResult logRes = new CommonAPIResult();

            try
            {
                WebClient wb = GetWebClient();

                string jsonReqModel = JsonConvert.SerializeObject(new
                {
                    StoreID = storeID
                });

                string jsonRes = wb.UploadString(String.Format(endPoint + "/Operators/{0}/SelectStoreForAdministrator", 0), "POST", jsonReqModel);
                JObject rss = JObject.Parse(jsonRes);

                logRes = JsonConvert.DeserializeObject<CommonAPIResult>(jsonRes);
            }
            catch (WebException ex)
            {
                HandleWebException(ex, logRes);
            }

            return logRes;
        }


        public AccountInfoResult AccountInfo(int opID)
        {
            AccountInfoResult logRes = new AccountInfoResult();

            try
            {
                WebClient wb = GetWebClient();

                // Posts an empty body to the operator's AccountInfo path and deserializes the
                // reply into AccountInfoResult.
                string jsonRes = wb.UploadString(String.Format(endPoint + "/Operators/{0}/AccountInfo", opID), "POST", "");
                JObject rss = JObject.Parse(jsonRes);

                logRes = JsonConvert.DeserializeObject<AccountInfoResult>(jsonRes);
            }
            catch (WebException ex)
            {
                HandleWebException(ex, logRes);
            }

            return logRes;
        }

        /// <summary>
        /// A non-zero CustomerID is updated with PUT and the reply is ignored, so Customer stays
        /// null. An ID of 0 is created with POST, and the customer returned by the server goes into
        /// Customer with NewCustomer true.
        /// </summary>
        public CustomerEditingResult UpdateCustomer(Customer customer)
        {
            CustomerEditingResult customerEd = new CustomerEditingResult();

            try
            {
                WebClient wb = GetWebClient();

                string jsonReqModel = JsonConvert.SerializeObject(customer);

                string jsonRes;
                if (customer.CustomerID != 0)
                {
                    jsonRes = wb.UploadString(String.Format(endPoint+"/customers/{0}/", customer.CustomerID), "PUT", jsonReqModel);

                    customerEd.Customer = null;
                    customerEd.NewCustomer = false;
                }
                else
                {
                    jsonRes = wb.UploadString(endPoint + "/customers", "POST", jsonReqModel);

                    customerEd.Customer = JsonConvert.DeserializeObject<Customer>(jsonRes);
                    customerEd.NewCustomer = true;
                }

                // ErrorMsg is cleared only here on success; on failure HandleWebException sets it.
                customerEd.ErrorMsg = "";
            }
            catch (WebException ex)
            {
                customerEd.Customer = null;
                customerEd.NewCustomer = false;

                HandleWebException(ex, customerEd);
            }

            return customerEd;
        }

        /// <summary>
        /// The search uses POST so the filter travels as a JSON body; the reply is read as a list
        /// of Customer.
        /// </summary>
        public APIElemsResult SearchCustomers(CustomerFilter filter)
        {
            APIElemsResult result = new APIElemsResult();

            try
            {
                WebClient wb = GetWebClient();

                string jsonReqModel = JsonConvert.SerializeObject(filter);
                string jsonRes = wb.UploadString(endPoint+"/SearchCustomers", "POST", jsonReqModel);

                List<Customer> resCustomers = JsonConvert.DeserializeObject<List<Customer>>(jsonRes);
                result.Elems = resCustomers.Cast<object>().ToList();
            }
            catch (WebException ex)
            {
                result.Elems = null;
                HandleWebException(ex, result);
            }

            return result;
        }

        /// <summary>
        /// Stores are also fetched with POST so the filter can go in the body; the reply is read as
        /// a list of Store.
        /// </summary>
        public APIElemsResult GetStores(StoreFilter filter)
        {
            APIElemsResult result = new APIElemsResult();

            try
            {
                WebClient wb = GetWebClient();

                string jsonReqModel = JsonConvert.SerializeObject(filter);
                string jsonRes = wb.UploadString(endPoint+"/Stores", "POST", jsonReqModel);

                List<Store> resCustomers = JsonConvert.DeserializeObject<List<Store>>(jsonRes);
                result.Elems = resCustomers.Cast<object>().ToList();
            }
            catch (WebException ex)
            {
                result.Elems = null;
                HandleWebException(ex, result);
            }

            return result;
        }

        /// <summary>
        /// Posts the period filter to the customer's Moviments path and returns the
        /// CustomerMoviment entries boxed into Elems.
        /// </summary>
        public APIElemsResult CustomerMoviments(int CustomerID, PeriodFilterModel filter)
        {
            APIElemsResult result = new APIElemsResult();

            try
            {
                WebClient wb = GetWebClient();

                string jsonReqModel = JsonConvert.SerializeObject(filter);
                string jsonRes = wb.UploadString(endPoint+string.Format("/customers/{0}/Moviments", CustomerID), "POST", jsonReqModel);

                List<CustomerMoviment> customerMoviments = JsonConvert.DeserializeObject<List<CustomerMoviment>>(jsonRes);

                result.Elems = customerMoviments.Cast<object>().ToList();
            }
            catch (WebException ex)
            {
                result.Elems = null;
                HandleWebException(ex, result);
            }

            return result;
        }

        /// <summary>
        /// Single-item GET: CustomersGroup is set on success or null on failure, with ErrorMsg
        /// cleared or filled accordingly.
        /// </summary>
        public CustomersGroupResult GetCustomersGroup(int groupID)
        {
            CustomersGroupResult res = new CustomersGroupResult();

            try
            {
                string jsonRes = GetWebClient().DownloadString (String.Format(endPoint+"/customersGroups/{0}/", groupID));

                res.CustomersGroup = JsonConvert.DeserializeObject<CustomersGroup>(jsonRes);
                res.ErrorMsg = "";
            }
            catch (WebException ex)
            {
                res.CustomersGroup = null;
                HandleWebException(ex, res);
            }

            return res;
        }

        public LoadPointsByAmountSpentResult LoadPointsByAmountSpent(int customerID, string amount)
        {
            // The operations below post a small JSON body to a customer URL; for example,
            // LoadPointsByAmountSpent(7, "12.50") posts {"Amount":"12.50"} to
            // endPoint/customers/7/LoadPointsByAmountSpent. Amount strings are sent exactly as
            // given.
            return DoUploadOperation<LoadPointsByAmountSpentResult>(CustomerOpUrl(customerID, "LoadPointsByAmountSpent"), AmountJson(amount));
        }

        public BuyPointsResult BuyPoints(int customerID, decimal points)
        {
            return DoUploadOperation<BuyPointsResult>(CustomerOpUrl(customerID, "BuyPoints"), PointsJson(points));
        }

        public PointsToCreditResult PointsToCredit(int customerID, decimal points)
        {
            return DoUploadOperation<PointsToCreditResult>(CustomerOpUrl(customerID, "PointsToCredit"), PointsJson(points));
        }

        public CreditToPointsResult CreditToPoints(int customerID, string amount)
        {
            return DoUploadOperation<CreditToPointsResult>(CustomerOpUrl(customerID, "CreditToPoints"), AmountJson(amount));
        }

        public PayWithPointsResult PayWithPoints(int customerID, string amount)
        {
            return DoUploadOperation<PayWithPointsResult>(CustomerOpUrl(customerID, "PayWithPoints"), AmountJson(amount));
        }

        public PayWithDiscountResult PayUsingDiscountCredit(int customerID, string amount)
        {
            return DoUploadOperation<PayWithDiscountResult>(CustomerOpUrl(customerID, "PayUsingDiscountCredit"), AmountJson(amount));
        }

        public LoadDiscountByAmountSpentResult LoadDiscountByAmountSpent(int customerID, string amount)
        {
            return DoUploadOperation<LoadDiscountByAmountSpentResult>(CustomerOpUrl(customerID, "LoadDiscountByAmountSpent"), AmountJson(amount));
        }

        public RechargeCreditResult RechargeCredit(int customerID, string amount)
        {
            return DoUploadOperation<RechargeCreditResult>(CustomerOpUrl(customerID, "RechargeCredit"), AmountJson(amount));
        }

        public RechargeOtherCustomerResult RechargeOtherCustomer(int customerID, RechargeOtherCustomerModel model)
        {
            // Full models are serialized with Json.NET instead of the hand-built one-field bodies.
            return DoUploadOperation<RechargeOtherCustomerResult>(CustomerOpUrl(customerID, "RechargeOtherCustomer"), JsonConvert.SerializeObject(model));
        }

        public Retire_BookRewardResult Retire_BookReward(int customerID, Retire_BookRewardModel model)
        {
            return DoUploadOperation<Retire_BookRewardResult>(CustomerOpUrl(customerID, "Retire_BookReward"), JsonConvert.SerializeObject(model));
        }


        //--- Premi ---
        public APIElemsResult GetCustomerRewards(int id)
        {
            // The CB variant below fetches the same list through a callback without blocking the
            // caller.
            return GetElems<Reward>(String.Format(endPoint + "/customers/{0}/Rewards", id.ToString()));
        }

        public void GetCustomerRewardsCB(int id, Action<APIElemsResult> completedCallBack)
        {
            GetElemsCB<Reward>(String.Format(endPoint + "/customers/{0}/Rewards", id.ToString()), completedCallBack);
        }

        //--- Acquisti ripetuti ---
        public APIElemsResult GetCustomerRepeatPurchases(int id)
        {
            return GetElems<CustomerRepeatPurchas>(String.Format(endPoint + "/customers/{0}/RepeatPurchases", id.ToString()));
        }

        public void GetCustomerRepeatPurchasesCB(int id, Action<APIElemsResult> completedCallBack)
        {
            GetElemsCB<CustomerRepeatPurchas>(String.Format(endPoint + "/customers/{0}/RepeatPurchases", id.ToString()), completedCallBack);
        }

        //--- Abbonamenti ---
        public APIElemsResult GetCustomerSubscriptions(int id)
        {
            return GetElems<CustomerSubscription>(String.Format(endPoint + "/customers/{0}/Subscriptions", id.ToString()));
        }

        public void GetCustomerSubscriptionsCB(int id, Action<APIElemsResult> completedCallBack)
        {
            GetElemsCB<CustomerSubscription>(String.Format(endPoint + "/customers/{0}/Subscriptions", id.ToString()), completedCallBack);
        }

        //--- Dati d'appoggio

        public APIElemsResult GetProducts()
        {
            // The empty argument array leaves the format string unchanged, so the URL is endPoint
            // plus the path.
            return GetElems<Product>(String.Format(endPoint + "/Products", new object[0]));
        }

        public APIElemsResult GetGroups()
        {
            return GetElems<CustomersGroup>(String.Format(endPoint + "/CustomersGroups", new object[0]));
        }

        public APIElemsResult GetRewards()
        {
            return GetElems<Reward>(String.Format(endPoint + "/Rewards", new object[0]));
        }

        public APIElemsResult GetSubscriptions()
        {
            return GetElems<Subscription>(String.Format(endPoint + "/Subscriptions", new object[0]));
        }

        public APIElemsResult GetRepeatPurchases()
        {
            return GetElems<RepeatPurchas>(String.Format(endPoint + "/RepeatPurchases", new object[0]));
        }

        //--- Abbonamento ---
        public string GetCustomerSubscriptionByID(int customerID, out CustomerSubscription cs)
        {
            // The given ID fills the path segment; a non-empty returned string means cs holds
            // default.
            return DoDownloadElem<CustomerSubscription>(String.Format(endPoint + "/customerssubscriptions/{0}/", customerID), out cs);
        }

        public CommonAPIOperationResult DeleteCustomerSubscription(int id)
        {
            return DoDeleteElem(String.Format(endPoint + "/customersubscriptions/{0}/", id), "Abbonamento eliminato.");
        }

        public CustomerSubscriptionOperationResult AddCustomerSubscription(int id, int subscriptionID)
        {
            // The body is {"subscriptionID":"n"}, with the number sent as a quoted string like
            // every SerializeVar value.
            return DoUploadOperation<CustomerSubscriptionOperationResult>(CustomerOpUrl(id, "AddSubscription"), SerializeVar("subscriptionID", subscriptionID.ToString()));
        }

        public CustomerSubscriptionOperationResult DecreaseAvailableProducts(int id, int productsToDecrease)
        {
            return DoUploadOperation<CustomerSubscriptionOperationResult>(String.Format(endPoint + "/customersubscriptions/{0}/DecreaseAvailableProducts", id), SerializeVar("Products", productsToDecrease.ToString()));
        }

        public CustomerSubscriptionOperationResult EditAvailableProducts(int id, int availableProducts)
        {
            return DoUploadOperation<CustomerSubscriptionOperationResult>(String.Format(endPoint + "/customersubscriptions/{0}/EditAvailableProducts", id), SerializeVar("Products", availableProducts.ToString()));
        }

        public CustomerSubscriptionOperationResult RenewCustomerSubscription(int id)
        {
            // Renewal sends an empty body, so the ID in the URL is its only input; AssignGift
            // below works the same way.
            return DoUploadOperation<CustomerSubscriptionOperationResult>(String.Format(endPoint + "/customersubscriptions/{0}/RenewCustomerSubscription", id), "");
        }

        //--- Acquisto ripetuto ---
        public string GetCustomerRepeatPurchasByID(int customerID, out CustomerRepeatPurchas cs)
        {
            return DoDownloadElem<CustomerRepeatPurchas>(String.Format(endPoint + "/customersRepeatPurchases/{0}/", customerID), out cs);
        }

        public CommonAPIOperationResult DeleteCustomerRepeatPurchas(int id)
        {
            return DoDeleteElem(String.Format(endPoint + "/customerRepeatPurchases/{0}/", id), "Acquisto ripetuto eliminato.");
        }

        public CustomerRepeatPurchasOperationResult AddCustomerRepeatPurchas(int id, int RepeatPurchasID)
        {
            // Adding goes through the customer URL; the other repeat-purchase calls address the
            // repeat purchase by its own ID.
            return DoUploadOperation<CustomerRepeatPurchasOperationResult>(CustomerOpUrl(id, "AddRepeatPurchas"), SerializeVar("RepeatPurchasID", RepeatPurchasID.ToString()));
        }

        public CustomerRepeatPurchasOperationResult IncreaseProductsConsumed(int id, int productsConsumed)
        {
            return DoUploadOperation<CustomerRepeatPurchasOperationResult>(String.Format(endPoint + "/customerRepeatPurchases/{0}/IncreaseProductsConsumed", id), SerializeVar("Products", productsConsumed.ToString()));
        }

        public CustomerRepeatPurchasOperationResult EditProductsConsumed(int id, int productsConsumed)
        {
            return DoUploadOperation<CustomerRepeatPurchasOperationResult>(String.Format(endPoint + "/customerRepeatPurchases/{0}/EditProductsConsumed", id), SerializeVar("Products", productsConsumed.ToString()));
        }

        public CustomerRepeatPurchasOperationResult AssignGift(int id)
        {
            return DoUploadOperation<CustomerRepeatPurchasOperationResult>(String.Format(endPoint + "/customerRepeatPurchases/{0}/AssignGift", id), "");
        }

        //--- Clienti ---
        public CommonAPIOperationResult PresentNewCustomer(int newCustomerID, int presentedByCustomerID)
        {
            // The new customer's ID goes in the URL and the presenter's ID in the body, e.g.
            // {"PresentedByCustomerID":"15"}.
            return DoUploadOperation<CommonAPIOperationResult>(String.Format(endPoint + "/customers/{0}/PresentNewCustomer", newCustomerID), SerializeVar("PresentedByCustomerID", presentedByCustomerID.ToString()));
        }
    }
}
