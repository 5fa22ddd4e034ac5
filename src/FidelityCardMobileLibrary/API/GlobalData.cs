/*
 * Holds in-memory session state for two kinds of app user. GlobalData keeps the account IDs read
 * by Utils plus the customer being viewed or edited. CustomerGlobalData keeps a customer's login
 * result and the lists loaded for them. Each Init resets its own session, and the white-label and
 * login properties are computed on every read.
 */
using FidelityCardMobileLibrary.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;



namespace FidelityCardMobileLibrary.API
{
    public class GlobalData
    {
        private Utils utils;

        /// <summary>
        /// Filled from stored account info by Init and from the result of a login; zero until then.
        /// </summary>
        public int BussinesAdministratorID = 0;
        public int ResellerID = 0;
        public int Flags = 0;
        /// <summary>
        /// Init does not fill this field, so it stays zero unless it is set elsewhere.
        /// </summary>
        public int CurrentFCPOSVersionCode = 0;

        public GlobalData(Utils utils)
        {
            this.utils = utils;
        }


        public Customer CurrentCustomer { get; set; }
        public CustomersGroup CurrentCustomerCustomersGroup { get; set; }

        public List<Reward> CurrentCustomerRewards { get; set; }

        public List<CustomerSubscription> CurrentCustomerSubscriptions { get; set; }

        public List<CustomerRepeatPurchas> CurrentCustomerRepeatPurchases { get; set; }



        public List<CustomersGroup> CurrentCustomersGroups { get; set; }


        public Customer CurrentEditingCustomer { get; set; }

        public Customer CurrentPre_EditingCustomer { get; set; }


        public LoginResult LoginResult { get; set; }


        public bool IsWhiteLabel
        {
            get
            {
                // Bit value 2 of Flags marks white label even with no reseller. With ResellerID 0,
                // Flags 6 gives true and Flags 5 gives false.
                return ResellerID > 0 || (Flags & 2) != 0;
            }
        }


        /// <summary>
        /// Clears only the current customer, its rewards, the group list and both editing copies.
        /// Subscriptions, repeat purchases, the customer's group and LoginResult keep their values.
        /// </summary>
        public void Init()
        {
            CurrentCustomer = null;
            CurrentCustomerRewards = null;
            CurrentCustomersGroups = null;
            CurrentPre_EditingCustomer = null;
            CurrentEditingCustomer = null;


            // Overwrites the three account fields in place through ref parameters.
            utils.GetAccountInfos(ref BussinesAdministratorID, ref ResellerID, ref Flags);

        }


    }

    public class GeoPosition
    {

        public double Latitude;
        public double Longitude;

        public GeoPosition(double lat,double lng)
        {
            Latitude = lat;
            Longitude = lng;
        }

    }


    public class CustomerGlobalData
    {
        private CustomerUtils utils;


        public CustomerLoginResult CustomerLoginResult { get; set; }

        public List<Reward> CurrentCustomerRewards { get; set; }

        public List<Reward> CurrentCatalogue { get; set; }

        public List<Store> CurrentStores { get; set; }

        public List<CustomerSubscription> CurrentCustomerSubscriptions { get; set; }

        public List<CustomerRepeatPurchas> CurrentCustomerRepeatPurchases { get; set; }


        public GeoPosition CurrentGeoPosition { get; set; }

        public CustomerGlobalData(CustomerUtils utils)
        {
            this.utils = utils;
            this.CurrentGeoPosition = null;
        }



        public bool IsWhiteLabel {
            get
            {
                // A reseller ID above zero or bit value 2 of BAFlags makes this true. With no
                // login result it is false.
                return CustomerLoginResult != null &&  ( CustomerLoginResult.BAResellerID > 0 ||  (CustomerLoginResult.BAFlags & 2 ) != 0) ;
            }
        }

        public bool IsActiveACircuit
        {
            get
            {
                // Only the flag bit counts here, so a reseller with BAFlags 0 is white label but
                // not an active circuit.
                return CustomerLoginResult != null && (CustomerLoginResult.BAFlags & 2) != 0;
            }
        }

        public bool LoginPerformed {
            // False before CustomerLoginResult is set, for example right after Init.
            get { return CustomerLoginResult != null && CustomerLoginResult.Token != "";  } 
        }




        /// <summary>
        /// Clears the login result, so all three computed properties read false afterwards.
        /// CurrentGeoPosition is left as it is.
        /// </summary>
        public void Init()
        {
            CustomerLoginResult = null;

            CurrentCustomerRewards = null;
            CurrentCustomerSubscriptions = null;
            CurrentCustomerRepeatPurchases = null;

            CurrentCatalogue = null;

            CurrentStores = null;
        }

    }

}
