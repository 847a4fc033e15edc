// Cloud API stand-in: sign-in, account, shop configuration and serial-number calls.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;

namespace ApiServer
{
    /// <summary>
    /// Sign-in, account and configuration calls (LoginService): UserLogin,
    /// SaveConfigdetailByList / SaveConfigdetailList, ChangePwd, AppDecOrderUpdatePre, and the
    /// serial numbers (GetUserPage).
    /// </summary>
    public static class LoginHandlers
    {
        /// <summary>
        /// The login signature the client computes in DataHelper.GetSignature(md5PassWord,
        /// timestamp, nonce): lowercase hex MD5 of the UTF-8 text md5PassWord + timestamp + nonce.
        /// </summary>
        public static string Signature(string md5PassWord, string timestamp, string nonce)
        {
            return Md5(md5PassWord + timestamp + nonce);
        }

        public static string Md5(string text)
        {
            using (var md5 = MD5.Create())
            {
                var bytes = md5.ComputeHash(Encoding.UTF8.GetBytes(text ?? ""));
                return string.Concat(bytes.Select(b => b.ToString("x2")));
            }
        }

        /// <summary>The client's TimerHelper.ConvertDateTimeInt(DateTime.Now).</summary>
        public static long UnixNow()
        {
            return (long)(DateTime.Now - new DateTime(1970, 1, 1).ToLocalTime()).TotalSeconds;
        }

        public static void Register(Server server)
        {
            var store = server.Store;
            server.Map("/api/Login/UserLogin", req => UserLogin(store, req));
            server.MapKey("/api/TakeOutFood/SaveConfigdetailByList", (req, s) =>
            {
                var ja = req.Json() as JArray;
                if (ja == null) return Reply.Fail("配置不能为空");
                foreach (var item in ja.OfType<JObject>()) SaveConfig(store, item);
                return Reply.Ok(true);
            });
            server.MapKey("/api/TakeOutFood/SaveConfigdetailList", (req, s) =>
            {
                var jo = req.Json() as JObject;
                if (jo == null) return Reply.Fail("配置不能为空");
                SaveConfig(store, jo);
                return Reply.Ok(true);
            });
            server.MapKey("/api/User/ChangePwd", (req, s) => ChangePassword(req, s));
            server.Map("/api/Login/AppDecOrderUpdatePre", req => RenewalOrder(store, req));
            server.MapKey("/System/GetUserPage", (req, s) => Reply.Ok(UserConfigNow(store)));
        }

        private static Reply UserLogin(Store store, Request req)
        {
            var l = req.JsonObject();
            var userName = Json.Str(l, "userName");
            var md5PassWord = Json.Str(l, "md5PassWord");
            var timestamp = Json.Str(l, "timestamp");
            var nonce = Json.Str(l, "nonce");

            // Integrity first: the signature covers the password hash, the time and the nonce.
            if (!string.Equals(Json.Str(l, "signature"), Signature(md5PassWord, timestamp, nonce), StringComparison.OrdinalIgnoreCase))
                return Reply.Fail("10005", "数据完整性检查不通过");
            long ts;
            if (!long.TryParse(timestamp, out ts) || Math.Abs(UnixNow() - ts) > store.SignatureWindow.TotalSeconds)
                return Reply.Fail("10006", "签名时间戳失效");

            var account = store.Accounts.FirstOrDefault(a => string.Equals(Json.Str(a, "userName"), userName, StringComparison.OrdinalIgnoreCase));
            if (account == null) return Reply.Fail("10002", "登录帐号错误");
            if (!string.Equals(PasswordMd5(account), md5PassWord, StringComparison.OrdinalIgnoreCase))
                return Reply.Fail("10001", "密码错误");

            var token = Guid.NewGuid().ToString("N");
            store.Tokens[token] = new Session { Token = token, Account = account, IssuedAt = DateTime.Now };

            var values = new JObject
            {
                { "access_token", token },
                { "salesclerk_id", account["salesclerk_id"] ?? 0 },
                { "user_id", Json.Str(account, "user_id") },
                { "sv_employee_name", Json.Str(account, "sv_employee_name") },
                { "sp_salesclerk_privilege", Json.Str(account, "sp_salesclerk_privilege") }
            };
            var reply = new JObject
            {
                { "succeed", true },
                { "errmsg", JValue.CreateNull() },
                { "values", values },
                { "userInfo", UserInfo(store) }
            };
            return Reply.Json(reply);
        }

