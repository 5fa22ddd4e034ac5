/*
 * Runs a blocking call on the thread pool and routes its result to the UI layer. RunAsync shows
 * progress on the calling thread, queues the work, cancels progress once the call returns, and
 * then does one of two things. On HTTP 401 it hands the result to ui.UnauthorizedApiCall;
 * otherwise it passes the result to CallCallBack. ShowProgress, CancelProgress and CallCallBack
 * throw in this class, so a subclass must override them before RunAsync can work.
 */
using System;

using FidelityCardMobileLibrary.Models;
using FidelityCardMobileLibrary.UI;

namespace FidelityCardMobileLibrary.API
{
    public class APIRunner
    {
        /// <summary>
        /// Receives unauthorized results. It must be set, through the one-argument constructor or
        /// directly, before a 401 result arrives.
        /// </summary>
        public BaseUserInterface ui;

        public APIRunner() { }
        public APIRunner(BaseUserInterface ui) { 
            this.ui = ui;
        }
        public virtual  void CancelProgress()
        {
            throw new NotImplementedException();
        }

        public virtual  void ShowProgress(string title = "")
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Subclasses decide how the callback runs and on which thread. RunAsync calls this from a
        /// pool thread.
        /// </summary>
        public virtual void CallCallBack<T>(Action<T> callback, T result)
        {
            throw new NotImplementedException();
        }

        public void RunAsync<T1, TResult>(Func<T1, TResult> methodToRunAsync, T1 arg1, Action<TResult> callback, string progressTitle = "")
        {
            ShowProgress(progressTitle);

            System.Threading.ThreadPool.QueueUserWorkItem(_ => {

                var result = methodToRunAsync(arg1);

                CancelProgress();

                // The result must be a non-null CommonAPIResult for this check. On 401 the
                // callback is skipped entirely.
                if ((result as CommonAPIResult).HttpStatusCode == System.Net.HttpStatusCode.Unauthorized)
                    ui.UnauthorizedApiCall<TResult>(result);
                else
                    CallCallBack(callback, result);


            });
        }

        /// <summary>
        /// Same flow as the one-argument overload, with two arguments passed through.
        /// </summary>
        public void RunAsync<T1, T2, TResult>(Func<T1,T2, TResult> methodToRunAsync, T1 arg1, T2 arg2, Action<TResult> callback, string progressTitle = "")
        {
            ShowProgress(progressTitle);

            System.Threading.ThreadPool.QueueUserWorkItem(_ => {

                var result = methodToRunAsync(arg1, arg2);

                CancelProgress();

                if ((result as CommonAPIResult).HttpStatusCode == System.Net.HttpStatusCode.Unauthorized)
                    ui.UnauthorizedApiCall<TResult>(result);
                else
                    CallCallBack(callback, result);

            });
        }

        public void RunAsync<T1, T2, T3, TResult>(Func<T1, T2, T3, TResult> methodToRunAsync, T1 arg1, T2 arg2, T3 arg3, Action<TResult> callback, string progressTitle = "")
        {
            ShowProgress(progressTitle);

            System.Threading.ThreadPool.QueueUserWorkItem(_ => {

                var result = methodToRunAsync(arg1, arg2, arg3);

                CancelProgress();

                if ((result as CommonAPIResult).HttpStatusCode == System.Net.HttpStatusCode.Unauthorized)
                    ui.UnauthorizedApiCall<TResult>(result);
                else
                    CallCallBack(callback, result);

            });
        }




    }
}
