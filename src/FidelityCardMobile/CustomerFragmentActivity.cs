/*
 * The main customer screen: an activity with five action bar tabs, each backed by a fragment that
 * is created on its first selection and then cached in the static TabList, so later selections and
 * the Update methods reuse the same instance. The options menu holds a search field and a barcode
 * scan button, and both pass a code to FCApp.Jobs.GoToCustomer with SearchCustomer as the
 * callback. SearchCustomer opens a dialog that searches as the user types and hands the chosen
 * customer to FCApp.Jobs.SelectCustomer. FCApp.FCData.CurrentCustomer is the shared state:
 * UpdateStutus and UpdateTabs read it to choose between the status bar and the tab pager and to
 * enable menu items, and OnDestroy clears it. The remaining classes are list adapters for customer
 * groups, customers and stores, plus a dialog for picking a store.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V4.View;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Text;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using FidelityCardMobile.PlatformSpecific;
using FidelityCardMobileLibrary.Models;
using ZXing;
using ZXing.Mobile;
using ZXing.Net.Mobile.Android;
using static Android.Views.ViewGroup;
using ActionBar = Android.Support.V7.App.ActionBar;

namespace FidelityCardMobile
{
    /// <summary>
    /// Portrait only, and AdjustPan makes the keyboard pan the window instead of resizing it; this
    /// activity is not the launcher.
    /// </summary>
    [Activity(Label = "Fidelity Card POS", MainLauncher = false, Icon = "@drawable/icon", ScreenOrientation = ScreenOrientation.Portrait, WindowSoftInputMode = SoftInput.AdjustPan, Theme = "@style/Theme.Fidelity")]
    public class CustomerFragmentActivity : AppCompatActivity, ActionBar.ITabListener
    {
        /// <summary>
        /// Gestione di una tab: 
        /// * il fragment relativo
        /// * il tag univoco
        /// * il nome
        /// </summary>
        static readonly Tab[] TabList = new Tab[]
        {
            new Tab ("PointsTab", "Punti"),
            new Tab ("CreditTab", "Credito"),
            new Tab ("SubscriptionsTab", "Abbonamenti"),
            new Tab ("RepeatPurchasesTab", "Acquisti Ripetuti"),
            new Tab ("DiscountsTab", "Sconti"),

        };
        /// <summary>
        /// Backgrounds are indexed by tab position, so their order must match TabList. Both arrays
        /// are static, so the fragments cached in TabList outlive any single activity instance for
        /// the life of the process.
        /// </summary>
        static int[] TABS_BACKGROUND = new int[] { Resource.Drawable.TabPoints, Resource.Drawable.TabCredit, Resource.Drawable.TabSubscriptions, Resource.Drawable.TabRepeatPurchases, Resource.Drawable.TabDiscount };

        /// <summary>
        /// These menu fields stay null until OnCreateOptionsMenu runs; CustomerFound and
        /// UpdateStutus check for that before touching them.
        /// </summary>
        private IMenuItem miSearch;
        private IMenuItem miEditCustomer;
        private IMenuItem muAddCustomer;
        private IMenuItem muPresentCustomer;
        private EditText editSearch;

        /// <summary>
        /// Set once the update prompt has been shown, so CheckForUpdate asks at most once per
        /// activity instance, even though it runs on every resume.
        /// </summary>
        private bool updateNotified = false;



        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SupportActionBar.SetHomeButtonEnabled(false);

            SetContentView(Resource.Layout.CustomerFragmentActivity);

            // Set the ActionBar to Tabbed mode
            SupportActionBar.NavigationMode = ActionBar.NavigationModeTabs;

            // Create each of the tabs and add them to the ActionBar
            for (int i = 0; i < 5; i++)
            {
                // For each tab, set the text, listen for tab events, and add it to the ActionBar
                var tab = SupportActionBar.NewTab();

                // The visible label is the first child of the custom RelativeLayout, which is
                // assumed to be a TextView, so the name is written there as well as on the tab.
                tab.SetText(TabList[i].Name);
                tab.SetTabListener(this);
                // OnTabUnselected reads this tag back, while OnTabSelected looks tags up in
                // TabList by position; both rely on tabs being added in TabList order.
                tab.SetTag(TabList[i].Tag);
                tab.SetCustomView(Resource.Layout.TabActionBarItem);
                ((TextView)((RelativeLayout)tab.CustomView).GetChildAt(0)).Text = TabList[i].Name;

                SupportActionBar.AddTab(tab);
            }

            // Registers this instance with FCApp so code elsewhere can reach the activity;
            // OnRestart registers it again.
            FCApp.SetFragmentActivity(this);
            UpdateStutus();

            // Se viene passato un cliente sul crea
            if (FCApp.FCData.CurrentCustomer != null)
            {
                // The menu does not exist yet here, so CustomerFound only refreshes the title, the
                // layout visibility and the tabs.
                CustomerFound();
            }
            else
            {
                UpdateStutus();
            }

            // The scanner must be initialised before the scan button creates a
            // MobileBarcodeScanner.
            MobileBarcodeScanner.Initialize(Application);

            if (FCApp.FCData.CurrentCustomer == null)
            {
                // With no current customer, a lookup starts with a fixed code and no callback.
                FCApp.Jobs.GoToCustomer("12345678", null);
            }



        }


        protected override void OnResume()
        {
            // Va fatto prima del resume altrimenti l'AlertBox non viene visualizzata
            CheckForUpdate();
            // CheckForUpdate returns at once after its first prompt, because updateNotified stays
            // true.
            base.OnResume();

        }


        protected override void OnResumeFragments()
        {
            base.OnResumeFragments();
        }


        protected override void OnPause()
        {
            base.OnPause();
        }


        protected override void OnStop()
        {
            base.OnStop();
        }

        protected override void OnRestart()
        {
            base.OnRestart();
            // Points FCApp back at this instance when it comes back from being stopped.
            FCApp.SetFragmentActivity(this);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Clearing the shared customer means a new instance starts without one, unless a
            // customer is set before it is created.
            FCApp.FCData.CurrentCustomer = null;
        }


        /// <summary>
        /// Empties and collapses the search field only if the menu has been built, then refreshes
        /// the title, the layout and every cached tab from the current customer.
        /// </summary>
        public void CustomerFound()
        {
            // Called from OnCreate when a customer is already set, before the options menu
            // and its search field exist.
            if (miSearch != null)
            {
                editSearch.Text = "";
                miSearch.CollapseActionView();
            }
            UpdateStutus();
            UpdateTabs();
        }

        public void UpdateRewards()
        {

            // Index 0 is the points tab. The fragment is null until that tab has been selected
            // once, and in that case the call does nothing.
            FragmentPointsTab tab_1_fragment = (FragmentPointsTab)TabList[0].fragment;
            if (tab_1_fragment != null)
                tab_1_fragment.UpdateRewardsCount();

        }
        public void UpdateSubscriptions()
        {

            // Index 2 is the subscriptions tab; the call does nothing until that tab has been
            // opened once.
            FragmentSubscriptionsTab tab_1_fragment = (FragmentSubscriptionsTab)TabList[2].fragment;
            if (tab_1_fragment != null)
                tab_1_fragment.UpdateTab();

        }
        public void AddCustomerSubscription(System.Collections.Generic.List<Subscription> listSub)
        {
            // The subscriptions are dropped if the subscriptions tab has never been opened.
            FragmentSubscriptionsTab tab_1_fragment = (FragmentSubscriptionsTab)TabList[2].fragment;
            if (tab_1_fragment != null)
                tab_1_fragment.AddCustomerSubscription(listSub);

        }


        public void UpdateRepeatPurchases()
        {

            // Index 3 is the repeat-purchases tab; the call does nothing while its fragment is not
            // cached.
            FragmentRepeatPurchasesTab tab_1_fragment = (FragmentRepeatPurchasesTab)TabList[3].fragment;
            if (tab_1_fragment != null)
                tab_1_fragment.UpdateTab();

        }
        public void AddCustomerRepeatPurchas(System.Collections.Generic.List<RepeatPurchas> listRep)
        {
            // The list is dropped if the repeat-purchases tab has never been opened.
            FragmentRepeatPurchasesTab tab_1_fragment = (FragmentRepeatPurchasesTab)TabList[3].fragment;
            if (tab_1_fragment != null)
                tab_1_fragment.AddCustomerRepeatPurchas(listRep);

        }


        public void UpdateTabs()
        {
            // Nothing is refreshed without a current customer. Tabs never opened, and fragments no
            // longer attached (Activity null), are skipped. Each cached fragment is cast to
            // FragmentTab.
            if (FCApp.FCData.CurrentCustomer != null)
            {
                for (int i = 0; i < TabList.Length; i++)
                {
                    Android.Support.V4.App.Fragment fr = TabList[i].fragment;
                    if (fr != null)
                    {
                        FragmentTab ft = (FragmentTab)fr;
                        if (ft.Activity != null)
                        {
                            ft.UpdateTab();
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Passa alla prima tab
        /// </summary>
        public void GoToFirstTab()
        {
            // Selecting tab 0 runs OnTabSelected, which puts the points fragment into the pager.
            SupportActionBar.SelectTab(SupportActionBar.GetTabAt(0));
        }


        public override bool OnOptionsItemSelected(IMenuItem item)
        {

            switch (item.ItemId)
            {
                case Resource.Id.action_search:
                    // Search always switches to the first tab, then looks up the field in the
                    // action view again before focusing it and opening the keyboard.
                    GoToFirstTab();
                    View v = miSearch.ActionView;
                    editSearch = (EditText)v.FindViewById(Resource.Id.searchSrc_text);
                    editSearch.RequestFocus();
                    this.ShowSoftKeyboard();
                    break;
                case Resource.Id.action_edit_customer:
                    FCApp.Jobs.DoEditCurrentCustomer();
                    break;

                case Resource.Id.action_add_customer:
                    FCApp.Jobs.DoNewCustomer();

                    break;
                case Resource.Id.action_present_customer:
                    FCApp.Jobs.DoPresentCustomer();
                    break;
                case Resource.Id.action_account_info:
                    FCApp.Jobs.DoShowAccountInfo();
                    break;
                case Resource.Id.action_configuration:
                    FCApp.UI.ShowConfigurationInfoScreen();
                    break;

                case Resource.Id.action_logout:
                    FCApp.Jobs.DoLogout();
                    break;
            }

            // Every item falls through to the base implementation, and its result is returned.
            return base.OnOptionsItemSelected(item);
        }



        public override bool OnPrepareOptionsMenu(IMenu menu)
        {
            IMenuItem item = menu.FindItem(Resource.Id.action_search);
            View searchView = MenuItemCompat.GetActionView(item);
            // Returning true keeps the menu shown.
            return true;
        }


        public override bool OnCreateOptionsMenu(IMenu menu)
        {

            MenuInflater.Inflate(Resource.Menu.custom_fragment_menu, menu);

            // SEARCH

            miSearch = menu.FindItem(Resource.Id.action_search);
            View searchItem = MenuItemCompat.GetActionView(miSearch);
            View v = miSearch.ActionView;

            var searchChildren1 = (v as ViewGroup).GetChildAt(0);
            var searchChildren2 = (v as ViewGroup).GetChildAt(1);

            // With the Search IME option, the keyboard's action key raises EditorAction with
            // ImeAction.Search, which the handler below acts on.
            editSearch = (EditText)v.FindViewById(Resource.Id.searchSrc_text);
            editSearch.ImeOptions = Android.Views.InputMethods.ImeAction.Search;
            editSearch.Focusable = true;
            editSearch.RequestFocus();

            miEditCustomer = menu.FindItem(Resource.Id.action_edit_customer);
            muPresentCustomer = menu.FindItem(Resource.Id.action_present_customer);
            muAddCustomer = menu.FindItem(Resource.Id.action_add_customer);

            var configurationMenu = menu.FindItem(Resource.Id.action_configuration);
            // The configuration entry is hidden in white-label mode and shown otherwise.
            if (FCApp.FCData.IsWhiteLabel)
            {
                configurationMenu.SetVisible(false);
            }
            else
            {
                configurationMenu.SetVisible(true);
            }

            Button btnClearSearch = (Button)v.FindViewById(Resource.Id.search_close);
            ImageButton btnScanBarCode = (ImageButton)v.FindViewById(Resource.Id.btn_Scan);

            // Clearing empties the text and collapses the search view.
            btnClearSearch.Click += (sender, e) =>
            {
                editSearch.Text = "";
                miSearch.CollapseActionView();
            };

            // Each tap builds a new scanner with a custom overlay whose button toggles the torch.
            // A null result is ignored.
            btnScanBarCode.Click += async (sender, e) =>
            {
                MobileBarcodeScanner scanner = new MobileBarcodeScanner();
                View zxingOverlay = LayoutInflater.FromContext(this).Inflate(Resource.Layout.zxing_overlay, null);
                Button flashButton = zxingOverlay.FindViewById<Button>(Resource.Id.flash_button);

                flashButton.Click += delegate
                      {
                          scanner.ToggleTorch();
                      };
                scanner.CustomOverlay = zxingOverlay;
                scanner.UseCustomOverlay = true;


                ZXing.Result result = await scanner.Scan();
                if (result != null)
                {
                    // A scanned code takes the same path as typed text: GoToCustomer with
                    // SearchCustomer as the callback, then the keyboard is hidden.
                    FCApp.Jobs.GoToCustomer(result.Text, () => SearchCustomer());
                    this.HideSoftKeyboard();
                }
            };


            editSearch.EditorAction += (object sender, TextView.EditorActionEventArgs args) =>
            {
                if (args.ActionId == Android.Views.InputMethods.ImeAction.Search)
                {
                    // Only the Search action starts a lookup, and marking it handled stops the
                    // default processing of the key.
                    FCApp.Jobs.GoToCustomer(editSearch.Text, () => SearchCustomer());
                    args.Handled = true;
                    this.HideSoftKeyboard();
                }


            };

            // Edit and present start disabled; UpdateStutus turns them on once a customer is set
            // and it runs after this point.
            miEditCustomer.SetEnabled(false);
            muPresentCustomer.SetEnabled(false);
            return true;
        }

        /// <summary>
        /// Compares the installed VersionCode with CurrentFCPOSVersionCode from FCData. For
        /// example, installed 12 and available 13 shows a yes/no prompt whose yes opens the
        /// download page, while equal or lower values do nothing.
        /// </summary>
        private void CheckForUpdate()
        {
            if (updateNotified == true)
                return;

            PackageInfo info = Application.Context.PackageManager.GetPackageInfo(Application.Context.PackageName, 0);
            int currentVersion = info.VersionCode;

            if (FCApp.FCData.CurrentFCPOSVersionCode > currentVersion)
            {
                updateNotified = true;
                FCApp.UI.YesNoMessage("E' disponibile una nuova versione di quest'app. Consultare la pagina per il download?", () =>
                {
                    FCApp.UI.Navigate("https://fidelitycard.example/it/software/Download_FCPOS");
                });

            }


        }

        public void SearchCustomer()
        {
            // Opens the search dialog under a fixed tag; the customer picked there goes to
            // FCApp.Jobs.SelectCustomer.
            Android.Support.V4.App.FragmentTransaction fragTransaction = SupportFragmentManager.BeginTransaction();
            var dialogFragment = new FragmentSearchCustomer(customerFound =>
            {
                FCApp.Jobs.SelectCustomer(customerFound);
            });


            dialogFragment.Show(fragTransaction, "dialog_fragment_search_customer");

        }

        ///Aggiorna la status bar con il nome del cliente
        public void UpdateStutus()
        {
            // Views are looked up on every call, so the method works whenever the content view is
            // set.
            var textView = this.FindViewById<TextView>(Resource.Id.textViewStatusBar);
            LinearLayout llStatusBar = this.FindViewById<LinearLayout>(Resource.Id.llStatusBar);
            LinearLayout llPager = this.FindViewById<LinearLayout>(Resource.Id.llPager);

            //Nessun cliente
            if (FCApp.FCData.CurrentCustomer == null)
            {
                // Without a customer the status bar shows and the tab pager is gone; with one, the
                // title becomes first name, a space, then last name, and the visibility is
                // reversed.
                SupportActionBar.Title = "Nessun Cliente";
                llStatusBar.Visibility = ViewStates.Visible;
                llPager.Visibility = ViewStates.Gone;
            }
            else
            {
                SupportActionBar.Title = FCApp.FCData.CurrentCustomer.FirstName + " " + FCApp.FCData.CurrentCustomer.LastName;

                llStatusBar.Visibility = ViewStates.Gone;
                llPager.Visibility = ViewStates.Visible;
            }

            // The menu items are null until the menu is created, so enabling is skipped before
            // then.
            if (miEditCustomer != null)
            {
                if (FCApp.FCData.CurrentCustomer != null)
                {
                    miEditCustomer.SetEnabled(true);
                    muPresentCustomer.SetEnabled(true);
                }
                else
                {
                    miEditCustomer.SetEnabled(false);
                    muPresentCustomer.SetEnabled(false);
                }

            }
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
        }

        #region TabActionBarListener

        /// <summary>
        /// Colours the chosen tab from TABS_BACKGROUND by position. It then puts the cached
        /// fragment into llPager, or builds one from the tag, caches it and puts that in.
        /// </summary>
        public void OnTabSelected(ActionBar.Tab tab, Android.Support.V4.App.FragmentTransaction ft)
        {

            // 1 - Nuovo colore sulla tab scelta
            RelativeLayout newRelLayout = (RelativeLayout)tab.CustomView;
            newRelLayout.SetBackgroundResource(TABS_BACKGROUND[tab.Position]);
            tab.SetCustomView(newRelLayout);

            // 2 - Aggiornamento della tab selezionata

            string tag = TabList[tab.Position].Tag;
            Android.Support.V4.App.Fragment fragment = TabList[tab.Position].fragment;

            if (fragment != null)
            {
                // A cached fragment is reused, so its state survives tab switches.
                ft.Replace(Resource.Id.llPager, fragment);
                return;
            }


            // A tag that matches no case leaves the fragment null.
            switch (tag)
            {
                case ("PointsTab"):
                    fragment = new FragmentPointsTab();
                    break;
                case ("CreditTab"):
                    fragment = new FragmentCreditTab();
                    break;
                case ("SubscriptionsTab"):
                    fragment = new FragmentSubscriptionsTab();
                    break;
                case ("RepeatPurchasesTab"):
                    fragment = new FragmentRepeatPurchasesTab();
                    break;
                case ("DiscountsTab"):
                    fragment = new FragmentDiscountsTab();
                    break;
            }
            // Caching here is what lets UpdateTabs and the per-tab Update methods reach this
            // instance.
            TabList[tab.Position].fragment = fragment as FragmentTab;
            ft.Replace(Resource.Id.llPager, fragment);

        }

        public void OnTabUnselected(ActionBar.Tab tab, Android.Support.V4.App.FragmentTransaction ft)
        {
            // Hides the keyboard and then the outgoing cached fragment; a tab that was never built
            // has nothing to hide.
            this.HideSoftKeyboard();

            string tag = tab.Tag.ToString();
            Android.Support.V4.App.Fragment fragment = TabList[tab.Position].fragment;


            if (fragment != null)
            {
                ft.Hide(fragment);
                return;
            }
        }

        /// <summary>
        /// Reselecting the current tab does nothing.
        /// </summary>
        public void OnTabReselected(ActionBar.Tab tab, Android.Support.V4.App.FragmentTransaction transaction)
        {
        }

        #endregion

    }

    /// <summary>
    /// Card tab that fills a spinner with the names of FCData.CurrentCustomersGroups, in list
    /// order; an empty list gives an empty spinner.
    /// </summary>
    public class FragmentCustomerCardTab : FragmentTab
    {
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater,
          ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.TabFragment_CustomerCard, container, false);

            Spinner s = view.FindViewById<Spinner>(Resource.Id.spinnerCustomersGroups);
            var l = FCApp.FCData.CurrentCustomersGroups.Select(g => g.Name).ToList();
            var adapter = new ArrayAdapter(this.Activity, Android.Resource.Layout.SimpleListItem1, l);
            s.Adapter = adapter;

            return view;
        }




        private void UpdateTabFields()
        {
        }



        public override void OnResume()
        {
            base.OnResume();
            UpdateTabFields();

        }
    }

    /// <summary>
    /// Adapter over customer groups: the row ID is the position, Count is 0 when Items is null, and
    /// rows show the group name.
    /// </summary>
    public class CustomersGroupsAdapter : Android.Widget.BaseAdapter<CustomersGroup>
    {

        public List<CustomersGroup> Items;

        private Activity context;

        public CustomersGroupsAdapter(Activity context, List<CustomersGroup> items)
        {
            this.context = context;
            Items = items;
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override CustomersGroup this[int position]
        {
            get
            {
                return Items[position];
            }
        }

        public override int Count
        {
            get
            {
                if (Items != null)
                {
                    return Items.Count;
                }
                else
                {
                    return 0;
                }

            }
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {

            // A recycled row must be a LinearLayout; a new row is inflated only when none is
            // passed in.
            LinearLayout rootView = (LinearLayout)convertView;
            // re-use an existing view, if one is available
            // otherwise create a new one

            if (rootView == null)
            {
                rootView = (LinearLayout)context.LayoutInflater.Inflate(Resource.Layout.listitem_customersgroup, null);
            }
            TextView tv = rootView.FindViewById<TextView>(Resource.Id.tvCustomerGroupName);
            tv.Text = Items[position].Name;
            return rootView;
        }
    }

    /// <summary>
    /// Starts with an empty list, so Clear and Count work before the first search. Each row shows
    /// the name, then city and address.
    /// </summary>
    public class CustomersAdapter : Android.Widget.BaseAdapter<Customer>
    {

        public List<Customer> Items;

        private Activity context;

        public CustomersAdapter(Activity context)
        {
            this.context = context;
            Items = new List<Customer>();
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override Customer this[int position]
        {
            get
            {
                return Items[position];
            }
        }

        public override int Count
        {
            get
            {
                if (Items != null)
                {
                    return Items.Count;
                }
                else
                {
                    return 0;
                }

            }
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            if (convertView == null)
            {
                convertView = context.LayoutInflater.Inflate(Resource.Layout.listitem_customersearch, null);
            }

            TextView tv = convertView.FindViewById<TextView>(Resource.Id.state);
            tv.Text = Items[position].FirstName + " " + Items[position].LastName;
            TextView tv1 = convertView.FindViewById<TextView>(Resource.Id.picture);
            tv1.Text = Items[position].City + " - " + Items[position].Address;
            // Both text views take the parent's current width.
            tv.SetWidth(parent.Width);
            tv1.SetWidth(parent.Width);

            return convertView;
        }
    }
    /// <summary>
    /// Search dialog: typing in either field restarts a one-second timer, and when it fires the
    /// filter is sent to FCApp.Jobs.SearchCustomers. Tapping a result dismisses the dialog and
    /// passes the customer to the callback.
    /// </summary>
    public class FragmentSearchCustomer : MyDialogFragment
    {
        System.Timers.Timer keyTimer = null;

        TextView tvFound = null;

        Action<Customer> customerSelectedCallBack = null;
        CustomersAdapter adapter;

        public FragmentSearchCustomer(Action<Customer> customerSelectedCallBack)
        {
            this.customerSelectedCallBack = customerSelectedCallBack;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater,
            ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.FragmentSearchCustomer, container, false);

            tvFound = view.FindViewById<TextView>(Resource.Id.tvFound);

            var etCardCode = view.FindViewById<EditText>(Resource.Id.etCardCode);
            var etCustomerName = view.FindViewById<EditText>(Resource.Id.etCustomerName);
            var lvCustomers = view.FindViewById<ListView>(Resource.Id.lvCustomers);

            lvCustomers.ItemClick += (sender, e) =>
            {
                // The dialog closes only when a callback was supplied, and it closes before the
                // callback runs.
                var customer = ((CustomersAdapter)lvCustomers.Adapter).Items[e.Position];
                if (customerSelectedCallBack != null)
                {
                    this.Dismiss();
                    customerSelectedCallBack(customer);
                }
            };

            adapter = new CustomersAdapter(this.Activity);
            lvCustomers.Adapter = adapter;

            Dialog.Window.RequestFeature(WindowFeatures.NoTitle);
            etCustomerName.RequestFocus();
            Dialog.Window.SetSoftInputMode(SoftInput.AdjustResize);

            etCustomerName.AfterTextChanged += (sender, args) =>
            {
                // Each change restarts the timer, so the search runs one second after the last
                // keystroke. For example, three letters typed 300 ms apart give one search about a
                // second after the third.
                keyTimer.Stop();
                keyTimer.Start();
            };

            etCardCode.AfterTextChanged += (sender, args) =>
            {
                keyTimer.Stop();
                keyTimer.Start();
            };

            keyTimer = new System.Timers.Timer(1000); //Miliseconds
            keyTimer.Elapsed += (sender, e) =>
            {
                // System.Timers.Timer repeats by default; stopping it here makes each pause in
                // typing fire a single search.
                keyTimer.Stop();

                CustomerFilter filter = new CustomerFilter
                {
                    CardCode = etCardCode.Text.Trim(),
                    Name = etCustomerName.Text.Trim()
                };

                // When UseFilters is false, no search runs and the list is emptied.
                if (filter.UseFilters())
                {
                    // The result comes on a pool thread: the list changes on the UI thread, and
                    // not at all once the dialog is closed.
                    FCApp.Jobs.SearchCustomers(filter, true, result => Activity?.RunOnUiThread(() =>
                    {
                        // An empty ErrorMsg means success: the results replace the list. Otherwise
                        // the list is cleared and the error is shown.
                        if (result.ErrorMsg == "")
                        {
                            adapter.Items = result.ToList<Customer>();
                            adapter.NotifyDataSetChanged();
                        }
                        else
                        {
                            adapter.Items.Clear();
                            FCApp.UI.ShowMessage(result.ErrorMsg, null);
                        }
                        UpdateResults();
                    }));
                }
                else
                {
                    Activity?.RunOnUiThread(() =>
                    {
                        adapter.Items.Clear();
                        UpdateResults();
                    });
                }

            };

            UpdateResults();
            return view;
        }

        /// <summary>
        /// Updates the count label and refreshes the list. Every update is posted with
        /// RunOnUiThread, so the method can be called from any thread.
        /// </summary>
        private void UpdateResults()
        {
            if (adapter.Items.Count > 0)
            {
                Activity.RunOnUiThread(() => { tvFound.Text = "Cliente trovati: " + adapter.Items.Count.ToString(); });
            }
            else
            {
                Activity.RunOnUiThread(() => { tvFound.Text = "Nessun cliente trovato"; });
            }
            Activity.RunOnUiThread(() => { adapter.NotifyDataSetChanged(); });
        }

        public override void OnDismiss(IDialogInterface dialog)
        {
            // A search still waiting for the typing to pause is not started once closed.
            keyTimer.Stop();
            base.OnDismiss(dialog);
            // The keyboard is hidden after the dialog has been dismissed.
            Activity.HideSoftKeyboard();
        }



    }

    /// <summary>
    /// Store adapter: SimpleListItem1 is itself a TextView, so the cast of the root works and the
    /// Text1 lookup finds that same view.
    /// </summary>
    public class StoreAdapter : Android.Widget.BaseAdapter<Store>
    {

        public List<Store> Items;

        private Activity context;

        public StoreAdapter(Activity context, List<Store> items)
        {
            this.context = context;
            Items = items;
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override Store this[int position]
        {
            get
            {
                return Items[position];
            }
        }

        public override int Count
        {
            get
            {
                if (Items != null)
                {
                    return Items.Count;
                }
                else
                {
                    return 0;
                }

            }
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            TextView rootView = (TextView)convertView;
            // re-use an existing view, if one is available
            // otherwise create a new one

            if (rootView == null)
            {
                rootView = (TextView)context.LayoutInflater.Inflate(Android.Resource.Layout.SimpleListItem1, null);
            }
            TextView tv1 = rootView.FindViewById<TextView>(Android.Resource.Id.Text1);
            tv1.Text = Items[position].StoreName;
            tv1.SetWidth(parent.Width);
            return rootView;
        }
    }
    /// <summary>
    /// Dialog that lists the stores it is given and reports the StoreID of the tapped store.
    /// </summary>
    public class FragmentSelectStore : MyDialogFragment
    {
        List<Store> stores = null;
        Action<int> onStoreSelected;


        public FragmentSelectStore(List<Store> listStore, Action<int> onStoreSelected)
        {
            this.stores = listStore;
            this.onStoreSelected = onStoreSelected;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater,
            ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.FragmentSelectStore, container, false);

            var lvStores = view.FindViewById<ListView>(Resource.Id.lvStores);

            lvStores.Adapter = new StoreAdapter(this.Activity, stores);
            lvStores.ItemClick += ListViewItemClick;

            Dialog.SetTitle("Punto vendita:");

            return view;
        }

        void ListViewItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // The callback runs before the dialog is dismissed.
            onStoreSelected(stores[e.Position].StoreID);
            this.Dismiss();
        }


    }

}
