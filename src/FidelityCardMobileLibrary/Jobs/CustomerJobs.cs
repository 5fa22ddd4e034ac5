/*
 * Runs the customer-side jobs of the app. Each public method checks or prepares its input, runs
 * one API call off the calling thread (through apiRunner.RunAsync, the CommonJobs helpers or a
 * ThreadPool work item), then updates globalData, saves through accountManager, or hands the
 * result to the UI or a callback. Login stores its result in globalData.CustomerLoginResult, and
 * most other jobs read the customer ID from it, so a login or CheckReLoginAndExec must have filled
 * it first. Store lists are also turned into bracketed JavaScript array text for a web page.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Timers;
using FidelityCardMobileLibrary.API;
using FidelityCardMobileLibrary.Models;
using FidelityCardMobileLibrary.UI;
using Newtonsoft.Json;

namespace FidelityCardMobileLibrary.Jobs
{
    public class CustomerJobs : CommonJobs
    {
        /// <summary>
        /// Shared session state: login result, current rewards, subscriptions, repeat purchases,
        /// stores and position. The jobs below both read it and overwrite its lists.
        /// </summary>
        CustomerGlobalData globalData;
        CustomerUtils utils;
        AccountManager accountManager;

        /// <summary>
        /// ui, apiRunner and apiCalls are fields inherited from CommonJobs; every job in this class
        /// goes through them.
        /// </summary>
        public CustomerJobs(CustomerUserInterface ui, APIRunner apiRunner, APICalls apiCalls, CustomerGlobalData gd, CustomerUtils utils, AccountManager accountManager)
        {
            this.ui = ui;
            this.apiRunner = apiRunner;
            this.apiCalls = apiCalls;
            this.globalData = gd;
            this.utils = utils;
            this.accountManager = accountManager;
        }
        
        /// <summary>
        /// When more than one customer matches the credentials, BussAdminIDNeeded is called, with or
        /// without a failure handler, so the caller can ask for the business.
        /// </summary>
        public void DoCustomerLogin(CustomerAccount account, bool autoLogin, bool noCardDownload, Action<CustomerLoginResult> BussAdminIDNeeded, Action<CustomerLoginResult> onLoginUserPasswordFails = null)
        {
            if (!utils.IsNetworkAvailable())
            {
                ui.ShowMessage(Msg.NoInternetConnection);
                return;
            }

            apiRunner.RunAsync<string, string, int, CustomerLoginResult>((usn, p, bc) => { return apiCalls.CustomerLoginRequest(usn, p, bc); },
                account.Username, account.Password, account.BussinessAdministratorID,
                (result) =>
                {
                    // With several matches nothing is stored and no error branch runs, even if
                    // ErrorMsg is set; what happens next is left to BussAdminIDNeeded.
                    if (result.CustomersFound > 1)
                    {
                        BussAdminIDNeeded(result);
                    }
                    else
                    {
                        // Only an empty ErrorMsg counts as success.
                        if (result.ErrorMsg == "")
                        {
                            accountManager.AutoLogin = autoLogin;
                            // The account is stored before any screen opens. noCardDownload
                            // chooses between opening the customer screen at once and letting
                            // utils load the card first.
                            accountManager.AddNewAccont(account, result);
                            if (noCardDownload)
                            {
                                (ui as CustomerUserInterface).StartCustomerActivity(result);
                            }
                            else
                            {
                                utils.LoadCardAndStartCustomerActivity(result);
                            }
                        }
                        else
                        {
                            // A given failure handler replaces the error message, so nothing is
                            // shown from here in that case.
                            if (onLoginUserPasswordFails != null)
                            {
                                onLoginUserPasswordFails(result);
                            }
                            else
                            {
                                ui.ShowMessage(result.ErrorMsg);
                            }
                        }
                    }
                }, ui.Translate(Msg.AccessInProgress));

        }


                /// <summary>
                /// Logs in again with the stored current account, without asking the user, and
                /// leaves AutoLogin unchanged. Each path shown ends in exactly one call, either
                /// OnLogin or OnFails.
                /// </summary>
                private void DoCustomerReLogin(Action<CustomerLoginResult> OnLogin, Action OnFails)
        {
            if (!utils.IsNetworkAvailable())
            {
                ui.ShowMessage(Msg.NoInternetConnection);
                OnFails();
                return;
            }

            CustomerAccountData account = accountManager.GetCurrentAccount();

            if (account == null)
            {
                OnFails();
                return;
            }

            apiRunner.RunAsync<string, string, int, CustomerLoginResult>((usn, p, bc) => { return apiCalls.CustomerLoginRequest(usn, p, bc); },
                account.Username, account.Password, account.BussinessAdministratorID,
                (result) =>
                {
                    // Unlike DoCustomerLogin, several matches count as a failure here, since
                    // nothing can ask which business to use.
                    if (result.CustomersFound > 1)
                    {
                        OnFails();
                        return;
                    }
                    
                        if (result.ErrorMsg == "")
                        {
                            // The cast requires GetCurrentAccount to return a CustomerAccount; any
                            // other CustomerAccountData type throws InvalidCastException.
                            accountManager.AddNewAccont((CustomerAccount)account, result);
                            OnLogin(result);
                           
                        }
                        else
                        {
                            ui.ShowMessage(result.ErrorMsg);
                            OnFails();
                           
                        }
                    
                }, ui.Translate(Msg.AccessInProgress));

        }



        /// <summary>
        /// On success only the callback receives the result; globalData is not updated here.
        /// </summary>
        public void DoUpdateCustomer(Models.Customer customer, Action<CustomerEditingResult> successCallback)
        {
            apiRunner.RunAsync<Customer, CustomerEditingResult>((cu) => { return apiCalls.UpdateCustomer(cu); },
                customer,
                (result) =>
                {
                    if (result.ErrorMsg == "")
                    {
                        successCallback(result);
                    }
                    else
                    {
                        ui.ShowMessage(result.ErrorMsg);
                    }
                });
        }

        /// <summary>
        /// Navigation only; no account or session data is cleared here.
        /// </summary>
        public void DoLogout()
        {
            (ui as CustomerUserInterface).GoBackToLoginScreen();
        }

        /// <summary>
        /// Holds the most recent delayed page timer, so that a later appearance and OnTimeEvent can
        /// stop it.
        /// </summary>
        System.Timers.Timer timerShowPageUrl = null;

        public void DoActionOnCardAppears()
        {
            // Example: with ShowWebPage set to OnFirstLogin and the AlreadyShowedWebPage bit clear
            // in Flags, this is true; once the bit is set it is false. Always ignores the bit.
            bool showwebpagenow = globalData.CustomerLoginResult.CustomersGroup.ShowWebPage == (int)ShowWebPageMode.Always ||
                (globalData.CustomerLoginResult.CustomersGroup.ShowWebPage == (int)ShowWebPageMode.OnFirstLogin &&
                ((globalData.CustomerLoginResult.Customer.Flags & (int)CustomerFlags.AlreadyShowedWebPage)==0));

            // The network check comes after the mode check, so an offline appearance neither shows
            // the page nor sets the flag, and an OnFirstLogin page is still due next time.
            showwebpagenow = showwebpagenow && utils.IsNetworkAvailable();

            if (globalData.CustomerLoginResult.SuccessMsg != "")
            {
                if (showwebpagenow)
                {
                    // The page opening is passed as the message's callback, not called directly.
                    ui.ShowMessage(globalData.CustomerLoginResult.SuccessMsg, () =>
                    {
                        (ui as CustomerUserInterface).ShowWebPageInApp(globalData.CustomerLoginResult.CustomersGroup.WebPageToshow);
                    });
                }
                else
                {
                    ui.ShowMessage(globalData.CustomerLoginResult.SuccessMsg);
                }
                // Cleared so the message is shown once; a later appearance takes the timer branch
                // instead.
                globalData.CustomerLoginResult.SuccessMsg = "";
            }
            else
            {
                if (showwebpagenow)
                {
                    // Without a message, the page opens after a 2.5 s delay on a timer thread. The
                    // timer is stopped in OnTimeEvent, so it fires once; one still waiting from an
                    // earlier appearance is stopped here, as OnTimeEvent stops only the last one.
                    timerShowPageUrl?.Stop();
                    timerShowPageUrl = new System.Timers.Timer();
                    timerShowPageUrl.Elapsed += new ElapsedEventHandler(OnTimeEvent);
                    timerShowPageUrl.Interval = 2500;
                    timerShowPageUrl.Enabled = true;
                    timerShowPageUrl.Start();
                }
            }
            // The flag is set and saved only when the page is shown. After this, an OnFirstLogin
            // group will not show the page.
            if (showwebpagenow)
            {
                globalData.CustomerLoginResult.Customer.Flags |= (int)CustomerFlags.AlreadyShowedWebPage;
                accountManager.Save();
            }
        }


        /// <summary>
        /// Raised on a thread pool thread by System.Timers.Timer. The page address is read when the
        /// timer fires, not when it was scheduled.
        /// </summary>
        private void OnTimeEvent(System.Object source, ElapsedEventArgs e)
        {
            timerShowPageUrl.Enabled = false;
            timerShowPageUrl.Stop();
            (ui as CustomerUserInterface).ShowWebPageInApp(globalData.CustomerLoginResult.CustomersGroup.WebPageToshow);
        }


        /// <summary>
        /// When LoginPerformed is false, a re-login runs first and its result replaces the session
        /// result. successCallback runs only after that succeeds; a failure logs out instead.
        /// LoginPerformed itself is not set here.
        /// </summary>
        public void CheckReLoginAndExec(Action successCallback)
        {
            if (!globalData.LoginPerformed)
            {
                DoCustomerReLogin((result) =>
                {
                    globalData.CustomerLoginResult = result;
                    successCallback();
                }, () =>
                {
                    DoLogout();
                });
                return;
            }
            successCallback();    
        }

        /// <summary>
        /// Replaces the session reward list with the customer's rewards and refreshes the balance.
        /// The CB variant below does the same through the API's callback form.
        /// </summary>
        public void DoGetCustomerRewards(bool silent)
        {
            DoGetCustomersElems<int, APIElemsResult>(silent, globalData.CustomerLoginResult.Customer.CustomerID,
                (id) => { return apiCalls.GetCustomerRewards(id); },
                (result) =>
                {
                    globalData.CurrentCustomerRewards = result.ToList<Reward>();
                    (ui as CustomerUserInterface).UpdateBalance();
                });
        }

        public void DoGetCustomerRewardsCB(bool silent)
        {
            DoGetCustomersElemsCB<int, APIElemsResult>(silent, globalData.CustomerLoginResult.Customer.CustomerID,
                (id, cb) => { apiCalls.GetCustomerRewardsCB(id,cb); },
                (result) =>
                {
                    globalData.CurrentCustomerRewards = result.ToList<Reward>();
                    (ui as CustomerUserInterface).UpdateBalance();
                });
        }

        

        public void DoGetCustomerSubscriptions(bool silent)
        {
            DoGetCustomersElems<int, APIElemsResult>(silent, globalData.CustomerLoginResult.Customer.CustomerID,
                (id) => { return apiCalls.GetCustomerSubscriptions(id); },
                (result) =>
                {
                    // Replaces the whole list; older entries are not merged.
                    globalData.CurrentCustomerSubscriptions = result.ToList<CustomerSubscription>();
                    (ui as CustomerUserInterface).UpdateBalance();
                });
        }

        public void DoGetCustomerSubscriptionsCB(bool silent)
        {
            DoGetCustomersElemsCB<int, APIElemsResult>(silent, globalData.CustomerLoginResult.Customer.CustomerID,
                (id, cb) => { apiCalls.GetCustomerSubscriptionsCB(id, cb); },
                (result) =>
                {
                    globalData.CurrentCustomerSubscriptions = result.ToList<CustomerSubscription>();
                    (ui as CustomerUserInterface).UpdateBalance();
                });
        }

        public void DoGetCustomerRepeatPurchases(bool silent)
        {
            DoGetCustomersElems<int, APIElemsResult>(silent, globalData.CustomerLoginResult.Customer.CustomerID,
                (id) => { return apiCalls.GetCustomerRepeatPurchases(id); },
                (result) =>
                {
                    globalData.CurrentCustomerRepeatPurchases = result.ToList<CustomerRepeatPurchas>();
                    (ui as CustomerUserInterface).UpdateBalance();
                });
        }

        public void DoGetCustomerRepeatPurchasesCB(bool silent)
        {
            DoGetCustomersElemsCB<int, APIElemsResult>(silent, globalData.CustomerLoginResult.Customer.CustomerID,
                (id, cb) => { apiCalls.GetCustomerRepeatPurchasesCB(id,cb); },
                (result) =>
                {
                    globalData.CurrentCustomerRepeatPurchases = result.ToList<CustomerRepeatPurchas>();
                    (ui as CustomerUserInterface).UpdateBalance();
                });
        }

        /// <summary>
        /// The model carries the reward and the two flags; the customer ID goes as a separate
        /// argument.
        /// </summary>
        public void DoRetire_Book_Reward(int rewardID, bool retire, bool onlyPoints)
        {
            Retire_BookRewardModel model = new Retire_BookRewardModel();
            model.OnlyPoints = onlyPoints;
            model.RewardID = rewardID;
            model.Retire = retire;
            apiRunner.RunAsync<int, Retire_BookRewardModel, Retire_BookRewardResult>(
                (id, m) => { return apiCalls.Retire_BookReward(id, m); },
                globalData.CustomerLoginResult.Customer.CustomerID, model, (result) =>
                {
                    if (result.ErrorMsg == "")
                    {
                        // The customer returned by the server replaces the session customer, so
                        // later reads see the values after the operation.
                        globalData.CustomerLoginResult.Customer = result.Customer;
                        ui.ShowMessage(result.SuccessMsg);
                    }
                    else
                    {
                        ui.ShowMessage(result.ErrorMsg);
                    }
                });
        }

        /// <summary>
        /// Progress is closed right after the request and before the Unauthorized check, so it is
        /// hidden on every path. GetDone runs on the pool thread and is skipped for Unauthorized
        /// replies.
        /// </summary>
        public void DoGetCustomerMoviments(PeriodFilterModel filter, bool silent, Action<APIElemsResult> GetDone)
        {
            if (!silent)
            {
                apiRunner.ShowProgress("");
            }

            ThreadPool.QueueUserWorkItem((state) =>
            {
                APIElemsResult result = apiCalls.CustomerMoviments(globalData.CustomerLoginResult.Customer.CustomerID, filter);
                if (!silent)
                {
                    apiRunner.CancelProgress();
                }

                if (result.HttpStatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    ui.UnauthorizedApiCall<APIElemsResult>(result);
                    return;
                }

                GetDone(result);
            });

        }

        /// <summary>
        /// Fetches the business rewards list, which needs no customer ID, and passes the result
        /// through unchanged.
        /// </summary>
        public void DoGetRewards(bool silent, Action<APIElemsResult> GetDone)
        {

            DoGetBAElems<APIElemsResult>(silent, 
                () => { return apiCalls.GetRewards(); },
                (result) =>
                {
                    GetDone(result);
                }
                
                );

        }

        public void DoGetStores(bool silent, string filter, Action<APIElemsResult> GetDone)
        {
            if (!silent)
            {
                apiRunner.ShowProgress("");
            }
            ThreadPool.QueueUserWorkItem((state) =>
            {
                // The free text is wrapped in the StoreFilter model that GetStores takes.
                StoreFilter f = new StoreFilter();
                f.TextFilter = filter;
                APIElemsResult result = apiCalls.GetStores(f);
                if (!silent)
                {
                    apiRunner.CancelProgress();
                }

                if (result.HttpStatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    ui.UnauthorizedApiCall<APIElemsResult>(result);
                    return;
                }

                GetDone(result);
            });
        }

        public void DoCustomerChangePassword(string oldPassword, string newPassword, string confPassword, Action OnChanged)
        {
            // The confirmation is checked locally, so a mismatch sends no request. Progress is
            // shown whatever the case, as there is no silent option.
            if (confPassword != newPassword)
            {
                ui.ShowMessage(Msg.PassworDoesntMatch);
                return;
            }
            apiRunner.ShowProgress("");

            ThreadPool.QueueUserWorkItem((state) =>
            {
                ChangeCustomerPasswordModel m = new ChangeCustomerPasswordModel()
                {
                    AspNetUsername = globalData.CustomerLoginResult.AspNetUserName,
                    OldPassword = oldPassword,
                    NewPassword = newPassword
                };

                CustomerChangePasswordResult result = apiCalls.CustomerChangePassword(globalData.CustomerLoginResult.Customer.CustomerID, m);
                apiRunner.CancelProgress();

                if (result.HttpStatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    ui.UnauthorizedApiCall<CustomerChangePasswordResult>(result);
                    return;
                }

                if (result.ErrorMsg == "")
                {
                    OnChanged();
                }
                else
                {
                    ui.ShowMessage(result.ErrorMsg);
                }
            });


        }

        public void DoDownloadCatalogueImages()
        {
            foreach (Reward item in globalData.CurrentCatalogue)
            {
                int iid = item.Product.ImageID;
                // Items whose ImageID is 0 or negative are skipped.
                if (iid > 0)
                {
                    utils.DoDownloadImageID(iid,true);
                }
            }
        }

        public void UpdateStoresDistance()
        {
            // Does nothing when either the stores or the position is missing. Stores without
            // coordinates keep whatever Distance they had before.
            if (globalData.CurrentStores != null && globalData.CurrentGeoPosition != null)
            {
                foreach (Store store in globalData.CurrentStores)
                {
                    if (store.Latitude.HasValue && store.Longitude.HasValue)
                    {
                        store.Distance = Geo.Distance(store.Latitude.Value,store.Longitude.Value,globalData.CurrentGeoPosition.Latitude,globalData.CurrentGeoPosition.Longitude,'K');
                    }
                }
            }
        }


        /// <summary>
        /// Requires CurrentStores to be non-null. Output example:
        /// "['A',45.46,9.19],['B',45.07,7.69]". Stores without coordinates are left out, and the
        /// result is empty when none have them.
        /// </summary>
        public string GetStoresWebParameters()
        {
            StringBuilder sb = new StringBuilder();
            foreach (Store store in globalData.CurrentStores)
            {
                if (store.Latitude.HasValue && store.Longitude.HasValue)
                {
                    if (sb.Length > 0)
                    {
                        sb.Append(",");
                    }
                    // ToString follows the current culture, so a comma decimal separator becomes a
                    // dot; "45,46" turns into 45.46, which is valid in JavaScript.
                    sb.AppendFormat("[{0},{1},{2}]",JsString(store.StoreName),
                        store.Latitude.Value.ToString().Replace(',','.'),store.Longitude.Value.ToString().Replace(',','.'));
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Same format as one entry of GetStoresWebParameters, with no separator. Both coordinates
        /// must have values, because .Value throws InvalidOperationException on an empty nullable.
        /// </summary>
        public string GetSingleStoreWebParameters(Store st)
        {
            StringBuilder sb = new StringBuilder();
                sb.AppendFormat("[{0},{1},{2}]", JsString(st.StoreName),st.Latitude.Value.ToString().Replace(',', '.'), st.Longitude.Value.ToString().Replace(',', '.'));
 
            
            
             return sb.ToString();
        }

        private static string JsString(string value)
        {
            // Produces a single-quoted JavaScript string literal. Quotes and HTML-sensitive
            // characters are escaped, so a store name cannot end the literal or the surrounding
            // markup.
            return JsonConvert.ToString(value, '\'', StringEscapeHandling.EscapeHtml);
        }
    }
}
