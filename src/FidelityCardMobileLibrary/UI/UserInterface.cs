/*
 * Extends the base UI contract with screens for login, customer sheet, account and configuration
 * info, plus refresh hooks for customer, reward, subscription and repeat-purchase views. Every
 * member throws NotImplementedException until a platform subclass overrides it.
 */
using FidelityCardMobileLibrary.API;
using FidelityCardMobileLibrary.Models;
using System;
using System.Collections.Generic;

namespace FidelityCardMobileLibrary.UI
{
    public class UserInterface: BaseUserInterface
    {

        /// <summary>
        /// Declared separately here and in CustomerUserInterface, so code holding only a
        /// BaseUserInterface cannot call it.
        /// </summary>
        public virtual void GoBackToLoginScreen()
        {
            throw new NotImplementedException();
        }


        public virtual void StartCustomerActivity(LoginResult result)
        {
            throw new NotImplementedException();
        }


        /// <summary>
        /// This hook and the other Update methods take no arguments, so an override must get the
        /// data it shows from elsewhere.
        /// </summary>
        public virtual void UpdateCustomer()
        {
            throw new NotImplementedException();
        }

        public virtual void CustomerFound()
        {
            throw new NotImplementedException();

        }

        public virtual void UpdateRewards()
        {
            throw new NotImplementedException();
        }


        public virtual void UpdateSubscriptions()
        {
            throw new NotImplementedException();
        }


        public virtual void UpdateRepeatPurchases()
        {
            throw new NotImplementedException();
        }




        /// <summary>
        /// Receives the subscriptions as a list; how they are shown is left to the override.
        /// </summary>
        public virtual void AddCustomerSubscription(List<Subscription> listSub)
        {
            throw new NotImplementedException();
        }
        public virtual void AddCustomerRepeatPurchas(List<RepeatPurchas>listRep)
        {
            throw new NotImplementedException();
        }



        public virtual void ShowCustomerSheet()
        {
            throw new NotImplementedException();
        }

        public virtual void ShowAccountInfoScreen(AccountInfoResult info)
        {
            throw new NotImplementedException();
        }

        public virtual void ShowConfigurationInfoScreen()
        {
            throw new NotImplementedException();
        }

    }

}
