// Cloud API stand-in: the HttpListener server, its routing table and reply envelope.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ApiServer
{
    /// <summary>
    /// The HTTP side: an HttpListener on 127.0.0.1, a routing table (path, case-insensitive, to a
    /// handler) and the reply envelope. Tests start it in-process:
    /// <code>var s = new Server(); s.Start(port); ... s.MarkPaid(orderNumberOrAuthcode); s.Stop();</code>
    /// </summary>
    public class Server
    {
        private HttpListener listener;
        private Thread loop;
        private readonly Dictionary<string, Func<Request, Reply>> routes =
            new Dictionary<string, Func<Request, Reply>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The state, seeded from the data file. Handlers lock it for each request.</summary>
        public Store Store { get; }

        /// <summary>http://127.0.0.1:port/ once started.</summary>
        public string BaseUrl { get; private set; }

        /// <summary>Loads seed.json from beside the assembly.</summary>
        public Server() : this(Path.Combine(Path.GetDirectoryName(typeof(Server).Assembly.Location), "seed.json")) { }

        public Server(string seedPath)
        {
            Store = Store.Load(seedPath);
            LoginHandlers.Register(this);
            MemberHandlers.Register(this);
            ProductHandlers.Register(this);
            OrderHandlers.Register(this);
            TakeOutHandlers.Register(this);
            ReportHandlers.Register(this);
            PrintHandlers.Register(this);
            FileHandlers.Register(this);
            UpdateHandlers.Register(this);
        }

        /// <summary>Adds a route. The path is matched whole, without the query, ignoring case.</summary>
        internal void Map(string path, Func<Request, Reply> handler)
        {
            routes[Normalize(path)] = handler;
        }

        /// <summary>
        /// Adds a route that needs the login token in the query ("key"). A missing, unknown or
        /// expired token answers LoginEnum 10003 (令牌失效), which the client shows by name.
        /// </summary>
        internal void MapKey(string path, Func<Request, Session, Reply> handler)
        {
            Map(path, req =>
            {
                var session = Store.CheckToken(req.Q("key"));
                if (session == null) return Reply.Fail("10003", "令牌失效");
                return handler(req, session);
            });
        }

        public void Start(int port)
        {
            BaseUrl = "http://127.0.0.1:" + port + "/";
            listener = new HttpListener();
            listener.Prefixes.Add(BaseUrl);
            listener.Start();
            loop = new Thread(Listen) { IsBackground = true, Name = "ApiServer" };
            loop.Start();
        }

        public void Stop()
        {
            var l = listener;
            listener = null;
            if (l == null) return;
            try { l.Stop(); l.Close(); } catch (Exception) { }
        }

        /// <summary>
        /// Marks a wallet payment paid: a member top-up by WeChat/Alipay (its order number, the
        /// GUID the recharge answered with) or a settlement with a scanned pay code (that order
        /// number or the authcode). The pending work is done at once: the balance is credited, or
        /// the bill is settled. Returns false when no such pending payment exists.
        /// </summary>
        public bool MarkPaid(string orderNumberOrAuthcode)
        {
            lock (Store)
                return OrderHandlers.CompletePayment(Store, orderNumberOrAuthcode)
                       || MemberHandlers.CompletePayment(Store, orderNumberOrAuthcode);
        }

        /// <summary>
        /// What the take-out platform does when the rider hands an order over: the order out for
        /// delivery becomes completed. Returns false when no such order is out for delivery.
        /// </summary>
        public bool CompleteTakeOut(string orderId)
        {
            lock (Store)
                return TakeOutHandlers.Complete(Store, orderId);
        }

        /// <summary>Order numbers of the wallet payments still waiting, oldest first.</summary>
        public List<string> PendingPayments()
        {
            lock (Store)
                return Store.Payments.Where(p => !p.Value<bool>("paid")).Select(p => p.Value<string>("orderNumber")).ToList();
        }

        private void Listen()
        {
            var l = listener;
            while (l != null && l.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = l.GetContext(); }
                catch (Exception) { break; }
                ThreadPool.QueueUserWorkItem(_ => Handle(ctx));
            }
        }

        private void Handle(HttpListenerContext ctx)
        {
            Reply reply;
            try
            {
                var req = Request.From(ctx.Request);
                Func<Request, Reply> handler;
                if (routes.TryGetValue(req.Path, out handler))
                {
                    lock (Store) reply = handler(req);
                }
                else if (req.Path.StartsWith("/api/user/", StringComparison.OrdinalIgnoreCase) && req.Path.Count(c => c == '/') == 3)
                {
                    // /api/User/{token} (add, edit) and /api/user/{memberId} (get).
                    lock (Store) reply = MemberHandlers.ByPath(this, req, req.Path.Substring("/api/user/".Length));
                }
                else if (req.Path.StartsWith("/images/", StringComparison.OrdinalIgnoreCase))
                {
                    lock (Store) reply = FileHandlers.ServeImage(Store, req);
                }
                else if (req.Path.StartsWith("/update/", StringComparison.OrdinalIgnoreCase))
                {
                    lock (Store) reply = UpdateHandlers.ServeFile(Store, req);
                }
                else
                {
                    // An unknown path is a real 404: the client then reports "no network", which
                    // is what it would do against a server without that call.
                    reply = new Reply { Status = 404, Body = Encoding.UTF8.GetBytes("not found"), ContentType = "text/plain" };
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
                reply = Reply.Fail("服务器内部错误: " + ex.Message);
            }

            try
            {
                ctx.Response.StatusCode = reply.Status;
                ctx.Response.ContentType = reply.ContentType;
                ctx.Response.ContentLength64 = reply.Body.Length;
                ctx.Response.OutputStream.Write(reply.Body, 0, reply.Body.Length);
                ctx.Response.OutputStream.Close();
            }
            catch (Exception) { }
        }

        /// <summary>"/api//User/x/" and "api/User/x" both become "/api/User/x".</summary>
        internal static string Normalize(string path)
        {
            var parts = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            return "/" + string.Join("/", parts);
        }
    }

    /// <summary>One request: verb, normalized path, query (last value wins, case-insensitive keys), body.</summary>
    public class Request
    {
        public string Method;
        /// <summary>host:port the client called.</summary>
        public string Host;
        public string Path;
        public Dictionary<string, string> Query = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public string Body = "";

        public static Request From(HttpListenerRequest r)
        {
            var req = new Request { Method = r.HttpMethod.ToUpperInvariant(), Host = r.Url.Authority };
            var raw = r.RawUrl ?? "/";
            var q = raw.IndexOf('?');
            var path = q >= 0 ? raw.Substring(0, q) : raw;
            req.Path = Server.Normalize(Uri.UnescapeDataString(path));
            if (q >= 0) req.Query = ParseQuery(raw.Substring(q + 1));
            using (var reader = new StreamReader(r.InputStream, Encoding.UTF8))
                req.Body = reader.ReadToEnd();
            return req;
        }

        /// <summary>
        /// The client does not escape its values, so a value may hold '=' (setRow=a=b): each pair
        /// splits at its first '='.
        /// </summary>
        public static Dictionary<string, string> ParseQuery(string query)
        {
            var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var pair in query.Split('&'))
            {
                if (pair.Length == 0) continue;
                var eq = pair.IndexOf('=');
                var name = eq >= 0 ? pair.Substring(0, eq) : pair;
                var value = eq >= 0 ? pair.Substring(eq + 1) : "";
                result[Unescape(name)] = Unescape(value);
            }
            return result;
        }

        private static string Unescape(string s)
        {
            try { return Uri.UnescapeDataString(s); } catch (Exception) { return s; }
        }

        public string Q(string name)
        {
            string v;
            return Query.TryGetValue(name, out v) ? v : "";
        }

        public long QLong(string name, long fallback = 0)
        {
            long v;
            return long.TryParse(Q(name), out v) ? v : fallback;
        }

        public int QInt(string name, int fallback = 0)
        {
            int v;
            return int.TryParse(Q(name), out v) ? v : fallback;
        }

        public bool QBool(string name)
        {
            return string.Equals(Q(name), "true", StringComparison.OrdinalIgnoreCase) || Q(name) == "1";
        }

        public JToken Json()
        {
            if (string.IsNullOrWhiteSpace(Body)) return null;
            return JToken.Parse(Body);
        }

        public JObject JsonObject()
        {
            return Json() as JObject ?? new JObject();
        }
    }

    /// <summary>An HTTP answer. Business answers are always HTTP 200 with the envelope.</summary>
    public class Reply
    {
        public int Status = 200;
        public string ContentType = "application/json; charset=utf-8";
        public byte[] Body = new byte[0];

        public static Reply Json(JToken token)
        {
            return new Reply { Body = Encoding.UTF8.GetBytes(token.ToString(Formatting.None)) };
        }

        public static Reply Ok(object values = null, object errmsg = null)
        {
            return Envelope(true, errmsg, values);
        }

        public static Reply Fail(object errmsg, object values = null)
        {
            return Envelope(false, errmsg, values);
        }

        /// <summary>Post_settle reads its answer from "Result" instead of "values".</summary>
        public static Reply OkResult(object result, object values = null)
        {
            var reply = Envelope(true, null, values);
            var jo = JObject.Parse(Encoding.UTF8.GetString(reply.Body));
            jo["Result"] = result == null ? JValue.CreateNull() : JToken.FromObject(result);
            return Json(jo);
        }

        public static Reply Envelope(bool succeed, object errmsg, object values)
        {
            var jo = new JObject
            {
                { "succeed", succeed },
                { "errmsg", errmsg == null ? JValue.CreateNull() : JToken.FromObject(errmsg) },
                { "values", values == null ? JValue.CreateNull() : JToken.FromObject(values) }
            };
            return Json(jo);
        }
    }
}
