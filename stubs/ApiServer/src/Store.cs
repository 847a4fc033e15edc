// Cloud API stand-in: the in-memory state, seeded from seed.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace ApiServer
{
    /// <summary>A signed-in till: the token issued by UserLogin and whose it is.</summary>
    public class Session
    {
        public string Token;
        public JObject Account;
        public DateTime IssuedAt;
        public string UserId { get { return Account.Value<string>("user_id"); } }
    }

    /// <summary>
    /// All state, in memory. Records are kept as the JSON objects the client sends and reads
    /// (snake_case keys), with the ids and totals the server owns added.
    /// Every handler runs under lock(Store).
    /// </summary>
    public class Store
    {
        /// <summary>How long a token stays valid after login.</summary>
        public TimeSpan TokenLifetime = TimeSpan.FromHours(12);
        /// <summary>How far a login timestamp may be from the server clock.</summary>
        public TimeSpan SignatureWindow = TimeSpan.FromMinutes(5);

        public List<JObject> Accounts = new List<JObject>();
        /// <summary>The user and shop part of the login answer ("userInfo").</summary>
        public JObject UserInfo = new JObject();
        /// <summary>sv_userconfig: the shop settings, with the order serial number.</summary>
        public JObject UserConfig = new JObject();
        public List<JObject> ModuleConfigs = new List<JObject>();

        public long SerialNumber = 1;
        public long MemberCode = 1;

        public List<JObject> Categories = new List<JObject>();
        public List<JObject> Products = new List<JObject>();
        public List<JObject> MoreBarcodes = new List<JObject>();
        public List<JObject> BarcodeLibrary = new List<JObject>();
        public List<JObject> Tastes = new List<JObject>();
        public List<JObject> Regions = new List<JObject>();
        public List<JObject> Tables = new List<JObject>();
        public List<JObject> Employees = new List<JObject>();
        public List<JObject> Members = new List<JObject>();
        public List<JObject> Recharges = new List<JObject>();
        public List<JObject> Sms = new List<JObject>();
        public List<JObject> Coupons = new List<JObject>();
        /// <summary>Pending bills (without_list), open or closed by a settlement.</summary>
        public List<JObject> Bills = new List<JObject>();
        /// <summary>Settled orders (order_list).</summary>
        public List<JObject> Orders = new List<JObject>();
        /// <summary>Error logs uploaded by the tills ({uid, msg}).</summary>
        public List<JObject> ErrorLogs = new List<JObject>();
        /// <summary>Kitchen/receipt print queues: {queue: add|return|mobile|paidwaiting, printed, order}.</summary>
        public List<JObject> PrintQueue = new List<JObject>();
        /// <summary>Take-out platform orders (OrderListExtendModel) and their state.</summary>
        public List<JObject> TakeOutOrders = new List<JObject>();
        /// <summary>Wallet payments: {orderNumber, authcode, kind, paid, request}.</summary>
        public List<JObject> Payments = new List<JObject>();
        /// <summary>Renewal orders: recorded, never paid.</summary>
        public List<JObject> Renewals = new List<JObject>();
        public List<JObject> Printers = new List<JObject>();
        public List<JObject> PrinterAssociations = new List<JObject>();
        /// <summary>Software versions offered for update: {version, update_time, logs, files:[{name, content}]}.</summary>
        public List<JObject> Versions = new List<JObject>();
        public Dictionary<string, byte[]> Images = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, Session> Tokens = new Dictionary<string, Session>();

        private readonly Dictionary<string, long> ids = new Dictionary<string, long>();

        public static Store Load(string path)
        {
            var store = new Store();
            if (path == null || !File.Exists(path)) throw new FileNotFoundException("seed file not found", path);
            var seed = JObject.Parse(File.ReadAllText(path));

            store.Accounts = List(seed, "accounts");
            store.UserInfo = seed["userInfo"] as JObject ?? new JObject();
            store.UserConfig = seed["userConfig"] as JObject ?? new JObject();
            store.ModuleConfigs = List(seed, "moduleConfigs");
            var counters = seed["counters"] as JObject ?? new JObject();
            store.SerialNumber = counters.Value<long?>("serialNumber") ?? 1;
            store.MemberCode = counters.Value<long?>("memberCode") ?? 1;
            store.Categories = List(seed, "categories");
            store.Products = List(seed, "products");
            store.MoreBarcodes = List(seed, "moreBarcodes");
            store.BarcodeLibrary = List(seed, "barcodeLibrary");
            store.Tastes = List(seed, "tastes");
            store.Regions = List(seed, "regions");
            store.Tables = List(seed, "tables");
            store.Employees = List(seed, "employees");
            store.Members = List(seed, "members");
            store.Coupons = List(seed, "coupons");
            store.TakeOutOrders = List(seed, "takeOutOrders");
            store.Printers = List(seed, "printers");
            store.PrinterAssociations = List(seed, "printerAssociations");
            store.Sms = List(seed, "sms");
            store.Versions = List(seed, "versions");

            // Ids go on from the largest one the seed holds.
            store.SeedId("category", store.Categories, "productcategory_id", "productsubcategory_id");
            store.SeedId("product", store.Products, "product_id");
            store.SeedId("barcode", store.MoreBarcodes, "more_barcode_id");
            store.SeedId("member", store.Members, "member_id");
            store.SeedId("table", store.Tables, "sv_table_id");
            store.SeedId("printer", store.Printers, "sv_printer_id");
            store.SeedId("association", store.PrinterAssociations, "since_growth_id");
            store.SeedId("takeout", store.TakeOutOrders, "order_id");
            return store;
        }

        private static List<JObject> List(JObject seed, string name)
        {
            var ja = seed[name] as JArray;
            return ja == null ? new List<JObject>() : ja.OfType<JObject>().ToList();
        }

        private void SeedId(string kind, List<JObject> list, params string[] keys)
        {
            foreach (var jo in list)
                foreach (var key in keys)
                {
                    var v = Json.Long(jo, key);
                    if (v > Peek(kind)) ids[kind] = v;
                }
        }

        private long Peek(string kind)
        {
            long v;
            return ids.TryGetValue(kind, out v) ? v : 0;
        }

        /// <summary>Next id of a kind of record (1, 2, 3... after the seeded ones).</summary>
        public long NextId(string kind)
        {
            var v = Peek(kind) + 1;
            ids[kind] = v;
            return v;
        }

        public string ShopUserId
        {
            get { return UserInfo.Value<string>("user_id") ?? Accounts.Select(a => a.Value<string>("user_id")).FirstOrDefault() ?? ""; }
        }

        /// <summary>The session of a token, or null when it is unknown or has expired.</summary>
        public Session CheckToken(string token)
        {
            Session s;
            if (string.IsNullOrEmpty(token) || !Tokens.TryGetValue(token, out s)) return null;
            if (DateTime.Now - s.IssuedAt > TokenLifetime)
            {
                Tokens.Remove(token);
                return null;
            }
            return s;
        }

        public JObject Member(long id)
        {
            return Members.FirstOrDefault(m => Json.Long(m, "member_id") == id && !Json.Bool(m, "sv_isdelete"));
        }

        public JObject Product(long id)
        {
            return Products.FirstOrDefault(p => Json.Long(p, "product_id") == id);
        }

        public JObject Table(long id)
        {
            return Tables.FirstOrDefault(t => Json.Long(t, "sv_table_id") == id);
        }

        public JObject Bill(long id)
        {
            return Bills.FirstOrDefault(b => Json.Long(b, "sv_without_list_id") == id);
        }

        /// <summary>Open (not settled, not deleted) bills.</summary>
        public IEnumerable<JObject> OpenBills
        {
            get { return Bills.Where(b => !Json.Bool(b, "closed")); }
        }
    }

    /// <summary>Small readers over JObject that tolerate missing keys, nulls and numbers sent as text.</summary>
    public static class Json
    {
        public static string Str(JToken jo, string key)
        {
            var t = jo == null ? null : jo[key];
            return t == null || t.Type == JTokenType.Null ? "" : t.ToString();
        }

        public static long Long(JToken jo, string key)
        {
            long v;
            var s = Str(jo, key);
            if (long.TryParse(s, out v)) return v;
            double d;
            return double.TryParse(s, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out d) ? (long)d : 0;
        }

        public static double Num(JToken jo, string key)
        {
            double v;
            return double.TryParse(Str(jo, key), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out v) ? v : 0;
        }

        public static bool Bool(JToken jo, string key)
        {
            var s = Str(jo, key);
            return string.Equals(s, "true", StringComparison.OrdinalIgnoreCase) || s == "1";
        }

        /// <summary>A deep copy, so a reply never shares objects with the store.</summary>
        public static JObject Copy(JObject jo)
        {
            return (JObject)jo.DeepClone();
        }

        /// <summary>Page of a list; page numbers start at 1 (0 is taken as 1), size 0 means all.</summary>
        public static List<T> Page<T>(IEnumerable<T> list, int page, int size)
        {
            if (size <= 0) return list.ToList();
            if (page < 1) page = 1;
            return list.Skip((page - 1) * size).Take(size).ToList();
        }

        public static string Now()
        {
            return DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
        }
    }
}
