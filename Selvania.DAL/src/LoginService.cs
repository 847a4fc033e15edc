/*
 * Handles login and per-user settings against a remote HTTP API and a local SQLite store, all as
 * static methods that return a ResultInfo carrying IsSucc, Msg and optional Data. UpdateDatabase
 * brings local tables in line with a bundled JSON schema list, and LoadHotKey seeds missing
 * shortcut rows from another bundled JSON file. Userlogin signs the credentials, posts them, and
 * turns the reply into a token, user, salesclerk and check tuple. UserloginOffline and
 * UpdateLoginHistory use the local LoginHistory table as the fallback credential store. The config
 * update methods skip unchanged values and send only the changed ones to the server.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Resources;
using Selvania.Common;
using Selvania.Common.Extension;
using Selvania.Interfaces;
using Selvania.Model;
using Selvania.Model.Map;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Selvania.DAL
{
    /// <summary>
    /// 登陆相关
    /// </summary>
    public static class LoginService
    {
        /// <summary>
        /// 更新数据库
        /// </summary>
        /// <returns></returns>
        public static ResultInfo<bool> UpdateDatabase()
        {
            // IsSucc starts false and is set only at the end, so any early return or exception
            // reports failure.
            var result = new ResultInfo<bool>();
            try
            {
                // Reads the bundled sql.json resource, a JSON array whose items carry a table
                // "name" and its "sql" text.
                var sr = Application.GetResourceStream(new Uri("/MelveLor;component/Res/sql.json", UriKind.Relative));
                string sqlJson = null;
                using (StreamReader sw = new StreamReader(sr.Stream))
                {
                    sqlJson = sw.ReadToEnd();
                }

                JArray sqlItems = JArray.Parse(sqlJson);

                // Counts every failed statement, so one bad table does not stop the rest from
                // being processed, and messages accumulate in Msg.
                var errorCount = 0;
                //查询全部表
                var dt = SQLiteHelper.ExecuteDataTable(
                    "SELECT name,sql FROM sqlite_master WHERE type = 'table' AND name <> 'sqlite_sequence'");

                // The {0} placeholder takes a table name, which is quoted as an identifier in the
                // main schema.
                const string dropTable = "DROP TABLE IF EXISTS 'main'.'{0}';";

                foreach (var sqlItem in sqlItems)
                {
                    var tableName = sqlItem.GetString("name");
                    var sql = sqlItem.GetString("sql");

                    // Set true only when a table with the same name (ignoring case) exists and its
                    // stored sqlite_master text equals the JSON sql (also ignoring case); those
                    // tables are left untouched.
                    var isNewTable = false;
                    foreach (DataRow dr in dt.Rows)
                    {
                        if (tableName.Equals(dr["name"].ToObject<string>(), StringComparison.OrdinalIgnoreCase))
                        {
                            isNewTable = sql.Equals(dr["sql"].ToObject<string>(), StringComparison.OrdinalIgnoreCase);
                            break;
                        }
                    }

                    // Any other table, whether missing or with different definition text, falls
                    // through and is dropped and rebuilt, so its existing rows are lost.
                    if (isNewTable) continue;

                    //删除表
                    var dropSql = string.Format(dropTable, tableName) + sql;
                    // The drop and the item's sql text run together as one command string.
                    var res = SQLiteHelper.ExecuteNonQuery(dropSql);
                    if (!res.IsSucc)
                    {
                        result.Msg += res.Msg;
                        errorCount++;
                    }
                }

                //删除废弃数据表
                foreach (DataRow dr in dt.Rows)
                {
                    // Second pass over the table list read before the first pass, so tables just
                    // rebuilt are not seen again here.
                    var tableName = dr["name"].ToObject<string>();
                    // A local table whose name matches no JSON item (ignoring case) is dropped.
                    if (sqlItems.Any(q => q.GetString("name").Equals(tableName, StringComparison.OrdinalIgnoreCase)))
                    {
                        continue;
                    }

                    var dropSql = string.Format(dropTable, tableName);
                    var res = SQLiteHelper.ExecuteNonQuery(dropSql);
                    if (!res.IsSucc)
                    {
                        result.Msg += res.Msg;
                        errorCount++;
                    }
                }

                //删除过期的打印缓存
                var deleteCacheSql =
                    $"DELETE FROM FileCache WHERE ExpireDate < '{DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")}'";
                // Runs after the schema passes, so a rebuilt FileCache table is already in place;
                // rows whose ExpireDate text sorts before the current local time are removed.
                var deleteCacheRes = SQLiteHelper.ExecuteNonQuery(deleteCacheSql);
                if (!deleteCacheRes.IsSucc)
                {
                    result.Msg += deleteCacheRes.Msg;
                    errorCount++;
                }

                // Success only if the rebuild, drop and cache cleanup statements all succeeded;
                // Msg may still hold text when this is false.
                result.IsSucc = errorCount == 0;

                return result;
            }
            catch (Exception ex)
            {
                AppLogger.Error(ex.Message, ex);
                result.Msg = "更新数据库期间发成错误";
                return result;
            }
        }

        /// <summary>
        /// 获取登录历史记录
        /// </summary>
        /// <returns></returns>
        public static ResultInfo<List<LoginHistory>> GetLoginHistory()
        {
            var result = new ResultInfo<List<LoginHistory>>();
            try
            {
                using (var db = new Database())
                {
                    // Newest login first, by LastLoginTime.
                    result.Data = db.Set<LoginHistory>().OrderByDescending(q => q.LastLoginTime).ToList();
                }
                result.IsSucc = true;
                return result;
            }
            catch (Exception ex)
            {
                AppLogger.Error(ex.Message, ex);
                result.Msg = "获取用户登录历史记录时发出错误";
                return result;
            }
        }

        /// <summary>
        /// 检查登录
        /// </summary>
        /// <returns></returns>
        public static ResultInfo<Tuple<string, User, Salesclerk, Check>> Userlogin(string account, string md5_pwd)
        {
            var result = new ResultInfo<Tuple<string, User, Salesclerk, Check>>();
            try
            {
                #region 联网获取token

                // Request body for the online login; timestamp is the current time as produced by
                // TimerHelper.ConvertDateTimeInt, and the nonce is a fresh random number per call.
                var l = new L_LoginBasis
                {
                    userName = account,
                    timestamp = TimerHelper.ConvertDateTimeInt(DateTime.Now).ToString(),
                    nonce = CreateNonce(),
                    md5PassWord = md5_pwd,
                    operatingPlatform = "PC " + Global.Version,
                    systemName = Environment.OSVersion.Platform.ToString()
                };

                // Signature is computed from the password hash, timestamp and nonce, so it must be
                // set after all three fields are filled.
                l.signature = DataHelper.GetSignature(l.md5PassWord, l.timestamp, l.nonce);

                var checkRes = new HttpHelper().HttpPost<CheckResult>("/api/Login/UserLogin",
                    JsonConvert.SerializeObject(l));
                // Transport or HTTP failure: the helper's message is passed straight back.
                if (!checkRes.IsSucc)
                {
                    result.Msg = checkRes.Msg;
                    return result;
                }

                var checkResult = checkRes.Data;
                if (!checkResult.succeed || checkResult.values == null)
                {
                    // Server-side error messages that parse as a LoginEnum name are replaced by
                    // that enum's name; anything else becomes empty text in the error string.
                    result.Msg = "登陆错误" + checkResult.ToErrorMsg(msg =>
                    {
                        if (Enum.TryParse(msg, out LoginEnum enu))
                            return enu.ToString();
                        return string.Empty;
                    });
                    return result;
                }
                JObject val = checkResult.values;
                User user = checkResult.userInfo.ToUser();
                // The values object is read into Check, which supplies the access token and the
                // salesclerk fields below.
                var check = ((JToken) val).ToObject<Check>();

                var token = check.access_token;
                var salesclerk = new Salesclerk
                {
                    OnlineId = check.salesclerk_id.ToObject<long>(),
                    UserId = check.user_id,
                    Account = account,
                    Name = check.sv_employee_name,
                };

                // Permissions are parsed only for a nonzero salesclerk id with a non-empty
                // privilege string; otherwise Permission keeps whatever the new Salesclerk held.
                if (salesclerk.OnlineId != 0 && !string.IsNullOrEmpty(check.sp_salesclerk_privilege))
                    salesclerk.Permission = check.sp_salesclerk_privilege.ParseJsonStr<Permission>();
                // PermissionJson is always refreshed from Permission, whether or not it was parsed
                // above.
                salesclerk.PermissionJson = JsonConvert.SerializeObject(salesclerk.Permission);

                #endregion

                // Tuple order is token, user, salesclerk, check.
                result.Data = new Tuple<string, User, Salesclerk, Check>(token, user, salesclerk, check);
                result.IsSucc = true;
                return result;
            }
            catch (Exception ex)
            {
                AppLogger.Error(ex.Message, ex);
                result.Msg = "检查登录期间，程序发生错误";
                return result;
            }
        }

        /// <summary>
        /// 生成随机数
        /// </summary>
        /// <returns></returns>
        private static string CreateNonce()
        {
            // Four random bytes from the cryptographic generator form one 32-bit integer.
            var bytes = new byte[4];
            using (var rng = new RNGCryptoServiceProvider())
            {
                rng.GetBytes(bytes);
            }

            // Masking with int.MaxValue clears the sign bit, so the result is 0 to 2147483647; for
            // example bytes FF FF FF FF give -1, which masks to 2147483647.
            return (BitConverter.ToInt32(bytes, 0) & int.MaxValue).ToString();
        }

        /// <summary>
        /// 离线登录
        /// </summary>
        /// <returns></returns>
        public static ResultInfo<bool> UserloginOffline(string account, string md5_pwd)
        {
            var result = new ResultInfo<bool>();
            try
            {
                //离线登录
                using (var db = new Database())
                {
                    // Offline login succeeds only when a saved history row has the same account
                    // and exactly the same password hash; no match gives IsSucc false with an
                    // empty Msg.
                    var hisUser = db.Set<LoginHistory>()
                        .Where(q => q.Account == account && q.Md5Password == md5_pwd).FirstOrDefault();
                    result.IsSucc = hisUser != null;
                }

                return result;
            }
            catch (Exception ex)
            {
                AppLogger.Error(ex.Message, ex);
                result.Msg = "离线登录期间，程序发生错误";
                return result;
            }
        }

        /// <summary>
        /// 更新登录历史记录
        /// </summary>
        /// <returns></returns>
        public static ResultInfo<bool> UpdateLoginHistory(LoginHistory user)
        {
            var result = new ResultInfo<bool>();
            // The caller's password is kept here so the finally block can put it back after it is
            // cleared for storage.
            var pwd = user.Password;
            try
            {
                user.LastLoginTime = DateTime.Now;
                // When the user chose not to save the password, it is nulled before the row is
                // written.
                if (!user.IsSave)
                    user.Password = null;

                int res = 0;
                using (var db = new Database())
                {
                    // Looks for the most recent row with the same account and user id; at most one
                    // row is written per pair by this method.
                    var his = db.Set<LoginHistory>().Where(q => q.Account == user.Account && q.UserId == user.UserId)
                        .OrderByDescending(q => q.LastLoginTime).FirstOrDefault();
                    if (his == null)
                    {
                        // A new row takes its OfflineId from db.Id for the LoginHistory table.
                        user.OfflineId = db.Id("LoginHistory");
                        res = db.Add(user);
                    }
                    else
                    {
                        // Reusing the found row's OfflineId makes Update overwrite that row
                        // instead of adding another.
                        user.OfflineId = his.OfflineId;
                        res = db.Update(user);
                    }
                }

                result.IsSucc = res > 0;
                return result;
            }
            catch (Exception ex)
            {
                AppLogger.Error(ex.Message, ex);
                result.Msg = "更新用户登录记录期间，程序发生错误";
                return result;
            }
            finally
            {
                // Runs on success and on exception, so the caller's LoginHistory object always
                // leaves with its original password.
                user.Password = pwd;
            }
        }


        /// <summary>
        /// 获取用户配置
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        public static ResultInfo<User> GetUserConfig(string token)
        {
            var res = new ResultInfo<User>();
            try
            {
                // The token goes in the query with isFind=true and the body is empty.
                var url = $"/api/Login/Islogin?key={token}&isFind=true";
                var checkRes = new HttpHelper().HttpPost<sv_userinfo>(url, string.Empty);
                if (!checkRes.IsSucc)
                {
                    res.Msg = checkRes.Msg;
                    return res;
                }

                // Data comes from converting the returned sv_userinfo with ToUser.
                res.Data = checkRes.Data.ToUser();
                res.IsSucc = true;
                return res;
            }
            catch (Exception ex)
            {
                AppLogger.Error(ex.Message, ex);
                res.Msg = "获取用户配置期间，应用程序发出错误";
                return res;
            }
        }

        /// <summary>
        /// 离线情况下，更新配置
        /// </summary>
        /// <param name="config"></param>
        /// <returns></returns>
        public static ResultInfo<bool> UpdateUserConfigOffline(UserConfig config)
        {
            var result = new ResultInfo<bool>();
            try
            {
                var res = 0;
                using (var db = new Database())
                {
                    // The local config is matched on UserId alone; an existing row's OfflineId is
                    // copied so Update replaces it, and a new config is added with the OfflineId
                    // it already carries.
                    var but = db.Set<UserConfig>().Where(q => q.UserId == config.UserId).FirstOrDefault();
                    if (but == null)
                    {
                        res = db.Add(config);
                    }
                    else
                    {
                        config.OfflineId = but.OfflineId;
                        res = db.Update(config);
                    }
                }

                // A write count of zero or less counts as failure.
                if (res <= 0)
                    result.Msg = "更新用户配置失败";
                else
                    result.IsSucc = true;
                return result;
            }
            catch (Exception ex)
            {
                AppLogger.Error(ex.Message, ex);
                result.Msg = "更新用户配置期间，应用程序发生异常";
                return result;
            }
        }


        /// <summary>
        /// 保存用户配置
        /// </summary>
        /// <param name="token"></param>
        /// <param name="list"></param>
        /// <returns></returns>
        public static ResultInfo<bool> SaveUserConfigs(string token, List<UserModuleConfigOnline> list)
        {
            var res = new ResultInfo<bool>();
            // Null or empty lists are rejected before any network call.
            if (list == null || list.Count == 0)
            {
                res.Msg = "配置不能为空";
                return res;
            }

            var url = "/api/TakeOutFood/SaveConfigdetailByList?key=" + token;
            // Each item is converted with ToUserModuleConfigdetailModel and the whole set is
            // posted as one JSON array; this method has no catch, so exceptions reach the caller.
            var checkRes = new HttpHelper().HttpPost<CheckResult>(url,
                JsonConvert.SerializeObject(list.Select(q => q.ToUserModuleConfigdetailModel())));
            if (!checkRes.IsSucc)
            {
                res.Msg = checkRes.Msg;
                return res;
            }

            var result = checkRes.Data;
            if (!result.succeed)
            {
                res.Msg = "保存配置失败" + result.ToErrorMsg();
                return res;
            }

            res.IsSucc = true;
            return res;
        }

        /// <summary>
        /// 更新用户配置值
        /// </summary>
        /// <param name="token"></param>
        /// <param name="module_code"></param>
        /// <param name="config_code"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static ResultInfo<bool> UpdateUserConfigValue(string token, string module_code, string config_code,
            string value)
        {
            var res = new ResultInfo<bool>();
            // The config detail comes from the registered IUserManager for this module and config
            // code.
            var config = Global.Ioc<IUserManager>().GetOrCreateUserConfigDetail(module_code, config_code);
            if (config == null)
            {
                res.Msg = "读取用户功能配置失败";
                return res;
            }

            // An unchanged value returns success without contacting the server.
            if (config.Value == value)
            {
                res.IsSucc = true;
                return res;
            }

            config.Value = value;
            var url = "/api/TakeOutFood/SaveConfigdetailList?key=" + token;
            // Posts a single converted detail object, unlike the batch path which posts an array.
            var checkRes = new HttpHelper().HttpPost<CheckResult>(url,
                JsonConvert.SerializeObject(config.ToUserModuleConfigdetailModel()));
            if (!checkRes.IsSucc)
            {
                res.Msg = checkRes.Msg;
                return res;
            }

            if (!checkRes.Data.succeed) res.Msg = "保存配置失败 " + checkRes.Data.ToErrorMsg();
            else res.IsSucc = true;
            return res;
        }

        /// <summary>
        /// 更新用户配置值
        /// </summary>
        /// <param name="token"></param>
        /// <param name="tuples"></param>
        /// <returns></returns>
        public static ResultInfo<bool> UpdateUserConfigsValue(string token, List<Tuple<string, string, string>> tuples)
        {
            var res = new ResultInfo<bool>();
            if (tuples == null || tuples.Count == 0)
            {
                res.Msg = "配置不能为空";
                return res;
            }

            try
            {
                var saveConfigs = new List<UserModuleConfigOnline>();
                // Each tuple is module code, config code and new value; only details whose value
                // actually changes are collected.
                foreach (var q in tuples)
                {
                    var config = Global.Ioc<IUserManager>().GetOrCreateUserConfigDetail(q.Item1, q.Item2);
                    if (config.Value == q.Item3) continue;
                    config.Value = q.Item3;
                    saveConfigs.Add(config);
                }

                // Unlike the single-value method, having nothing to change here is reported as
                // failure with a message, not as success.
                if (saveConfigs.Count == 0)
                {
                    res.Msg = "不需要保存，因为您没有修改！";
                    return res;
                }

                // Replaces res entirely, so the batch save's result and message are what the
                // caller gets.
                res = SaveUserConfigs(token, saveConfigs);

                return res;
            }
            catch (Exception ex)
            {
                AppLogger.Error(ex.Message, ex);
                res.Msg = "更新用户配置期间，应用程序发出错误";
                return res;
            }
        }

        /// <summary>
        /// 更新功能配置是否开启
        /// </summary>
        /// <param name="token"></param>
        /// <param name="module_code"></param>
        /// <param name="config_code"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static ResultInfo<bool> UpdateUserConfigIsEnable(string token, string module_code, string config_code,
            bool value)
        {
            var res = new ResultInfo<bool>();
            var config = Global.Ioc<IUserManager>().GetOrCreateUserConfigDetail(module_code, config_code);
            if (config == null)
            {
                res.Msg = "读取用户功能配置失败";
                return res;
            }

            // Same flow as UpdateUserConfigValue, but compares and sets IsEnabled instead of
            // Value.
            if (config.IsEnabled == value)
            {
                res.IsSucc = true;
                return res;
            }

            config.IsEnabled = value;
            var url = "/api/TakeOutFood/SaveConfigdetailList?key=" + token;
            var checkRes = new HttpHelper().HttpPost<CheckResult>(url,
                JsonConvert.SerializeObject(config.ToUserModuleConfigdetailModel()));
            if (!checkRes.IsSucc)
            {
                res.Msg = checkRes.Msg;
                return res;
            }

            if (!checkRes.Data.succeed) res.Msg = "保存配置失败 " + checkRes.Data.ToErrorMsg();
            else res.IsSucc = true;
            return res;
        }


        /// <summary>
        /// 更新功能配置是否开启
        /// </summary>
        /// <param name="token"></param>
        /// <param name="tuples"></param>
        /// <returns></returns>
        public static ResultInfo<bool> UpdateUserConfigsIsEnable(string token,
            List<Tuple<string, string, bool>> tuples)
        {
            var res = new ResultInfo<bool>();
            if (tuples == null || tuples.Count == 0)
            {
                res.Msg = "配置不能为空";
                return res;
            }

            try
            {
                var saveConfigs = new List<UserModuleConfigOnline>();
                // Each tuple is module code, config code and new enabled flag; unchanged flags are
                // skipped.
                foreach (var q in tuples)
                {
                    var config = Global.Ioc<IUserManager>().GetOrCreateUserConfigDetail(q.Item1, q.Item2);
                    if (config.IsEnabled == q.Item3) continue;
                    config.IsEnabled = q.Item3;
                    saveConfigs.Add(config);
                }

                // No changed flags is reported as failure with a message.
                if (saveConfigs.Count == 0)
                {
                    res.Msg = "不需要保存，因为您没有修改！";
                    return res;
                }

                res = SaveUserConfigs(token, saveConfigs);

                return res;
            }
            catch (Exception ex)
            {
                AppLogger.Error(ex.Message, ex);
                res.Msg = "更新用户配置期间，应用程序发出错误";
                return res;
            }
        }

        /// <summary>
        /// 修改密码
        /// </summary>
        /// <param name="token"></param>
        /// <param name="old_pwd"></param>
        /// <param name="new_pwd"></param>
        /// <param name="phone"></param>
        /// <param name="salesclerkId"></param>
        /// <returns></returns>
        public static ResultInfo<bool> ChangePassword(string token, string old_pwd, string new_pwd, string phone,
            string salesclerkId)
        {
            var res = new ResultInfo<bool>();
            // Every query value is escaped; null or empty values become empty parameters.
            var url = $"/api/User/ChangePwd?key={EscapeQueryValue(token)}&oldPassword={EscapeQueryValue(old_pwd)}&newPassword={EscapeQueryValue(new_pwd)}&mobile={EscapeQueryValue(phone)}&sp_salesclerkid={EscapeQueryValue(salesclerkId)}";
            var checkRes = new HttpHelper().HttpGet<CheckResult>(url);
            if (!checkRes.IsSucc)
            {
                res.Msg = checkRes.Msg;
                return res;
            }

            var result = checkRes.Data;
            if (!result.succeed)
            {
                res.Msg = "修改密码失败" + result.ToErrorMsg();
                return res;
            }

            // Chained assignment sets both Data and IsSucc to true.
            res.Data = res.IsSucc = true;
            return res;
        }

        /// <summary>
        /// 对查询参数值进行编码
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string EscapeQueryValue(string value)
        {
            // Percent-encodes the value so characters such as spaces or ampersands cannot break
            // the query; for example "a b&c" becomes "a%20b%26c".
            return string.IsNullOrEmpty(value) ? string.Empty : Uri.EscapeDataString(value);
        }

        /// <summary>
        /// 加载快捷键
        /// </summary>
        /// <returns></returns>
        public static ResultInfo<List<HotKey>> LoadHotKey()
        {
            var res = new ResultInfo<List<HotKey>>();
            try
            {
                List<HotKey> list = null;
                // Default shortcut definitions come from the bundled HotKeys.json, read as UTF-8.
                StreamResourceInfo sr = Application.GetResourceStream(new Uri("/MelveLor;component/Res/HotKeys.json",
                    UriKind.Relative));
                using (var sw = new StreamReader(sr.Stream, Encoding.UTF8))
                {
                    var json = sw.ReadToEnd();
                    list = JsonConvert.DeserializeObject<List<HotKey>>(json);
                }

                using (var db = new Database())
                {
                    // Existing shortcuts for the current user; a default is added only when no
                    // stored row has the same Name.
                    var userList = db.Set<HotKey>().Where(q => q.UserId == Global.Setting.User.UserId).ToList();
                    var addList = new List<HotKey>();
                    foreach (var item in list)
                    {
                        if (!userList.Any(q => q.Name == item.Name)) addList.Add(item);
                    }

                    if (addList.Count > 0)
                    {
                        var res1 = 0;
                        // OfflineIds for new rows run on from db.Id; if it returns 10, two missing
                        // keys get 10 and 11.
                        var offlineId = db.Id("HotKey");
                        foreach (var q in addList)
                        {
                            // Each added default is tied to the current user and enabled before it
                            // is written.
                            q.OfflineId = offlineId++;
                            q.UserId = Global.Setting.User.UserId;
                            q.IsEnabled = true;
                            res1 = db.Add(q);
                            // The first failed insert stops the loop and returns failure; rows
                            // already added stay stored.
                            if (res1 <= 0)
                            {
                                res.Msg = "新增快捷键失败";
                                return res;
                            }

                            // Added rows join the in-memory list so the result includes them
                            // without a second query.
                            userList.Add(q);
                        }
                    }

                    // The result is ordered by Sort, highest first.
                    res.Data = userList.OrderByDescending(q => q.Sort).ToList();
                }

                res.IsSucc = true;
                return res;
            }
            catch (Exception ex)
            {
                AppLogger.Error(ex.Message, ex);
                res.Msg = "加载快捷键期间，应用程序发生异常！";
                return res;
            }
        }


        /// <summary>
        /// 续费升级预览
        /// </summary>
        /// <returns></returns>
        public static ResultInfo<BitmapImage> AppDecOrderUpdatePre(string data)
        {
            var res = new ResultInfo<BitmapImage>();
            try
            {
                // The data string is sent both as the query string and as the request body.
                var url = "/api/Login/AppDecOrderUpdatePre?" + data;
                var checkRes = new HttpHelper().HttpPost<CheckResult>(url, data);
                if (!checkRes.IsSucc)
                {
                    res.Msg = checkRes.Msg;
                    return res;
                }

                var checkResult = checkRes.Data;
                if (!checkResult.succeed || checkResult.values == null)
                {
                    res.Msg = "续费升级失败" + checkResult.ToErrorMsg();
                    return res;
                }

                // The values field is expected to be a data URI string holding the image.
                var d = (string) checkResult.values.ToString();
                // Everything up to and including "base64," is cut off; for example
                // "data:image/png;base64,iVBOR" leaves "iVBOR". If the marker is missing, IndexOf
                // gives -1 and the first 6 characters are dropped instead.
                d = d.Substring(d.IndexOf("base64,") + 7);
                // The remaining Base64 text is decoded into the returned image.
                res.Data = ImageHelper.Base64ToBitmapImage(d);
                res.IsSucc = true;
                return res;
            }
            catch (Exception ex)
            {
                AppLogger.Error(ex.Message, ex);
                res.Msg = "检查登录期间，程序发生错误";
                return res;
            }
        }
    }
}
