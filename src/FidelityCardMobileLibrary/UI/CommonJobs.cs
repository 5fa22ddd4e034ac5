/*
 * Loads data from the API with optional progress display and shared error handling. Each method
 * shows progress unless silent, runs the call, dismisses progress, then either calls
 * successCallback or reports the error. The first two methods run the call on the thread pool,
 * while the CB variant relies on the call itself to deliver its result. The ui and apiRunner
 * fields must be set before any method runs.
 */
using System;
using System.Threading;
using FidelityCardMobileLibrary.API;
using FidelityCardMobileLibrary.Models;


namespace FidelityCardMobileLibrary.UI
{
    public class CommonJobs
    {
        public  BaseUserInterface ui;
        public APIRunner apiRunner;
        public APICalls apiCalls;

        public void DoGetBAElems<TResult>(bool silent, Func<TResult> apiToRun,  Action<TResult> successCallback)
        {

            if (!silent)
                apiRunner.ShowProgress("Caricamento in corso...");

            ThreadPool.QueueUserWorkItem(_ => {

                var res = apiToRun();
                if (!silent)
                    apiRunner.CancelProgress();

                // Success is decided by ErrorMsg alone. A result whose ErrorMsg is empty goes to
                // successCallback even if its status is 401.
                if ((res as CommonAPIResult).ErrorMsg == "")
                    successCallback(res);
                else
                {
                    // A 401 reaches UnauthorizedApiCall even in silent mode. Other errors are
                    // shown only when not silent; in silent mode they are dropped.
                    if ((res as CommonAPIResult).HttpStatusCode == System.Net.HttpStatusCode.Unauthorized)
                        ui.UnauthorizedApiCall<TResult>(res);
                    else if (!silent) ui.ShowMessage((res as CommonAPIResult).ErrorMsg);
                    return;
                }


            });

        }

        /// <summary>
        /// Works like DoGetBAElems, but passes id to apiToRun.
        /// </summary>
        public void DoGetCustomersElems<T,TResult>(bool silent, int id, Func<int,TResult> apiToRun,  Action<TResult> successCallback)
        {

            if (!silent)
                apiRunner.ShowProgress("Caricamento in corso...");

            ThreadPool.QueueUserWorkItem(_ => {

                var res = apiToRun(id);
                if (!silent)
                    apiRunner.CancelProgress();

                if ((res as CommonAPIResult).ErrorMsg == "")
                    successCallback(res);
                else
                {
                    if ((res as CommonAPIResult).HttpStatusCode == System.Net.HttpStatusCode.Unauthorized)
                        ui.UnauthorizedApiCall<TResult>(res);
                    else if (!silent) ui.ShowMessage((res as CommonAPIResult).ErrorMsg);
                    return;
                }


            });

        }

        public void DoGetCustomersElemsCB<T, TResult>(bool silent, int id, Action<int, Action<TResult>> apiToRun, Action<TResult> successCallback)
        {

            if (!silent)
                apiRunner.ShowProgress("Caricamento in corso...");

            // No thread is queued here. The handler runs on whichever thread apiToRun invokes the
            // callback from.
            apiToRun(id, (res) => {
                if (!silent)
                    apiRunner.CancelProgress();

                if ((res as CommonAPIResult).ErrorMsg == "")
                    successCallback(res);
                else
                {
                    if ((res as CommonAPIResult).HttpStatusCode == System.Net.HttpStatusCode.Unauthorized)
                        ui.UnauthorizedApiCall<TResult>(res);
                    else if (!silent) ui.ShowMessage((res as CommonAPIResult).ErrorMsg);
                    return;
                }

            });

        }

    }
}
