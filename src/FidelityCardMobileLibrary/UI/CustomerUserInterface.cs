/*
 * Adds the screens and updates a customer-facing app needs to the base UI contract. Each member
 * throws until a platform subclass overrides it.
 */
using System;

using FidelityCardMobileLibrary.API;
using FidelityCardMobileLibrary.Models;


namespace FidelityCardMobileLibrary.UI
{
    public class CustomerUserInterface: BaseUserInterface
    {

        public virtual void UpdateBalance()
        {
            throw new NotImplementedException();

        }

        public virtual void GoBackToLoginScreen()
        {
            throw new NotImplementedException();
        }


        /// <summary>
        /// Takes the customer login result, unlike the same-named UserInterface method, which takes
        /// a LoginResult.
        /// </summary>
        public virtual void StartCustomerActivity(CustomerLoginResult result)
        {
            throw new NotImplementedException();
        }

        public virtual void ShowCustomerSheet()
        {
            throw new NotImplementedException();
        }

        public virtual void ShowWebPageInApp(string url)
        {
            throw new NotImplementedException();
        }

    }

}
