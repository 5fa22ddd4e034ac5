// Stand-in for the Fidelity Card servers: the API (/v1), the images (/Home) and the hotspot's status.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using FidelityCardMobileLibrary.Models;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace FidelityCardApi
{
    /// <summary>
    /// One request: the state, the caller's session and the body.
    /// </summary>
    public class Req
    {
        public Data D;
        public Session S;
        public HttpContext H;
        public string Body;

        public int Id { get { return Convert.ToInt32(H.Request.RouteValues["id"]); } }
        public T As<T>() { return JsonConvert.DeserializeObject<T>(Body) ?? throw new Fail(400, "Richiesta non valida."); }

        public string Var(string name)
        {
            JToken t = JObject.Parse(Body == "" ? "{}" : Body).GetValue(name, StringComparison.OrdinalIgnoreCase);
            return t == null ? "" : t.ToString();
        }

        public int Int(string name)
        {
            int v;
            if (!int.TryParse(Var(name), out v))
                throw new Fail(400, "Valore non valido.");
            return v;
        }

        /// <summary>
        /// Amounts and points come as text in the phone's locale (it-IT), e.g. "12,50".
        /// </summary>
        public decimal Num(string name)
        {
            decimal v;
            if (!decimal.TryParse(Var(name), NumberStyles.Number, Data.It, out v) || v <= 0)
                throw new Fail(400, "Valore non valido: indica un numero maggiore di zero.");
            return v;
        }

        /// <summary>
        /// A customer of the caller's business; a customer's token reaches only its own record.
        /// </summary>
        public Customer Cust(int id)
        {
            Customer c = D.Customers.FirstOrDefault(x => x.CustomerID == id && x.BussinesAdministratorID == S.BAID);
            if (c == null || (S.Acc != null && S.Acc.CustomerID != id))
                throw new Fail(404, "Cliente non trovato.");
            return c;
        }

        /// <summary>
        /// The entries of a catalogue list (groups, products, rewards, ...) that belong to the caller's business.
        /// </summary>
        public List<T> Mine<T>(List<T> list) { return list.Where(x => D.BAIDs[x] == S.BAID).ToList(); }

        public T Done<T>(T res, Customer c, int code, string desc, string msg, decimal pts = 0, decimal credit = 0, decimal disc = 0, decimal purchase = 0, decimal received = 0)
            where T : CommonAPIOperationResult
        {
            res.OperationID = D.Move(c, code, desc, pts, credit, disc, purchase, received);
            res.Customer = c;
            res.SuccessMsg = msg;
            return res;
        }
    }

    public static class ApiServer
    {
        const string NoBalance = "Saldo insufficiente: ";

        public static WebApplication Start(string url)
        {
            WebApplicationBuilder b = WebApplication.CreateSlimBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
            b.Logging.ClearProviders();
            b.WebHost.UseUrls(url);
            WebApplication app = b.Build();
            Data d = Data.Load(Path.Combine(AppContext.BaseDirectory, "data.json"));
            Map(app, d);
            app.StartAsync().GetAwaiter().GetResult();
            return app;
        }

        public static void Main(string[] args)
        {
            int i = Array.IndexOf(args, "--urls");
            WebApplication app = Start(i >= 0 && i + 1 < args.Length ? args[i + 1] : "http://127.0.0.1:5080");
            Console.WriteLine("In ascolto su " + string.Join(", ", app.Urls));
            app.WaitForShutdown();
        }

        /// <summary>
        /// access: 0 open, 1 any token, 2 operator's token only.
        /// </summary>
        static void On(WebApplication app, Data d, string verb, string path, Func<Req, object> f, int access = 1)
        {
            app.MapMethods("/v1/" + path, new[] { verb }, async (HttpContext hc) =>
            {
                string body = await new StreamReader(hc.Request.Body).ReadToEndAsync();
                int code = 200;
                string text, type = "application/json; charset=utf-8";
                lock (d)
                {
                    try
                    {
                        Session s;
                        d.Sessions.TryGetValue(hc.Request.Headers["Token"].ToString(), out s);
                        if (access > 0 && s == null)
                            throw new Fail(401, "Sessione scaduta o non valida: effettua di nuovo l'accesso.");
                        if (access > 1 && s.Op == null)
                            throw new Fail(403, "Operazione non consentita.");
                        object res = f(new Req { D = d, S = s, H = hc, Body = body });
                        if (res is CommonAPIResult)
                            ((CommonAPIResult)res).HttpStatusCode = HttpStatusCode.OK;
                        text = JsonConvert.SerializeObject(res);
                    }
                    catch (Fail e)
                    {
                        code = e.Code;
                        text = e.Message;
                        type = "text/plain; charset=utf-8";
                    }
                    catch (JsonException)
                    {
                        code = 400;
                        text = "Richiesta non valida.";
                        type = "text/plain; charset=utf-8";
                    }
                }
                hc.Response.StatusCode = code;
                hc.Response.ContentType = type;
                await hc.Response.WriteAsync(text);
            });
        }

        static LoginResult OperatorLogin(Data d, Operator o)
        {
            Business ba = d.BA(o.BAID);
            return new LoginResult
            {
                Token = d.NewToken(new Session { Op = o, BAID = o.BAID, StoreID = o.Stores[0] }),
                BussinesAdministratorID = ba.ID, ResellerID = ba.ResellerID, Flags = ba.Flags, CurrentFCPOSVersionCode = o.VersionCode,
                Stores = d.Stores.Where(s => o.Stores.Contains(s.StoreID)).ToList()
            };
        }

        static void Map(WebApplication app, Data d)
        {
            Action<string, string, Func<Req, object>, int> on = (verb, path, f, access) => On(app, d, verb, path, f, access);
            // A balance operation on /customers/{id}/NAME by an operator: handler(request, customer, its group).
            Action<string, Func<Req, Customer, CustomersGroup, object>> op = (name, f) =>
                on("POST", "customers/{id:int}/" + name, r => { Customer c = r.Cust(r.Id); return f(r, c, d.Group(c.CustomersGroupID, r.S.BAID)); }, 2);

            // ---- Login ----
            on("POST", "account/authenticate", r =>
            {
                string u = r.Var("Username"), p = r.Var("Password");
                Operator o = d.Operators.FirstOrDefault(x => x.Username.Equals(u, StringComparison.OrdinalIgnoreCase) && x.Password == p);
                if (o == null)
                    throw new Fail(401, "Nome utente o password non validi.");
                if (o.PasswordExpiration < DateTime.Now)
                    return new LoginResult { PasswordExpired = true, ErrorMsg = "La password dell'account è scaduta il " + o.PasswordExpiration.ToString("dd/MM/yyyy") + "." };
                return OperatorLogin(d, o);
            }, 0);

            on("POST", "FBaccount/FaceBookLogin", r =>
            {
                string mail = r.Var("EMail");
                Operator o = d.Operators.FirstOrDefault(x => mail != "" && mail.Equals(x.EMail, StringComparison.OrdinalIgnoreCase));
                if (o == null)
                    throw new Fail(401, "Nessun account è associato all'indirizzo e-mail " + mail + ".");
                return OperatorLogin(d, o);
            }, 0);

            on("POST", "customeraccount/authenticate", r =>
            {
                string u = r.Var("Username"), p = r.Var("Password");
                int baid = r.Var("BussinessAdministratorID") == "" ? 0 : r.Int("BussinessAdministratorID");
                List<Account> found = d.Accounts.Where(a => a.Username.Equals(u, StringComparison.OrdinalIgnoreCase) && a.Password == p && (baid == 0 || a.BAID == baid)).ToList();
                if (found.Count == 0)
                    throw new Fail(401, "Nome utente o password non validi.");
                if (found.Count > 1)
                    return new CustomerLoginResult
                    {
                        CustomersFound = found.Count, SuccessMsg = "",
                        ErrorMsg = "Il tuo account è registrato presso più attività (" + string.Join(", ", found.Select(a => d.BA(a.BAID).Description)) + "): scegli quella a cui accedere."
                    };
                Account acc = found[0];
                Customer c = d.Customers.First(x => x.CustomerID == acc.CustomerID);
                CustomersGroup g = d.Group(c.CustomersGroupID, acc.BAID);
                Business ba = d.BA(acc.BAID);
                string msg = "";
                if ((c.Flags & (int)CustomerFlags.UsedMobileApp) == 0)
                {
                    // The first login from the app: a welcome, with the group's gift if it has one.
                    c.Flags |= (int)CustomerFlags.UsedMobileApp;
                    msg = "Benvenuto, " + c.FirstName + "!";
                    if (g.OnFirstAppLoginGivesPoints > 0 || g.OnFirstAppLoginGivesCredit > 0)
                    {
                        c.Points += g.OnFirstAppLoginGivesPoints;
                        c.Credit += g.OnFirstAppLoginGivesCredit;
                        d.Move(c, 17, "Primo accesso dall'app", g.OnFirstAppLoginGivesPoints, g.OnFirstAppLoginGivesCredit);
                        msg += " Per il primo accesso hai ricevuto " + g.OnFirstAppLoginGivesPoints + " punti e " + Data.Eur(g.OnFirstAppLoginGivesCredit) + " di credito.";
                    }
                }
                return new CustomerLoginResult
                {
                    Token = d.NewToken(new Session { Acc = acc, BAID = acc.BAID }),
                    Customer = c, CustomersGroup = g, AspNetUserName = acc.Username, BADescription = ba.Description,
                    BAResellerID = ba.ResellerID, BAFlags = ba.Flags, CustomersFound = 1, SuccessMsg = msg
                };
            }, 0);

            on("POST", "Customers/{id:int}/changepassword", r =>
            {
                Customer c = r.Cust(r.Id);
                ChangeCustomerPasswordModel m = r.As<ChangeCustomerPasswordModel>();
                List<Account> accs = d.Accounts.Where(a => a.CustomerID == c.CustomerID && a.Username.Equals(m.AspNetUsername ?? "", StringComparison.OrdinalIgnoreCase)).ToList();
                if (accs.Count == 0 || accs[0].Password != m.OldPassword)
                    throw new Fail(401, "La password attuale non è corretta.");
                if ((m.NewPassword ?? "").Length < 6)
                    throw new Fail(400, "La nuova password deve avere almeno 6 caratteri.");
                // One login for every business where the user is registered.
                d.Accounts.Where(a => a.Username.Equals(accs[0].Username, StringComparison.OrdinalIgnoreCase)).ToList().ForEach(a => a.Password = m.NewPassword);
                return new CustomerChangePasswordResult();
            }, 1);

            // ---- Operator's account ----
            on("POST", "Operators/{id:int}/SelectStoreForAdministrator", r =>
            {
                int id = r.Int("StoreID");
                if (!r.S.Op.Stores.Contains(id))
                    throw new Fail(400, "Punto vendita non valido.");
                r.S.StoreID = id;
                return new CommonAPIResult();
            }, 2);

            on("POST", "Operators/{id:int}/AccountInfo", r =>
            {
                Operator o = r.S.Op;
                Business ba = d.BA(o.BAID);
                bool circuit = (ba.Flags & 2) != 0;
                return new AccountInfoResult
                {
                    OperatorName = o.Name, StoreName = d.Stores.First(s => s.StoreID == r.S.StoreID).StoreName,
                    AvailableSMS = ba.AvailableSMS, ServiceExpiration = ba.ServiceExpiration, AccountPasswordExpiration = o.PasswordExpiration,
                    IsCircuit = circuit, CircuitName = circuit ? ba.CircuitName : "", CompanyName = circuit ? ba.Description : "",
                    PointsBalance = circuit ? ba.PointsBalance : 0
                };
            }, 2);

            on("POST", "Stores", r =>
            {
                string t = (r.As<StoreFilter>().TextFilter ?? "").Trim();
                return d.Stores.Where(s => d.BA(r.S.BAID).Stores.Contains(s.StoreID) &&
                    (s.StoreName.Contains(t, StringComparison.OrdinalIgnoreCase) || (s.City ?? "").Contains(t, StringComparison.OrdinalIgnoreCase))).ToList();
            }, 1);

            // ---- Customers ----
            on("POST", "SearchCustomers", r =>
            {
                CustomerFilter f = r.As<CustomerFilter>();
                Func<string, string, bool> eq = (v, t) => f.ExactMatch ? (v ?? "").Equals(t, StringComparison.OrdinalIgnoreCase) : (v ?? "").Contains(t, StringComparison.OrdinalIgnoreCase);
                Func<Customer, string, bool> name = (c, t) => eq(c.FirstName, t) || eq(c.LastName, t) || eq(c.FirstName + " " + c.LastName, t) || eq(c.LastName + " " + c.FirstName, t);
                Func<string, bool> none = t => string.IsNullOrWhiteSpace(t);
                IEnumerable<Customer> q = d.Customers.Where(c => c.BussinesAdministratorID == r.S.BAID
                    && (none(f.CardCode_Name) || eq(c.CardCode, f.CardCode_Name.Trim()) || name(c, f.CardCode_Name.Trim()))
                    && (none(f.CardCode) || eq(c.CardCode, f.CardCode.Trim())) && (none(f.Name) || name(c, f.Name.Trim()))
                    && (none(f.FirstName) || eq(c.FirstName, f.FirstName.Trim())) && (none(f.LastName) || eq(c.LastName, f.LastName.Trim())))
                    .OrderBy(c => c.LastName).ThenBy(c => c.FirstName);
                if (f.PageSize > 0)
                    q = q.Skip(f.PageIndex * f.PageSize).Take(f.PageSize);
                return q.ToList();
            }, 2);

            Action<Customer, int> check = (c, id) =>
            {
                if (string.IsNullOrWhiteSpace(c.CardCode) || string.IsNullOrWhiteSpace(c.FirstName) || string.IsNullOrWhiteSpace(c.LastName))
                    throw new Fail(400, "Codice della card, nome e cognome sono obbligatori!");
                if (d.Customers.Any(x => x.CustomerID != id && x.BussinesAdministratorID == c.BussinesAdministratorID && x.CardCode.Equals(c.CardCode.Trim(), StringComparison.OrdinalIgnoreCase)))
                    throw new Fail(400, "Il codice della card " + c.CardCode + " è già in uso!");
                d.Group(c.CustomersGroupID, c.BussinesAdministratorID);
            };

            on("POST", "customers", r =>
            {
                Customer c = r.As<Customer>();
                c.BussinesAdministratorID = r.S.BAID;
                check(c, 0);
                c.CustomerID = d.Customers.Max(x => x.CustomerID) + 1;
                c.CardCode = c.CardCode.Trim();
                c.RegistrationDate = c.RegistrationDate ?? DateTime.Now;
                if (c.PresentedByCustomerID != null)
                    c.PresentedByCustomer = Data.Name(r.Cust((int)c.PresentedByCustomerID));
                d.Customers.Add(c);
                return c;
            }, 2);

            on("PUT", "customers/{id:int}", r =>
            {
                Customer old = r.Cust(r.Id), c = r.As<Customer>();
                c.CustomerID = old.CustomerID;
                c.BussinesAdministratorID = old.BussinesAdministratorID;
                if (r.S.Acc != null)
                {
                    // A customer edits its own details, not its balances, group or card.
                    c.Points = old.Points; c.Credit = old.Credit; c.DiscountCredit = old.DiscountCredit;
                    c.CustomersGroupID = old.CustomersGroupID; c.CardCode = old.CardCode;
                }
                check(c, c.CustomerID);
                d.Customers[d.Customers.IndexOf(old)] = c;
                return c;
            }, 1);

            on("POST", "customers/{id:int}/PresentNewCustomer", r =>
            {
                Customer n = r.Cust(r.Id), p = r.Cust(r.Int("PresentedByCustomerID"));
                if (n == p)
                    throw new Fail(400, "Un cliente non può presentare se stesso.");
                CustomersGroup g = d.Group(p.CustomersGroupID, r.S.BAID);
                n.PresentedByCustomerID = p.CustomerID;
                n.PresentedByCustomer = Data.Name(p);
                p.Points += g.OnFriendPresentationGivesPoints;
                p.Credit += g.OnFriendPresentationGivesCredit;
                List<string> gifts = new List<string>();
                if (g.OnFriendPresentationGivesPoints > 0)
                    gifts.Add(g.OnFriendPresentationGivesPoints + " punti");
                if (g.OnFriendPresentationGivesCredit > 0)
                    gifts.Add(Data.Eur(g.OnFriendPresentationGivesCredit) + " di credito");
                Subscription s = r.Mine(d.Subscriptions).FirstOrDefault(x => x.SubscriptionID == g.OnFriendPresentationGivesSubscriptionID);
                if (s != null)
                {
                    d.AddSubscription(p, s);
                    gifts.Add("l'abbonamento \"" + s.Name + "\"");
                }
                string msg = "Presentazione di " + Data.Name(n) + " registrata." + (gifts.Count > 0 ? " " + Data.Name(p) + " riceve " + string.Join(", ", gifts) + "." : "");
                return r.Done(new CommonAPIOperationResult(), p, 14, "Presentazione di un nuovo cliente", msg, g.OnFriendPresentationGivesPoints, g.OnFriendPresentationGivesCredit);
            }, 2);

            on("POST", "customers/{id:int}/Moviments", r =>
            {
                Customer c = r.Cust(r.Id);
                DateTime[] span = Data.Period(r.As<PeriodFilterModel>());
                return d.Moves.Where(m => m.Key == c.CustomerID && m.Value.Date >= span[0] && m.Value.Date < span[1])
                    .Select(m => m.Value).OrderByDescending(m => m.Date).ToList();
            }, 1);

            // ---- Balances ----
            op("LoadPointsByAmountSpent", (r, c, g) =>
            {
                decimal a = r.Num("Amount"), p = Math.Round(a * g.PointsEachMoneyUnit, 2);
                c.Points += p;
                return r.Done(new LoadPointsByAmountSpentResult { LoadedPoints = p }, c, 1, "Caricamento punti",
                    "Caricati " + Data.Pts(p) + " punti per una spesa di " + Data.Eur(a) + ". Saldo punti: " + Data.Pts(c.Points) + ".", p, purchase: a);
            });

            op("BuyPoints", (r, c, g) =>
            {
                decimal p = r.Num("Points"), cost = Math.Round(p * g.PointPurchaisingCost, 2);
                c.Points += p;
                return r.Done(new BuyPointsResult { LoadedPoints = p, AmountToPay = cost }, c, 2, "Acquisto punti",
                    "Acquistati " + Data.Pts(p) + " punti. Importo da pagare: " + Data.Eur(cost) + ".", p, received: cost);
            });

            op("PointsToCredit", (r, c, g) =>
            {
                decimal p = r.Num("Points"), credit = Math.Round(p * g.PointValue, 2);
                if (p > c.Points)
                    throw new Fail(400, NoBalance + "il cliente ha " + Data.Pts(c.Points) + " punti.");
                c.Points -= p;
                c.Credit += credit;
                return r.Done(new PointsToCreditResult { ChargedPoints = p, CreditRecharged = credit }, c, 3, "Conversione punti in credito",
                    Data.Pts(p) + " punti convertiti in " + Data.Eur(credit) + " di credito.", -p, credit);
            });

            op("CreditToPoints", (r, c, g) =>
            {
                decimal a = r.Num("Amount");
                if (g.PointPurchaisingCost <= 0)
                    throw new Fail(400, "Il gruppo del cliente non prevede l'acquisto di punti.");
                if (a > c.Credit)
                    throw new Fail(400, NoBalance + "il credito del cliente è " + Data.Eur(c.Credit) + ".");
                decimal p = Math.Round(a / g.PointPurchaisingCost, 2);
                c.Credit -= a;
                c.Points += p;
                return r.Done(new CreditToPointsResult { LoadedPoints = p, AmountCharged = a }, c, 4, "Conversione credito in punti",
                    Data.Eur(a) + " di credito convertiti in " + Data.Pts(p) + " punti.", p, -a);
            });

            op("PayWithPoints", (r, c, g) =>
            {
                decimal a = r.Num("Amount");
                if (g.PointValue <= 0)
                    throw new Fail(400, "Il gruppo del cliente non prevede il pagamento con i punti.");
                decimal p = Math.Round(a / g.PointValue, 2);
                if (p > c.Points)
                    throw new Fail(400, NoBalance + "servono " + Data.Pts(p) + " punti, il cliente ne ha " + Data.Pts(c.Points) + ".");
                c.Points -= p;
                return r.Done(new PayWithPointsResult { ChargedPoints = p, AmountPayed = a }, c, 5, "Pagamento con i punti",
                    "Pagati " + Data.Eur(a) + " con " + Data.Pts(p) + " punti. Saldo punti: " + Data.Pts(c.Points) + ".", -p, purchase: a);
            });

            op("LoadDiscountByAmountSpent", (r, c, g) =>
            {
                decimal a = r.Num("Amount"), disc = Math.Round(a * g.DiscountPercentage / 100, 2);
                c.DiscountCredit += disc;
                return r.Done(new LoadDiscountByAmountSpentResult { LoadedDiscount = disc }, c, 6, "Caricamento sconto",
                    "Caricato uno sconto di " + Data.Eur(disc) + " (" + g.DiscountPercentage + "% di " + Data.Eur(a) + "). Sconto accumulato: " + Data.Eur(c.DiscountCredit) + ".", disc: disc, purchase: a);
            });

            op("PayUsingDiscountCredit", (r, c, g) =>
            {
                decimal a = r.Num("Amount");
                if (c.DiscountCredit <= 0)
                    throw new Fail(400, NoBalance + "il cliente non ha sconto accumulato.");
                decimal used = Math.Min(a, c.DiscountCredit);
                c.DiscountCredit -= used;
                return r.Done(new PayWithDiscountResult { AmountCharged = used, RemainingAmountToBePaid = a - used }, c, 7, "Pagamento con lo sconto",
                    "Scalati " + Data.Eur(used) + " dallo sconto accumulato. Resta da pagare: " + Data.Eur(a - used) + ".", disc: -used, purchase: a);
            });

            op("RechargeCredit", (r, c, g) =>
            {
                decimal a;
                if (!decimal.TryParse(r.Var("Amount"), NumberStyles.Number, Data.It, out a) || a == 0)
                    throw new Fail(400, "Importo non valido.");
                if (c.Credit + a < 0)
                    throw new Fail(400, NoBalance + "il credito del cliente è " + Data.Eur(c.Credit) + ".");
                c.Credit += a;
                return r.Done(new RechargeCreditResult { CreditRecharged = a }, c, a > 0 ? 8 : 9, a > 0 ? "Ricarica credito" : "Addebito sul credito",
                    (a > 0 ? "Ricaricati " : "Addebitati ") + Data.Eur(Math.Abs(a)) + ". Credito: " + Data.Eur(c.Credit) + ".", credit: a, received: Math.Max(a, 0));
            });

            op("RechargeOtherCustomer", (r, c, g) =>
            {
                RechargeOtherCustomerModel m = r.As<RechargeOtherCustomerModel>();
                Customer o = r.Cust(m.OtherCustomerID);
                decimal a = m.AmountToRecharge;
                if (o == c)
                    throw new Fail(400, "Scegli un cliente diverso da quello corrente.");
                if (a <= 0)
                    throw new Fail(400, "Importo non valido.");
                if (a > c.Credit)
                    throw new Fail(400, NoBalance + "il credito del cliente è " + Data.Eur(c.Credit) + ".");
                c.Credit -= a;
                o.Credit += a;
                d.Move(o, 11, "Ricarica da " + Data.Name(c), credit: a);
                return r.Done(new RechargeOtherCustomerResult { AmountRecharged = a, OtherCustomer = Data.Name(o) }, c, 10, "Ricarica a " + Data.Name(o),
                    "Trasferiti " + Data.Eur(a) + " di credito a " + Data.Name(o) + ". Credito residuo: " + Data.Eur(c.Credit) + ".", credit: -a);
            });

            // ---- Rewards ----
            on("GET", "customers/{id:int}/Rewards", r =>
            {
                Customer c = r.Cust(r.Id);
                return r.Mine(d.Rewards).Where(w => Data.MinPoints(w) <= c.Points).Select(Data.Send).ToList();
            }, 1);

            on("POST", "customers/{id:int}/Retire_BookReward", r =>
            {
                Customer c = r.Cust(r.Id);
                Retire_BookRewardModel m = r.As<Retire_BookRewardModel>();
                Reward w = r.Mine(d.Rewards).FirstOrDefault(x => x.RewardID == m.RewardID) ?? throw new Fail(404, "Premio non trovato.");
                bool contrib = w.ClaimingMode == 2 || (w.ClaimingMode == 3 && !m.OnlyPoints);
                decimal p = contrib ? w.PointsWithContribuition : w.PointsWithoutContribuition, money = contrib ? w.Contribuition : 0;
                if (p > c.Points)
                    throw new Fail(400, NoBalance + "il premio richiede " + Data.Pts(p) + " punti, il cliente ne ha " + Data.Pts(c.Points) + ".");
                if (m.Retire && !Data.Available(w))
                    throw new Fail(400, "Il premio \"" + w.Name + "\" non è disponibile in magazzino: puoi prenotarlo.");
                if (m.Retire && w.Product.ProductType == (int)ProductsType.Product)
                    w.Product.AvailableProducts--;
                c.Points -= p;
                string msg = "Premio \"" + w.Name + "\" " + (m.Retire ? "ritirato" : "prenotato") + ": scalati " + Data.Pts(p) + " punti" + (money > 0 ? ", contributo di " + Data.Eur(money) : "") + ".";
                return r.Done(new Retire_BookRewardResult { Retired = m.Retire, PointsCharged = p, Contribuition = money }, c, m.Retire ? 12 : 13,
                    (m.Retire ? "Ritiro premio " : "Prenotazione premio ") + w.Name, msg, -p, received: money);
            }, 1);

            // ---- Subscriptions ----
            on("GET", "customers/{id:int}/Subscriptions", r => { int id = r.Cust(r.Id).CustomerID; return d.CustomerSubscriptions.Where(s => s.CustomerID == id).ToList(); }, 1);

            on("POST", "customers/{id:int}/AddSubscription", r =>
            {
                Customer c = r.Cust(r.Id);
                int sid = r.Int("subscriptionID");
                Subscription s = r.Mine(d.Subscriptions).FirstOrDefault(x => x.SubscriptionID == sid) ?? throw new Fail(404, "Abbonamento non trovato.");
                return r.Done(new CustomerSubscriptionOperationResult { CustomerSubscription = d.AddSubscription(c, s) }, c, 15, "Acquisto abbonamento " + s.Name,
                    "Abbonamento \"" + s.Name + "\" aggiunto: " + s.Quantity + " prodotti.", purchase: s.Price, received: s.Price);
            }, 2);

            Func<Req, CustomerSubscription> custSub = r =>
            {
                CustomerSubscription cs = d.CustomerSubscriptions.FirstOrDefault(x => x.CustomerSubscriptionID == r.Id) ?? throw new Fail(404, "Abbonamento del cliente non trovato.");
                r.Cust(cs.CustomerID);
                return cs;
            };
            Func<Req, CustomerSubscription, string, object> subDone = (r, cs, msg) =>
                new CustomerSubscriptionOperationResult { CustomerSubscription = cs, Customer = r.Cust(cs.CustomerID), SuccessMsg = msg };

            on("GET", "customerssubscriptions/{id:int}", r => custSub(r), 1);

            on("DELETE", "customersubscriptions/{id:int}", r =>
            {
                d.CustomerSubscriptions.Remove(custSub(r));
                return new CommonAPIOperationResult { SuccessMsg = "Abbonamento eliminato." };
            }, 2);

            on("POST", "customersubscriptions/{id:int}/DecreaseAvailableProducts", r =>
            {
                CustomerSubscription cs = custSub(r);
                int n = r.Int("Products");
                if (cs.AvailableProducts == 0)
                    throw new Fail(400, "L'abbonamento è esaurito: rinnovalo.");
                if (n < 1 || n > cs.AvailableProducts)
                    throw new Fail(400, "La quantità da sottrarre deve essere compresa tra 1 e " + cs.AvailableProducts + ".");
                cs.AvailableProducts -= n;
                return subDone(r, cs, "Sottratti " + n + " prodotti. Residuo: " + cs.AvailableProducts + ".");
            }, 2);

            on("POST", "customersubscriptions/{id:int}/EditAvailableProducts", r =>
            {
                CustomerSubscription cs = custSub(r);
                int n = r.Int("Products");
                if (n < 1 || n > cs.Subscription.Quantity)
                    throw new Fail(400, "Il residuo deve essere compreso tra 1 e " + cs.Subscription.Quantity + ".");
                cs.AvailableProducts = n;
                return subDone(r, cs, "Residuo aggiornato: " + n + ".");
            }, 2);

            on("POST", "customersubscriptions/{id:int}/RenewCustomerSubscription", r =>
            {
                CustomerSubscription cs = custSub(r);
                cs.AvailableProducts = cs.Subscription.Quantity;
                cs.PurchaisingDate = DateTime.Now;
                return subDone(r, cs, "Abbonamento \"" + cs.Subscription.Name + "\" rinnovato: " + cs.AvailableProducts + " prodotti.");
            }, 2);

            // ---- Repeat purchases ----
            on("GET", "customers/{id:int}/RepeatPurchases", r => { int id = r.Cust(r.Id).CustomerID; return d.CustomerRepeatPurchases.Where(s => s.CustomerID == id).ToList(); }, 1);

            on("POST", "customers/{id:int}/AddRepeatPurchas", r =>
            {
                Customer c = r.Cust(r.Id);
                int rid = r.Int("RepeatPurchasID");
                RepeatPurchas rp = r.Mine(d.RepeatPurchases).FirstOrDefault(x => x.RepeatPurchasID == rid) ?? throw new Fail(404, "Acquisto ripetuto non trovato.");
                CustomerRepeatPurchas crp = new CustomerRepeatPurchas
                {
                    CustomerRepeatPurchasID = d.CustomerRepeatPurchases.Select(x => x.CustomerRepeatPurchasID).DefaultIfEmpty().Max() + 1,
                    CustomerID = c.CustomerID, RepeatPurchas = rp
                };
                d.CustomerRepeatPurchases.Add(crp);
                return new CustomerRepeatPurchasOperationResult { CustomerRepeatPurchas = crp, Customer = c, SuccessMsg = "Acquisto ripetuto \"" + rp.Name + "\" aggiunto." };
            }, 2);

            Func<Req, CustomerRepeatPurchas> custRp = r =>
            {
                CustomerRepeatPurchas crp = d.CustomerRepeatPurchases.FirstOrDefault(x => x.CustomerRepeatPurchasID == r.Id) ?? throw new Fail(404, "Acquisto ripetuto del cliente non trovato.");
                r.Cust(crp.CustomerID);
                return crp;
            };
            Func<Req, CustomerRepeatPurchas, string, object> rpDone = (r, crp, msg) =>
                new CustomerRepeatPurchasOperationResult { CustomerRepeatPurchas = crp, Customer = r.Cust(crp.CustomerID), SuccessMsg = msg };

            on("GET", "customersRepeatPurchases/{id:int}", r => custRp(r), 1);

            on("DELETE", "customerRepeatPurchases/{id:int}", r =>
            {
                d.CustomerRepeatPurchases.Remove(custRp(r));
                return new CommonAPIOperationResult { SuccessMsg = "Acquisto ripetuto eliminato." };
            }, 2);

            on("POST", "customerRepeatPurchases/{id:int}/IncreaseProductsConsumed", r =>
            {
                CustomerRepeatPurchas crp = custRp(r);
                int n = r.Int("Products");
                if (n < 1)
                    throw new Fail(400, "Il numero di acquisti da aggiungere deve essere almeno 1.");
                crp.ProductsConsumed += n;
                return rpDone(r, crp, "Aggiunti " + n + " acquisti. Acquistati: " + crp.ProductsConsumed + " su " + crp.RepeatPurchas.Threshold + ".");
            }, 2);

            on("POST", "customerRepeatPurchases/{id:int}/EditProductsConsumed", r =>
            {
                CustomerRepeatPurchas crp = custRp(r);
                int n = r.Int("Products");
                if (n < 0)
                    throw new Fail(400, "Il numero di acquisti non può essere negativo.");
                crp.ProductsConsumed = n;
                return rpDone(r, crp, "Acquisti aggiornati: " + n + " su " + crp.RepeatPurchas.Threshold + ".");
            }, 2);

            on("POST", "customerRepeatPurchases/{id:int}/AssignGift", r =>
            {
                CustomerRepeatPurchas crp = custRp(r);
                RepeatPurchas rp = crp.RepeatPurchas;
                if (crp.ProductsConsumed < rp.Threshold)
                    throw new Fail(400, "Il regalo si assegna a " + rp.Threshold + " acquisti: il cliente ne ha " + crp.ProductsConsumed + ".");
                Customer c = r.Cust(crp.CustomerID);
                c.Points += rp.PointsToLoad;
                crp.ProductsConsumed = 0;
                return r.Done(new CustomerRepeatPurchasOperationResult { CustomerRepeatPurchas = crp }, c, 16, "Regalo " + rp.Name,
                    "Regalo assegnato: caricati " + rp.PointsToLoad + " punti. Il conteggio riparte da zero.", rp.PointsToLoad);
            }, 2);

            // ---- Lists of the business ----
            on("GET", "customersGroups/{id:int}", r => d.Group(r.Id, r.S.BAID), 1);
            on("GET", "CustomersGroups", r => r.Mine(d.Groups), 1);
            on("GET", "Products", r => r.Mine(d.Products), 1);
            on("GET", "Rewards", r => r.Mine(d.Rewards).Select(Data.Send).ToList(), 1);
            on("GET", "Subscriptions", r => r.Mine(d.Subscriptions), 1);
            on("GET", "RepeatPurchases", r => r.Mine(d.RepeatPurchases), 1);

            // ---- Images and hotspot ----
            // The same blank picture for every business (card) and every product's image id; 404 for other ids.
            byte[] png = Png(240, 150);
            Func<int, bool> img = id => id > 0 && d.Products.Any(x => x.ImageID == id);
            foreach (KeyValuePair<string, Func<int, bool>> p in new Dictionary<string, Func<int, bool>> { { "GetCardImage", id => d.Businesses.Any(b => b.ID == id) }, { "GetImage", img }, { "GetImageThumbNail", img } })
                app.MapGet("/Home/" + p.Key + "/{id:int}", (int id, HttpContext hc) =>
                {
                    if (!p.Value(id))
                    {
                        hc.Response.StatusCode = 404;
                        return hc.Response.WriteAsync("Immagine non trovata.");
                    }
                    hc.Response.ContentType = "image/png";
                    return hc.Response.Body.WriteAsync(png, 0, png.Length);
                });
            app.MapGet("/json/status", (HttpContext hc) =>
            {
                hc.Response.ContentType = "application/json";
                return hc.Response.WriteAsync(new JObject(new JProperty("redir", new JObject(new JProperty("macAddress", d.MacAddress)))).ToString(Formatting.None));
            });
        }

        /// <summary>
        /// A blank (light grey) RGB PNG of the given size.
        /// </summary>
        static byte[] Png(int w, int h)
        {
            byte[] raw = new byte[h * (w * 3 + 1)];
            for (int i = 0; i < raw.Length; i++)
                raw[i] = (byte)(i % (w * 3 + 1) == 0 ? 0 : 230);
            MemoryStream z = new MemoryStream(), o = new MemoryStream();
            using (ZLibStream zs = new ZLibStream(z, CompressionLevel.Optimal, true))
                zs.Write(raw, 0, raw.Length);
            o.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            Chunk(o, "IHDR", BE(w).Concat(BE(h)).Concat(new byte[] { 8, 2, 0, 0, 0 }).ToArray());
            Chunk(o, "IDAT", z.ToArray());
            Chunk(o, "IEND", new byte[0]);
            return o.ToArray();
        }

        static void Chunk(Stream o, string type, byte[] data)
        {
            byte[] td = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            uint crc = 0xFFFFFFFF;
            foreach (byte x in td)
            {
                crc ^= x;
                for (int k = 0; k < 8; k++)
                    crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            o.Write(BE(data.Length), 0, 4);
            o.Write(td, 0, td.Length);
            o.Write(BE((int)~crc), 0, 4);
        }

        static byte[] BE(int v) { return new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v }; }
    }
}
