/*
 * Turns user actions on points, credit, rewards, subscriptions and repeat purchases into server
 * calls, and folds the answers back into shared session state. Each public method builds a request
 * and runs it either through apiRunner.RunAsync or on a thread-pool worker that calls apiCalls
 * directly. In the callback an empty ErrorMsg counts as success: the returned customer replaces
 * globalData.CurrentCustomer, the cached lists are patched or reloaded, the UserInterface is asked
 * to redraw, and the server's message is shown. A non-empty ErrorMsg is only shown, and shared
 * state is left as it was. A customer has to be selected before most operations, because they read
 * globalData.CurrentCustomer.CustomerID when they start.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using FidelityCardMobileLibrary.API;
using FidelityCardMobileLibrary.Models;
using FidelityCardMobileLibrary.UI;

namespace FidelityCardMobileLibrary.Jobs {
    public class Jobs : CommonJobs{
        /// <summary>
        /// Shared session state read and written by every operation. It holds the account IDs and
        /// flags set at login, the selected customer and its group, the editing copies, and the
        /// cached rewards, subscriptions and repeat-purchase lists that the UI redraws from.
        /// </summary>
        GlobalData globalData;
        /// <summary>
        /// Provides the network check, the login-data persistence and the default values for a new
        /// customer.
        /// </summary>
        Utils utils;
     


        /// <summary>
        /// ui, apiRunner and apiCalls are assigned but not declared in this class, so they belong
        /// to CommonJobs. No argument is null-checked, and every method dereferences them later.
        /// </summary>
        public Jobs(UserInterface ui, APIRunner apiRunner, APICalls apiCalls, GlobalData gd, Utils utils) {
            this.ui = ui;
            this.apiRunner = apiRunner;
            this.apiCalls = apiCalls;
            this.globalData = gd;

            this.utils = utils;
        
        }


        /// <summary>
        /// Runs apiToRun with the current customer's ID and param. On success it calls
        /// successCallback before showing the success message; otherwise it only shows the error.
        /// It changes no shared state itself. TResult must be a CommonAPIOperationResult, because
        /// every field is read through that cast.
        /// </summary>
        private void DoCustomerOperation<T1, TResult>(T1 param, Func<int, T1, TResult> apiToRun, Action<TResult> successCallback) {
            apiRunner.RunAsync(apiToRun, globalData.CurrentCustomer.CustomerID, param, delegate (TResult result)
            {
                if ((result as CommonAPIOperationResult).ErrorMsg == "") {
                    successCallback(result);
                    ui.ShowMessage((result as CommonAPIOperationResult).SuccessMsg, null);
                }
                else {
                    ui.ShowMessage((result as CommonAPIOperationResult).ErrorMsg, null);
                }
            });
        }

        /// <summary>
        /// This is the shared path for the balance operations below. On success the returned
        /// customer becomes current, the customer view is refreshed, rewards are reloaded silently
        /// and the success message is shown. The rewards reload is needed because these operations
        /// change the balances that decide which rewards are available.
        /// </summary>
        private void DoCustomerReturnOperation<T1, TResult>(T1 param, Func<int, T1, TResult> apiToRun) {
            apiRunner.RunAsync(apiToRun, globalData.CurrentCustomer.CustomerID, param, delegate (TResult result) {
                if ((result as CommonAPIOperationResult).ErrorMsg == "") {
                    globalData.CurrentCustomer = (result as CommonAPIOperationResult).Customer;
                    (ui as UserInterface).UpdateCustomer();
                    DoGetCustomerRewards(true);
                    ui.ShowMessage((result as CommonAPIOperationResult).SuccessMsg, null);
                }
                else {
                    ui.ShowMessage((result as CommonAPIOperationResult).ErrorMsg, null);
                }
            });
        }

        /// <summary>
        /// Text that does not parse as a decimal makes the method return silently, with no call and
        /// no message. On success only the current customer is replaced and redrawn. Rewards are
        /// not reloaded here, unlike in DoCustomerReturnOperation.
        /// </summary>
        public void DoRechargeOtherCustomer(string textAmount, int otherCustomerID)
        {
            decimal value;
            
            if (!decimal.TryParse(textAmount, out value))
                return;

            // The recharge target travels inside the model, and the paying customer's ID is
            // RunAsync's separate first argument.
            RechargeOtherCustomerModel par = new RechargeOtherCustomerModel();
            par.AmountToRecharge = value;
            par.OtherCustomerID = otherCustomerID;
            apiRunner.RunAsync(apiCalls.RechargeOtherCustomer, globalData.CurrentCustomer.CustomerID, par, (RechargeOtherCustomerResult result) =>
            {
                if (result.ErrorMsg == "")
                {
                    globalData.CurrentCustomer = result.Customer;
                    (ui as UserInterface).UpdateCustomer();
                    ui.ShowMessage(result.SuccessMsg, null);
                }
                else
                {
                    ui.ShowMessage(result.ErrorMsg, null);
                }
               
            });
        }
        /// <summary>
        /// Looks up a customer by card code or name with an exact-match filter, so a scanned or
        /// typed code can select a customer directly. Zero, one or several matches each lead to a
        /// different outcome below. The whole lookup runs on a thread-pool worker because
        /// apiCalls.SearchCustomers is called synchronously.
        /// </summary>
        public void GoToCustomer(string cardCodeName, Action RunSearchCallBack)
        {
            // The progress indicator is started on the calling thread before work is queued, so it
            // is visible while the worker runs. Every branch below must end it. Three of them call
            // CancelProgress directly, and the single-match branch relies on SelectCustomer to do
            // it.
            apiRunner.ShowProgress("");
            ThreadPool.QueueUserWorkItem((state) => {
                CustomerFilter filter = new CustomerFilter();
                filter.CardCode_Name = cardCodeName;
                filter.ExactMatch = true;
                var elemsResult = apiCalls.SearchCustomers(filter);
                if (elemsResult.ErrorMsg != "") {
                    apiRunner.CancelProgress();
                    // An unauthorized status goes to the UI's dedicated handler instead of the
                    // generic message, so an expired session can be handled apart from ordinary
                    // errors.
                    if (elemsResult.HttpStatusCode == System.Net.HttpStatusCode.Unauthorized)
                        ui.UnauthorizedApiCall(elemsResult);
                    else
                        ui.ShowMessage(elemsResult.ErrorMsg, null);
                }
                else if (elemsResult.Elems.Count == 0) {
                    // With no match, the user is asked whether to open a search, and
                    // RunSearchCallBack runs only on a yes. With a null callback nothing is shown
                    // after the progress ends.
                    apiRunner.CancelProgress();
                    if (RunSearchCallBack != null) {
                        ui.YesNoMessage("Non è stato trovato nessun cliente. Vuoi effettuare una ricerca ?", RunSearchCallBack);
                    }
                }
                else if (elemsResult.Elems.Count > 1) {
                    // Several exact matches cannot be narrowed down here, so the search callback
                    // runs straight away with no question asked.
                    apiRunner.CancelProgress();
                    if (RunSearchCallBack != null)
                        RunSearchCallBack.Invoke();
                }
                else {
                    // With exactly one match, the element is cast to Customer and selected on this
                    // worker thread.
                    var cust = (Customer)elemsResult.Elems[0];
                    SelectCustomer(cust);
                }

            });
        }

        /// <summary>
        /// Makes a blocking call to fetch the customer's group, so it should run off the UI thread,
        /// as GoToCustomer does. The group is fetched before anything is committed, so on failure
        /// the previous selection and its group stay in place.
        /// </summary>
        public void SelectCustomer(Customer customer)
        {
            var result = apiCalls.GetCustomersGroup(customer.CustomersGroupID);
            apiRunner.CancelProgress();
            if (result.ErrorMsg == "") {
                // CurrentCustomer is set before the three reloads below because each one reads
                // CurrentCustomer.CustomerID. The reloads are silent, so they add no progress
                // indicator of their own.
                globalData.CurrentCustomer = customer;
                globalData.CurrentCustomerCustomersGroup = result.CustomersGroup;
                (ui as UserInterface).CustomerFound();
                DoGetCustomerRewards(true);
                DoGetCustomerSubscriptions(true);
                DoGetCustomerRepeatPurchases(true);
            }
            else {
                if (result.HttpStatusCode == System.Net.HttpStatusCode.Unauthorized)
                    ui.UnauthorizedApiCall(result);
                else
                    ui.ShowMessage(result.ErrorMsg, null);
            }
        }

        /// <summary>
        /// silent suppresses both showing and cancelling progress, so a background refresh does not
        /// flash the indicator. On an unauthorized status SearchDone is never called. Any other
        /// error still reaches SearchDone, which must then check ErrorMsg itself.
        /// </summary>
        public void SearchCustomers(CustomerFilter filter, bool silent, Action<APIElemsResult> SearchDone) {
            if (!silent) {
                apiRunner.ShowProgress("Caricamento in corso...");
            }
            ThreadPool.QueueUserWorkItem((state) => {
                var elemsResult = apiCalls.SearchCustomers(filter);
                if (!silent)
                    apiRunner.CancelProgress();
                if (elemsResult.HttpStatusCode == System.Net.HttpStatusCode.Unauthorized)
                    ui.UnauthorizedApiCall(elemsResult);
                else
                    SearchDone(elemsResult);

            });
        }

        /// <summary>
        /// Refreshes only what the last edit could have changed, by comparing
        /// CurrentPre_EditingCustomer, the snapshot taken before editing, with the saved
        /// CurrentCustomer. A null snapshot, as set for a new or presented customer, makes every
        /// check true and reloads everything.
        /// </summary>
        public void ReloadCustomer()
        {
          
            Customer currentPre_EditingCustomer = globalData.CurrentPre_EditingCustomer;
            // The group is refetched only when the group ID changed. For example, moving the
            // customer from group 3 to group 5 reloads it, while an edit of the name alone does
            // not.
            if (currentPre_EditingCustomer == null || currentPre_EditingCustomer.CustomersGroupID != globalData.CurrentCustomer.CustomersGroupID)
            {

                apiRunner.ShowProgress("");

                // The group fetch runs on a worker, and the rest of this method does not wait for
                // it. CustomerFound below can therefore run before CurrentCustomerCustomersGroup
                // is updated.
                ThreadPool.QueueUserWorkItem((state =>
                {
                    var customersGroupResult = apiCalls.GetCustomersGroup(globalData.CurrentCustomer.CustomersGroupID);
                    if (customersGroupResult.ErrorMsg == "")
                    {  
                        globalData.CurrentCustomerCustomersGroup = customersGroupResult.CustomersGroup;
                        apiRunner.CancelProgress();
                        }
                        else
                        {  
                            apiRunner.CancelProgress();
                            if (customersGroupResult.HttpStatusCode == System.Net.HttpStatusCode.Unauthorized)
                                ui.UnauthorizedApiCall(customersGroupResult);
                            else
                                ui.ShowMessage(customersGroupResult.ErrorMsg, null);
                        }
                    }));
            }
           
             // A change in points can change which rewards apply, so rewards are reloaded only
             // then or when there is no snapshot.
             if (currentPre_EditingCustomer == null ||  currentPre_EditingCustomer.Points != globalData.CurrentCustomer.Points)
                DoGetCustomerRewards(true);  
              // Subscriptions and repeat purchases belong to a customer ID, so they are reloaded
              // only when the ID differs from the snapshot's. This is the case after creating a
              // customer, whose snapshot is null.
              if (currentPre_EditingCustomer == null || currentPre_EditingCustomer.CustomerID != globalData.CurrentCustomer.CustomerID)
            {
                DoGetCustomerSubscriptions(true);
                DoGetCustomerRepeatPurchases(true);
            }
            (ui as UserInterface).CustomerFound();
           
        }


        /// <summary>
        /// retire chooses between redeeming and booking the reward. onlyPoints is passed to the
        /// server as it is. On success the returned customer replaces the current one and the
        /// rewards list is reloaded silently.
        /// </summary>
        public void DoRetire_Book_Reward(int rewardID, bool retire, bool onlyPoints)
        {
            

            // The model carries the reward and both flags, and the customer ID travels separately
            // as RunAsync's first argument.
            Retire_BookRewardModel par = new Retire_BookRewardModel();
            par.OnlyPoints = onlyPoints;
            par.RewardID = rewardID;
            par.Retire = retire;

            apiRunner.RunAsync(apiCalls.Retire_BookReward, globalData.CurrentCustomer.CustomerID, par , delegate (Retire_BookRewardResult result) {
                if (result.ErrorMsg == "") {
                    globalData.CurrentCustomer = result.Customer;
                    (ui as UserInterface).UpdateCustomer();
                    DoGetCustomerRewards(true);
                    ui.ShowMessage(result.SuccessMsg, null);
                }
                else {
                    ui.ShowMessage(result.ErrorMsg, null);
                }
            });
        }

        /// <summary>
        /// TryParse only validates here, and the original text is what gets sent. For example,
        /// "12,50" is forwarded as that string, not as a decimal. Despite the short name, this
        /// overload loads points by amount spent.
        /// </summary>
        public void DoCustomerReturnOperation(String textAmount) {
            decimal value;
            if (!decimal.TryParse(textAmount, out value))
                return;
            DoCustomerReturnOperation(textAmount, apiCalls.LoadPointsByAmountSpent);
        }

        /// <summary>
        /// Unlike the text-forwarding methods around it, this one sends the parsed decimal, so T1
        /// of the generic call is decimal here.
        /// </summary>
        public void DoBuyPoints(String textPoints) {
            decimal value;
            if (decimal.TryParse(textPoints, out value)) {
                DoCustomerReturnOperation(value, apiCalls.BuyPoints);
            }
        }

        public void DoPointsToCredit(String textPoints) {
            decimal value;
            if (decimal.TryParse(textPoints, out value)) {
                DoCustomerReturnOperation(value, apiCalls.PointsToCredit);
            }
        }

        /// <summary>
        /// A debit is expressed by prefixing a minus sign to the validated text. For example, "10"
        /// with recharge false is sent as "-10" to the same RechargeCredit call.
        /// </summary>
        public void DoRechargeCredit(String textAmount, bool recharge) {
            decimal value;
            if (!decimal.TryParse(textAmount, out value))
                return;
            if (!recharge)
                textAmount = "-" + textAmount;
            DoCustomerReturnOperation(textAmount, apiCalls.RechargeCredit);
        }

        /// <summary>
        /// The input is validated as a decimal but forwarded as text, and the shared success path
        /// then reloads rewards.
        /// </summary>
        public void DoPayWithPoints(String textAmount) {
            decimal value;
            if (!decimal.TryParse(textAmount, out value))
                return;
            DoCustomerReturnOperation(textAmount, apiCalls.PayWithPoints);
        }

        public void DoCreditToPoints(String textAmount) {
            decimal value;
            if (!decimal.TryParse(textAmount, out value))
                return;
            DoCustomerReturnOperation(textAmount, apiCalls.CreditToPoints);
        }

        public void DoPayUsingDiscountCredit(String textAmount) {
            decimal value;
            if (!decimal.TryParse(textAmount, out value))
                return;
            DoCustomerReturnOperation(textAmount, apiCalls.PayUsingDiscountCredit);
        }

        public void DoLoadDiscountByAmountSpent(String textAmount) {
            decimal value;
            if (!decimal.TryParse(textAmount, out value))
                return;
            DoCustomerReturnOperation(textAmount, apiCalls.LoadDiscountByAmountSpent);
        }

        public void DoLoadPointsByAmountSpent(String textAmount) {
            decimal value;
            if (!decimal.TryParse(textAmount, out value))
                return;
            DoCustomerReturnOperation(textAmount, apiCalls.LoadPointsByAmountSpent);
        }

        /// <summary>
        /// The result is converted with ToList&lt;Reward&gt;() and replaces the cached list
        /// wholesale, after which the rewards view is redrawn. silent is passed through to
        /// DoGetCustomersElems.
        /// </summary>
        public void DoGetCustomerRewards(bool silent) {
            DoGetCustomersElems<int, APIElemsResult>(silent, globalData.CurrentCustomer.CustomerID, apiCalls.GetCustomerRewards, result => {
                globalData.CurrentCustomerRewards = result.ToList<Reward>();
                (ui as UserInterface).UpdateRewards();
            });


        }

        /// <summary>
        /// The same pattern as the rewards reload, for the current customer's subscriptions.
        /// </summary>
        public void DoGetCustomerSubscriptions(bool silent) {
            DoGetCustomersElems<int, APIElemsResult>(silent, globalData.CurrentCustomer.CustomerID, apiCalls.GetCustomerSubscriptions, result => {
                globalData.CurrentCustomerSubscriptions = result.ToList<CustomerSubscription>();
                (ui as UserInterface).UpdateSubscriptions();
            });
        }

        /// <summary>
        /// The same pattern again, for the current customer's repeat purchases.
        /// </summary>
        public void DoGetCustomerRepeatPurchases(bool silent) {
            DoGetCustomersElems<int, APIElemsResult>(silent, globalData.CurrentCustomer.CustomerID, apiCalls.GetCustomerRepeatPurchases, result => {
                globalData.CurrentCustomerRepeatPurchases = result.ToList<CustomerRepeatPurchas>();
                (ui as UserInterface).UpdateRepeatPurchases();
            });
        }

        public void DoGetProducts(bool silent) {
            DoGetBAElems(silent, apiCalls.GetProducts, result => {
            });
        }

        public void DoGetGroups(bool silent) {
            DoGetBAElems(silent, apiCalls.GetGroups, result => {
            });
        }

        /// <summary>
        /// Loads the customer groups before the sheet opens, so the sheet can offer them. The
        /// groups are cached in CurrentCustomersGroups because the sheet reads them from there.
        /// </summary>
        public void DoShowCustomerSheet(bool silent) {
            DoGetBAElems(silent, apiCalls.GetGroups, result => {
                 
                globalData.CurrentCustomersGroups = result.Elems.Cast<CustomersGroup>().ToList();
                (ui as UserInterface).ShowCustomerSheet();
            });
        }

        /// <summary>
        /// Fetches the full subscription catalogue and hands it straight to the UI as a choice
        /// list, without caching it.
        /// </summary>
        public void DoAddCustomerSubscriptions(bool silent) {
            DoGetBAElems(silent, apiCalls.GetSubscriptions, result => {
                List<Subscription> subscriptions = result.Elems.Cast<Subscription>().ToList();
                (ui as UserInterface).AddCustomerSubscription(subscriptions);
            });
        }

        /// <summary>
        /// Fetches the repeat-purchase catalogue and hands it to the UI the same way, without
        /// caching it.
        /// </summary>
        public void DoAddCustomerRepeatPurchases(bool silent) {
            DoGetBAElems(silent, apiCalls.GetRepeatPurchases, result => {
                List<RepeatPurchas> RepeatPurchases = result.Elems.Cast<RepeatPurchas>().ToList();
                (ui as UserInterface).AddCustomerRepeatPurchas(RepeatPurchases);
            });
        }

        /// <summary>
        /// On success the new subscription is appended to the cached list instead of reloading that
        /// list, and the customer returned by the server replaces the current one.
        /// </summary>
        public void DoAddNewCustomerSubscription(int subscriptionID) {
            apiRunner.RunAsync(apiCalls.AddCustomerSubscription, globalData.CurrentCustomer.CustomerID, subscriptionID, delegate (CustomerSubscriptionOperationResult result) {
                if (result.ErrorMsg == "") {
                    globalData.CurrentCustomer = result.Customer;
                    globalData.CurrentCustomerSubscriptions.Add(result.CustomerSubscription);
                    (ui as UserInterface).UpdateCustomer();
                    ui.ShowMessage(result.SuccessMsg, null);
                }
                else {
                    ui.ShowMessage(result.ErrorMsg, null);
                }
            });
        }

        /// <summary>
        /// Here the request is keyed by the subscription's own ID, not the customer's. The returned
        /// subscription replaces the cached entry with the same ID. If no entry matches, the list
        /// is left as is but the customer is still updated.
        /// </summary>
        public void DoRenewCustomerSubscription(int customerSubscriptionID) {
            apiRunner.RunAsync(apiCalls.RenewCustomerSubscription, customerSubscriptionID, delegate (CustomerSubscriptionOperationResult result) {
                if (result.ErrorMsg == "") {
                    globalData.CurrentCustomer = result.Customer;
                    int elemIndex = globalData.CurrentCustomerSubscriptions.FindIndex(s => s.CustomerSubscriptionID == result.CustomerSubscription.CustomerSubscriptionID);
                    if (elemIndex >= 0)
                        globalData.CurrentCustomerSubscriptions[elemIndex] = result.CustomerSubscription;
                    (ui as UserInterface).UpdateCustomer();
                    ui.ShowMessage(result.SuccessMsg, null);
                }
                else {
                    ui.ShowMessage(result.ErrorMsg, null);
                }
            });
        }

        /// <summary>
        /// The entry to remove is found by the requested ID, because this result carries no
        /// subscription. The customer view is redrawn only when an entry was actually removed, but
        /// the success message is shown either way.
        /// </summary>
        public void DoDeleteCustomerSubscription(int customerSubscriptionID) {
            apiRunner.RunAsync(apiCalls.DeleteCustomerSubscription, customerSubscriptionID, delegate (CommonAPIOperationResult result) {
                if (result.ErrorMsg == "") {
                    int elemIndex = globalData.CurrentCustomerSubscriptions.FindIndex(s => s.CustomerSubscriptionID == customerSubscriptionID);
                    if (elemIndex >= 0) {
                        globalData.CurrentCustomerSubscriptions.RemoveAt(elemIndex);
                        (ui as UserInterface).UpdateCustomer();
                    }
                    ui.ShowMessage(result.SuccessMsg, null);
                }
                else {
                    ui.ShowMessage(result.ErrorMsg, null);
                }
            });
        }

        /// <summary>
        /// The returned subscription replaces its cached copy by ID, so the displayed remaining
        /// count comes from the server. The value is not computed locally.
        /// </summary>
        public void DoDecreaseCustomerSubscriptionAvailableProducts(int customerSubscriptionID, int productsToDecrease) {
            apiRunner.RunAsync(apiCalls.DecreaseAvailableProducts, customerSubscriptionID, productsToDecrease, delegate (CustomerSubscriptionOperationResult result) {
                if (result.ErrorMsg == "") {
                    globalData.CurrentCustomer = result.Customer;
                    int elemIndex = globalData.CurrentCustomerSubscriptions.FindIndex(s => s.CustomerSubscriptionID == result.CustomerSubscription.CustomerSubscriptionID);
                    if (elemIndex >= 0)
                        globalData.CurrentCustomerSubscriptions[elemIndex] = result.CustomerSubscription;
                    (ui as UserInterface).UpdateCustomer();
                    ui.ShowMessage(result.SuccessMsg, null);
                }
                else {
                    ui.ShowMessage(result.ErrorMsg, null);
                }
            });
        }

        /// <summary>
        /// This sets the available count to an absolute value, where the decrease operation above
        /// subtracts from it. Both follow the same replace-by-ID update.
        /// </summary>
        public void DoEditCustomerSubscriptionAvailableProducts(int customerSubscriptionID, int availableProducts) {
            apiRunner.RunAsync(apiCalls.EditAvailableProducts, customerSubscriptionID, availableProducts, delegate (CustomerSubscriptionOperationResult result) {
                if (result.ErrorMsg == "") {
                    globalData.CurrentCustomer = result.Customer;
                    int elemIndex = globalData.CurrentCustomerSubscriptions.FindIndex(s => s.CustomerSubscriptionID == result.CustomerSubscription.CustomerSubscriptionID);
                    if (elemIndex >= 0)
                        globalData.CurrentCustomerSubscriptions[elemIndex] = result.CustomerSubscription;
                    (ui as UserInterface).UpdateCustomer();
                    ui.ShowMessage(result.SuccessMsg, null);
                }
                else {
                    ui.ShowMessage(result.ErrorMsg, null);
                }
            });
        }

        /// <summary>
        /// Mirrors DoAddNewCustomerSubscription: the returned repeat purchase is appended to the
        /// cached list.
        /// </summary>
        public void DoAddNewCustomerRepeatPurchas(int RepeatPurchasID) {
            apiRunner.RunAsync(apiCalls.AddCustomerRepeatPurchas, globalData.CurrentCustomer.CustomerID, RepeatPurchasID, delegate (CustomerRepeatPurchasOperationResult result) {
                if (result.ErrorMsg == "") {
                    globalData.CurrentCustomer = result.Customer;
                    globalData.CurrentCustomerRepeatPurchases.Add(result.CustomerRepeatPurchas);
                    (ui as UserInterface).UpdateCustomer();
                    ui.ShowMessage(result.SuccessMsg, null);
                }
                else {
                    ui.ShowMessage(result.ErrorMsg, null);
                }
            });
        }

        /// <summary>
        /// Besides replacing the repeat purchase by ID, this reloads rewards silently, since
        /// assigning the gift returns an updated customer whose balances can differ.
        /// </summary>
        public void DoAssignGift(int customerRepeatPurchasID) {
            apiRunner.RunAsync(apiCalls.AssignGift, customerRepeatPurchasID, delegate (CustomerRepeatPurchasOperationResult result) {
                if (result.ErrorMsg == "") {
                    globalData.CurrentCustomer = result.Customer;
                    int elemIndex = globalData.CurrentCustomerRepeatPurchases.FindIndex(s => s.CustomerRepeatPurchasID == result.CustomerRepeatPurchas.CustomerRepeatPurchasID);
                    if (elemIndex >= 0)
                        globalData.CurrentCustomerRepeatPurchases[elemIndex] = result.CustomerRepeatPurchas;
                    (ui as UserInterface).UpdateCustomer();
                    DoGetCustomerRewards(true);
                    ui.ShowMessage(result.SuccessMsg, null);
                }
                else {
                    ui.ShowMessage(result.ErrorMsg, null);
                }
            });
        }

        /// <summary>
        /// Removal is by the requested ID, and the redraw happens only if an entry was found, as in
        /// DoDeleteCustomerSubscription.
        /// </summary>
        public void DoDeleteCustomerRepeatPurchas(int customerRepeatPurchasID) {
            apiRunner.RunAsync(apiCalls.DeleteCustomerRepeatPurchas, customerRepeatPurchasID, delegate (CommonAPIOperationResult result) {
                if (result.ErrorMsg == "") {
                    int elemIndex = globalData.CurrentCustomerRepeatPurchases.FindIndex(s => s.CustomerRepeatPurchasID == customerRepeatPurchasID);
                    if (elemIndex >= 0) {
                        globalData.CurrentCustomerRepeatPurchases.RemoveAt(elemIndex);
                        (ui as UserInterface).UpdateCustomer();
                    }
                    ui.ShowMessage(result.SuccessMsg, null);
                }
                else {
                    ui.ShowMessage(result.ErrorMsg, null);
                }
            });
        }

        /// <summary>
        /// Adds to the consumed count on the server and replaces the cached entry with the returned
        /// one.
        /// </summary>
        public void DoIncreaseCustomerRepeatPurchasProductsConsumed(int customerRepeatPurchasID, int productsToIncrease) {
            apiRunner.RunAsync(apiCalls.IncreaseProductsConsumed, customerRepeatPurchasID, productsToIncrease, delegate (CustomerRepeatPurchasOperationResult result) {
                if (result.ErrorMsg == "") {
                    globalData.CurrentCustomer = result.Customer;
                    int elemIndex = globalData.CurrentCustomerRepeatPurchases.FindIndex(s => s.CustomerRepeatPurchasID == result.CustomerRepeatPurchas.CustomerRepeatPurchasID);
                    if (elemIndex >= 0)
                        globalData.CurrentCustomerRepeatPurchases[elemIndex] = result.CustomerRepeatPurchas;
                    (ui as UserInterface).UpdateCustomer();
                    ui.ShowMessage(result.SuccessMsg, null);
                }
                else {
                    ui.ShowMessage(result.ErrorMsg, null);
                }
            });
        }

        /// <summary>
        /// Sets the consumed count to an absolute value, using the same replace-by-ID update.
        /// </summary>
        public void DoEditCustomerRepeatPurchasProductsConsumed(int customerRepeatPurchasID, int products) {
            apiRunner.RunAsync(apiCalls.EditProductsConsumed, customerRepeatPurchasID, products, delegate (CustomerRepeatPurchasOperationResult result) {
                if (result.ErrorMsg == "") {
                    globalData.CurrentCustomer = result.Customer;
                    int elemIndex = globalData.CurrentCustomerRepeatPurchases.FindIndex(s => s.CustomerRepeatPurchasID == result.CustomerRepeatPurchas.CustomerRepeatPurchasID);
                    if (elemIndex >= 0)
                        globalData.CurrentCustomerRepeatPurchases[elemIndex] = result.CustomerRepeatPurchas;
                    (ui as UserInterface).UpdateCustomer();
                    ui.ShowMessage(result.SuccessMsg, null);
                }
                else {
                    ui.ShowMessage(result.ErrorMsg, null);
                }
            });
        }

        /// <summary>
        /// The customer sent is passed in by the caller, and the current customer's ID is not used.
        /// When the server returns no customer, the locally edited copy in CurrentEditingCustomer
        /// becomes current. successCallback runs only on success and must show any message itself,
        /// because this method shows only errors.
        /// </summary>
        public void DoUpdateCustomer(Customer customer, Action<CustomerEditingResult> successCallback) {
            apiRunner.RunAsync(apiCalls.UpdateCustomer, customer, delegate (CustomerEditingResult result)
            {
                if (result.ErrorMsg == "")
                {
                    if (result.Customer != null)
                    {
                        globalData.CurrentCustomer = result.Customer;
                    }
                    else
                    {
                        globalData.CurrentCustomer = globalData.CurrentEditingCustomer;
                    }

                    successCallback(result);
                }
                else
                {
                    ui.ShowMessage(result.ErrorMsg, null);
                }
            });
        }

        /// <summary>
        /// Links a new customer to the customer who presented them. Only a message is shown, and no
        /// cached state is touched.
        /// </summary>
        public void DoPresentNewCustomer(int newCustomerID, int presentedByCustomerID)
        {
            apiRunner.RunAsync(apiCalls.PresentNewCustomer, newCustomerID, presentedByCustomerID, delegate (CommonAPIOperationResult result)
            {
                if (result.ErrorMsg == "")
                {
                    ui.ShowMessage(result.SuccessMsg, null);
                }
                else
                {
                    ui.ShowMessage(result.ErrorMsg, null);
                }
            });
        }

        /// <summary>
        /// Only the error path shows a message. On success, what follows is left entirely to
        /// successCallBack.
        /// </summary>
        public void DoSelectStoreForAdministrator(int storeID, Action successCallBack)
        {
            apiRunner.RunAsync(apiCalls.SelectStoreForAdministrator, storeID, delegate (CommonAPIResult result) {
                if (result.ErrorMsg == "")
                {
                    successCallBack();
                }
                else
                {
                    ui.ShowMessage(result.ErrorMsg, null);
                }
            });

        }

        /// <summary>
        /// The AccountInfo call takes an argument that is passed here as 0. The result is handed
        /// whole to the account info screen.
        /// </summary>
        public void DoShowAccountInfo() {
            apiRunner.RunAsync(apiCalls.AccountInfo, 0, delegate (AccountInfoResult result) {
                if (result.ErrorMsg == "")
                {
                    (ui as UserInterface).ShowAccountInfoScreen(result);
                }
                else
                {
                    ui.ShowMessage(result.ErrorMsg, null);
                }
            });

        }

        /// <summary>
        /// Without a network connection the login is refused up front with a message, and no
        /// request is made.
        /// </summary>
        public void DoLogin(string username, string password, bool savePassword) {
            if (!utils.IsNetworkAvailable()) {
                ui.ShowMessage("La connessione ad internet è assente!", null);
                return;
            }
          

            apiRunner.RunAsync(apiCalls.LoginRequest, username, password, delegate (LoginResult result)
            {
                // Login data is stored before the account IDs and flags are copied into
                // globalData. CurrentFCPOSVersionCode is written only after StartCustomerActivity,
                // so code that runs during that call sees the previous value and should read the
                // result it is given instead.
                if (result.ErrorMsg == "") {
                    utils.StoreLoginData(username, password, savePassword, result);
                    globalData.BussinesAdministratorID = result.BussinesAdministratorID;
                    globalData.ResellerID = result.ResellerID;
                    globalData.Flags = result.Flags;
                    (ui as UserInterface).StartCustomerActivity(result);
                    globalData.CurrentFCPOSVersionCode = result.CurrentFCPOSVersionCode;
                }
                else {
                    // An expired password gets a confirmation that opens the password-renewal page
                    // for this username. Every other error is just shown.
                    if (result.PasswordExpired) {
                        ui.ConfirmMessage("La passsword dell'account è scaduta. Vuoi aggiornarla ?", () => ui.Navigate("https://loyalty.example/account/PasswordExpired/" + username));
                    }
                    else {
                        ui.ShowMessage(result.ErrorMsg, null);
                    }
                }
            });
        }

    

        /// <summary>
        /// Resets all shared session state before returning to the login screen, so nothing from
        /// the previous account or customer survives.
        /// </summary>
        public void DoLogout()
        {
            globalData.Init();
            (ui as UserInterface).GoBackToLoginScreen();
        }

        /// <summary>
        /// The sheet edits a copy of CurrentCustomer, which replaces it only when saved. The
        /// second copy below is the snapshot that ReloadCustomer compares against.
        /// </summary>
        public void DoEditCurrentCustomer() {
            globalData.CurrentEditingCustomer = new Customer(globalData.CurrentCustomer);
            globalData.CurrentPre_EditingCustomer = new Customer(globalData.CurrentEditingCustomer);
            DoShowCustomerSheet(false);
        }

        /// <summary>
        /// The new customer starts from the utils defaults. A null snapshot makes ReloadCustomer
        /// refresh everything once the customer is saved.
        /// </summary>
        public void DoNewCustomer()
        {
            globalData.CurrentEditingCustomer = utils.DefaultCustomer();
            globalData.CurrentPre_EditingCustomer = null;
            DoShowCustomerSheet(false);
        }

        /// <summary>
        /// Like DoNewCustomer, but it records the current customer as the presenter of the new one
        /// before the sheet opens.
        /// </summary>
        public void DoPresentCustomer()
        {
            globalData.CurrentEditingCustomer = utils.DefaultCustomer();
            globalData.CurrentEditingCustomer.PresentedByCustomerID = globalData.CurrentCustomer.CustomerID;
            globalData.CurrentPre_EditingCustomer = null;
            DoShowCustomerSheet(false);
        }
    }
}