        /// <summary>An account stores either "password" (plain) or "md5" (after ChangePwd).</summary>
        private static string PasswordMd5(JObject account)
        {
            var md5 = Json.Str(account, "md5");
            return md5.Length > 0 ? md5 : Md5(Json.Str(account, "password"));
        }

        /// <summary>
        /// The userInfo (sv_userinfo) of the login: the seeded user and shop fields, with the
        /// current sv_userconfig under "userconfig" (holding the serial number) and the module
        /// configs as stored now under "UserModuleConfigs", in the client's UserModuleConfigOnline shape.
        /// </summary>
        public static JObject UserInfo(Store store)
        {
            var info = Json.Copy(store.UserInfo);
            info["userconfig"] = UserConfigNow(store);
            info["UserModuleConfigs"] = new JArray(store.ModuleConfigs.Select(c => ModuleConfigOnline(store, c)));
            return info;
        }

        /// <summary>
        /// A stored UserModuleConfigdetailModel as the client's UserModuleConfigOnline: the value
        /// travels as text (a JSON value that is not a string as its JSON text).
        /// </summary>
        private static JObject ModuleConfigOnline(Store store, JObject c)
        {
            var value = c["sv_detail_value"];
            return new JObject
            {
                { "OnlineId", Json.Long(c, "sv_user_configdetail_id") },
                { "UserId", store.ShopUserId },
                { "GroupId", Json.Long(c, "sv_user_module_config_id") },
                { "GroupCode", Json.Str(c, "sv_user_module_code") },
                { "ConfigId", Json.Long(c, "sv_user_config_id") },
                { "ConfigCode", Json.Str(c, "sv_user_config_code") },
                { "Value", value == null || value.Type == JTokenType.Null ? JValue.CreateNull()
                    : new JValue(value.Type == JTokenType.String ? (string)value : value.ToString(Newtonsoft.Json.Formatting.None)) },
                { "IsEnabled", Json.Bool(c, "sv_detail_is_enable") },
                { "Remarks", Json.Str(c, "sv_remark") }
            };
        }

        /// <summary>sv_userconfig with the current order serial number in sv_uc_serialnumber.</summary>
        public static JObject UserConfigNow(Store store)
        {
            var config = Json.Copy(store.UserConfig);
            config["user_id"] = store.ShopUserId;
            config["sv_uc_serialnumber"] = store.SerialNumber;
            return config;
        }

        /// <summary>
        /// Stores one UserModuleConfigdetailModel: matched by sv_user_configdetail_id, else by
        /// sv_user_config_id, else by the pair of codes; its keys overwrite the stored ones.
        /// </summary>
        private static void SaveConfig(Store store, JObject item)
        {
            JObject found = null;
            var detailId = Json.Long(item, "sv_user_configdetail_id");
            var configId = Json.Long(item, "sv_user_config_id");
            if (detailId != 0) found = store.ModuleConfigs.FirstOrDefault(c => Json.Long(c, "sv_user_configdetail_id") == detailId);
            if (found == null && configId != 0) found = store.ModuleConfigs.FirstOrDefault(c => Json.Long(c, "sv_user_config_id") == configId);
            if (found == null)
                found = store.ModuleConfigs.FirstOrDefault(c =>
                    string.Equals(Json.Str(c, "sv_user_module_code"), Json.Str(item, "sv_user_module_code"), StringComparison.OrdinalIgnoreCase) &&
                    string.Equals(Json.Str(c, "sv_user_config_code"), Json.Str(item, "sv_user_config_code"), StringComparison.OrdinalIgnoreCase));
            if (found == null)
            {
                found = new JObject();
                store.ModuleConfigs.Add(found);
                item["sv_user_configdetail_id"] = store.NextId("configdetail") + 100000;
            }
            foreach (var p in item.Properties())
            {
                // Zero ids sent by a new item don't replace the stored ones.
                if (p.Name.EndsWith("_id") && Json.Long(item, p.Name) == 0 && found[p.Name] != null) continue;
                found[p.Name] = p.Value.DeepClone();
            }
        }

