/*
 * Keeps the customer's saved accounts in a list, together with the index of the current one and an
 * auto-login flag, and stores them as JSON in the local application data folder. The shared state
 * goes to accounts.json as CurrentAccountInd, AutoLogin and Count, and each account goes to its
 * own accountN.json, N being its position in Accounts. Passwords are encrypted with
 * Crypto.EncDec's string Encrypt under a fixed passphrase on save and decrypted on load. Load
 * rebuilds the list from those files, and the methods that change the list call Save, which
 * rewrites every file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using FidelityCardMobileLibrary.Models;
using FidelityCardMobileLibrary.UI;

namespace FidelityCardMobileLibrary
{
    public partial class AccountManager {
        public CustomerUserInterface UI;
	
		/// <summary>
		/// CurrentAccountInd is a position in Accounts, so it has to be adjusted whenever entries
		/// are removed before it.
		/// </summary>
		public List<CustomerAccountData> Accounts;
		public int CurrentAccountInd;
		public bool AutoLogin;

        public AccountManager()
        {
            Accounts = new List<CustomerAccountData>();
            CurrentAccountInd = 0;
            AutoLogin = false;
        }

        public void Load()
        {
            Accounts.Clear();
            // Reading the shared file first gives the number of account files to read and restores
            // CurrentAccountInd and AutoLogin; with no file the count is 0.
            int size = LoadCommonaData();
            for (int n=0; n < size; n++) {
                CustomerAccountData customerData = LoadAccount(n);
                // Accounts without a LoginResult are dropped, and that includes a missing file,
                // since LoadAccount then returns an empty CustomerAccountData.
                if (customerData.LoginResult != null) Accounts.Add(customerData);
            }
        }

		public void Save() {
			SaveCommonData();
			for (int n=0; n < Accounts.Count; n++) {
				SaveAccount(n);
			}
		}

        public void SetCurrentAccount(int ind)
        {
            CurrentAccountInd = ind;
        }

        /// <summary>
        /// Returns null when the list is empty or the index is past its end, so callers must check
        /// the result.
        /// </summary>
        public CustomerAccountData GetCurrentAccount()
        {
            if (CurrentAccountInd < Accounts.Count)
                return Accounts[CurrentAccountInd];
            return null;
        }

        /// <summary>
        /// An account is identified by its Username together with its BussinessAdministratorID; -1
        /// means no match.
        /// </summary>
        public int FindAccount(CustomerAccountData data)
        {
            for (int n = 0; n < Accounts.Count; n++)
            {
                if (Accounts[n].Username == data.Username &&
                    Accounts[n].BussinessAdministratorID == data.BussinessAdministratorID)
                    return n;
            }
            return -1;
        }

        public void DeleteCustomerAccount(int ind)
        {
            if (ind < Accounts.Count)
            {
                Accounts.RemoveAt(ind);
                // Worked case: with three accounts and current 2, deleting 0 moves current to 1 so
                // it stays on the same account; deleting 2 itself leaves current at 2, past the
                // new end, and the next line resets it to 0.
                if (ind < CurrentAccountInd) CurrentAccountInd--;
                if (CurrentAccountInd > Accounts.Count - 1) CurrentAccountInd = 0;
                // Save rewrites account0..Count-1, so the later accounts move down one file; an
                // extra trailing file is not read, because Load stops at the saved Count.
                Save();
            }
        }

        public void AddNewAccont(CustomerAccount account, CustomerLoginResult loginResult)
        {
            AddNewAccont(new CustomerAccountData(account, loginResult));
        }

        /// <summary>
        /// An account already stored for the same user and business is replaced in place rather
        /// than duplicated, and either way it becomes the current one.
        /// </summary>
        public void AddNewAccont(CustomerAccountData data)
        {
            int ind = FindAccount(data);
            if (ind == -1)
            {
                Accounts.Add(data);
				CurrentAccountInd = Accounts.Count-1;
            }
            else
            {
                Accounts[ind] = data;
                CurrentAccountInd = ind;
            }

            Save();
        }

        /// <summary>
        /// Needs a current account, since GetCurrentAccount may return null; only that account's
        /// file is rewritten, not accounts.json.
        /// </summary>
        public void StoreLoginResult(CustomerLoginResult result)
        {
            GetCurrentAccount().LoginResult = result;
            SaveAccount(CurrentAccountInd);
        }

        /// <summary>
        /// The accounts are kept as files in the application's own data folder.
        /// </summary>
        private string DataFilename(string name)
        {
            // SpecialFolderOption.Create makes the folder if it does not exist yet, so the writes
            // below do not fail on a first run.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), name);
        }

        private int LoadCommonaData()
        {
            if (!File.Exists(DataFilename("accounts.json"))) return 0;
            // The anonymous type only gives the shape to deserialize into; its values are the
            // defaults for any member the JSON lacks.
            var data = JsonConvert.DeserializeAnonymousType(File.ReadAllText(DataFilename("accounts.json")), new { CurrentAccountInd = 0, AutoLogin = false, Count = 0 });
            CurrentAccountInd = data.CurrentAccountInd;
            AutoLogin = data.AutoLogin;
            return data.Count;
        }

        private void SaveCommonData()
        {
            File.WriteAllText(DataFilename("accounts.json"), JsonConvert.SerializeObject(new { CurrentAccountInd, AutoLogin, Accounts.Count }));
        }

        private CustomerAccountData LoadAccount(int n)
        {
            if (!File.Exists(DataFilename("account" + n + ".json"))) return new CustomerAccountData();
            var data = JsonConvert.DeserializeObject<CustomerAccountData>(File.ReadAllText(DataFilename("account" + n + ".json")));
            // The stored password is the Base64 text from EncDec.Encrypt, and it is turned back
            // into clear text here.
            data.Password = Crypto.EncDec.Decrypt(data.Password, "ENCRYPTION_KEY_PLACEHOLDER");
            return data;
        }

        private void SaveAccount(int n)
        {
            // Works on a copy so that the in-memory account keeps its clear-text password while
            // only the file gets the encrypted one.
            var data = new CustomerAccountData(Accounts[n], Accounts[n].LoginResult);
            data.Password = Crypto.EncDec.Encrypt(data.Password, "ENCRYPTION_KEY_PLACEHOLDER");
            File.WriteAllText(DataFilename("account" + n + ".json"), JsonConvert.SerializeObject(data));
        }

        /// <summary>
        /// Auto-login needs all three: a current account, a stored login result and the AutoLogin
        /// flag.
        /// </summary>
        public bool CanAutoLogin ()
        {
            var account = GetCurrentAccount();
            return (account != null && account.LoginResult != null && AutoLogin);
        }
	}
}
