/*
 * Defines the UI operations the shared library can ask of a platform: translation, messages,
 * notifications, navigation, confirmations and the reaction to an unauthorized call. Every virtual
 * member throws NotImplementedException here, so a platform subclass must override whatever the
 * library will call.
 */
using System;

using FidelityCardMobileLibrary.API;


namespace FidelityCardMobileLibrary.UI
{
    public class BaseUserInterface
    {

        //////////////////////
        /// TRANSLATOR
        //////////////////////
        public virtual string Translate(Msg msg)
        {
            throw new NotImplementedException();
        }


        //////////////////////
        /// INFO MSG
        //////////////////////

        public virtual void ShowMessage(string msg, Action onClose = null)
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// Translates first, then shows the text with no close action. It works only once Translate
        /// and ShowMessage(string) are overridden.
        /// </summary>
        public void ShowMessage(Msg msg) => ShowMessage(this.Translate(msg));

        //////////////////////
        /// HANDLE NOTIFICATION
        //////////////////////

        public virtual void ShowNotification(string title, string msg, Action actionOnClose)
        {
            throw new NotImplementedException();
        }


        //////////////////////
        /// NAVIGATE
        //////////////////////


        public virtual void Navigate(string url)
        {
            throw new NotImplementedException();
        }


        public virtual void ConfirmMessage(string msg, Action actionOnConfirm)
        {
            throw new NotImplementedException();
        }


        public virtual void YesNoMessage(string msg, Action actionOnYes)
        {
            throw new NotImplementedException();
        }


        public virtual void TwoChanceConfirmMessage(string msg, string option1, string option2, Action actionOn1, Action actionOn2)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// APIRunner and CommonJobs call this from a pool thread, passing the failed result in
        /// place of the normal callback.
        /// </summary>
        public virtual void UnauthorizedApiCall<T>(T result) 
        {
           throw new NotImplementedException();
        }


    }

}