        private static Reply ChangePassword(Request req, Session s)
        {
            var account = s.Account;
            var oldPwd = req.Q("oldPassword");
            var newPwd = req.Q("newPassword");
            if (string.IsNullOrEmpty(newPwd)) return Reply.Fail("新密码不能为空");
            var current = PasswordMd5(account);
            // The old password may come plain or as its MD5.
            if (!string.Equals(current, oldPwd, StringComparison.OrdinalIgnoreCase) &&
                !string.Equals(current, Md5(oldPwd), StringComparison.OrdinalIgnoreCase))
                return Reply.Fail("原密码错误");
            account["md5"] = IsMd5(newPwd) ? newPwd.ToLowerInvariant() : Md5(newPwd);
            account.Remove("password");
            return Reply.Ok(true);
        }

        private static bool IsMd5(string s)
        {
            return s.Length == 32 && s.All(c => Uri.IsHexDigit(c));
        }

        /// <summary>
        /// Licence renewal/upgrade: records the request and answers the payment QR as a PNG
        /// data URL. Nothing here or anywhere marks a renewal paid, so the licence is not extended.
        /// </summary>
        private static Reply RenewalOrder(Store store, Request req)
        {
            // The same query string travels in the URL and as the body.
            var data = req.Query.Count > 0 ? req.Query : Request.ParseQuery(req.Body ?? "");
            string storeId, countText;
            data.TryGetValue("storeId", out storeId);
            data.TryGetValue("order_count", out countText);
            int count;
            if (string.IsNullOrEmpty(storeId) || storeId != store.ShopUserId) return Reply.Fail("店铺不存在");
            if (!int.TryParse(countText, out count) || count <= 0) return Reply.Fail("购买数量不正确");

            var orderNumber = "R" + DateTime.Now.ToString("yyyyMMddHHmmss") + store.NextId("renewal");
            var renewal = new JObject { { "orderNumber", orderNumber }, { "paid", false }, { "date", Json.Now() } };
            foreach (var kv in data) renewal[kv.Key] = kv.Value;
            store.Renewals.Add(renewal);

            return Reply.Ok("data:image/png;base64," + Convert.ToBase64String(Png.Pattern(orderNumber)));
        }
    }

    /// <summary>A tiny PNG writer: a black-and-white grid drawn from a text's hash (a QR stand-in).</summary>
    public static class Png
    {
        public static byte[] Pattern(string text)
        {
            const int cells = 21, scale = 6, size = cells * scale;
            var hash = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(text));
            var raw = new MemoryStream();
            for (int y = 0; y < size; y++)
            {
                raw.WriteByte(0); // filter: none
                for (int x = 0; x < size; x++)
                {
                    int cx = x / scale, cy = y / scale, bit = cy * cells + cx;
                    bool black = (hash[(bit / 8) % hash.Length] >> (bit % 8) & 1) == 1;
                    raw.WriteByte(black ? (byte)0 : (byte)255);
                }
            }
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            var ihdr = new MemoryStream();
            WriteInt(ihdr, size); WriteInt(ihdr, size);
            ihdr.Write(new byte[] { 8, 0, 0, 0, 0 }, 0, 5); // 8-bit greyscale
            Chunk(png, "IHDR", ihdr.ToArray());
            Chunk(png, "IDAT", Zlib(raw.ToArray()));
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        private static byte[] Zlib(byte[] data)
        {
            var ms = new MemoryStream();
            ms.WriteByte(0x78); ms.WriteByte(0x9C);
            using (var deflate = new DeflateStream(ms, CompressionMode.Compress, true))
                deflate.Write(data, 0, data.Length);
            uint a = 1, b = 0;
            foreach (var d in data) { a = (a + d) % 65521; b = (b + a) % 65521; }
            WriteInt(ms, (int)((b << 16) | a));
            return ms.ToArray();
        }

        private static void Chunk(Stream s, string type, byte[] data)
        {
            WriteInt(s, data.Length);
            var typeBytes = Encoding.ASCII.GetBytes(type);
            s.Write(typeBytes, 0, 4);
            s.Write(data, 0, data.Length);
            uint crc = 0xFFFFFFFF;
            foreach (var d in typeBytes.Concat(data))
            {
                crc ^= d;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }
            WriteInt(s, (int)(crc ^ 0xFFFFFFFF));
        }

        private static void WriteInt(Stream s, int v)
        {
            s.WriteByte((byte)(v >> 24)); s.WriteByte((byte)(v >> 16)); s.WriteByte((byte)(v >> 8)); s.WriteByte((byte)v);
        }
    }
}
