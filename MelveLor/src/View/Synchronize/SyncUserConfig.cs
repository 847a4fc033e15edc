/*
 * Loads the logged-in user with shop, user configuration, salesclerk and module settings, either
 * from the server through a login call or from the local database, and publishes them to
 * Global.Setting. Server results are saved back to local tables so a later offline login can read
 * them. Sync picks the path: a foreground call blocks on SyncFunc, while background calls run on a
 * worker thread and hand results to the UI dispatcher, which runs UpdateGlobal and then
 * UpdateDatabase. ReadDatabase finds the user by the same account and MD5 password that SyncFunc
 * stamps onto it.
 */
using Selvania.Common;
using Selvania.Common.Extension;
using Selvania.Common.Synchronize;
using Selvania.DAL;
using Selvania.Interfaces;
using Selvania.Model;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Threading;
using Map = Selvania.Model.Map;

namespace MelveLor.View.Synchronize
{
    /// <summary>
    /// 用户信息&用户配置:
    /// 1.联网阻塞获取。
    /// 2.读取本地数据。
    /// 3.UI数据回调
    /// 4.本地写数据
    /// </summary>
    internal sealed class SyncUserConfig : SynchronizeBase<User>, IUserManager
    {
        #region 参数
        public override bool IsBackground 
        { 
            // Until something assigns a value this reads as true, so Sync takes a background path
            // unless a caller sets it to false.
            get => isBackground ?? true;
            set => isBackground = value; 
        }
        private bool? isBackground;
        #endregion

        #region 联网
        public override ResultInfo<User> Sync()
        {
            // Foreground mode is the only path that returns data to the caller. The caller must
            // then apply the result itself, because nothing here calls UpdateGlobal on it.
            if (!IsBackground)
                return SyncFunc();
            if (IsJustLogin)
            {
                // Right after login no server call is made; the user already in
                // Global.Setting.User is only written to the database.
                ThreadHelper.QueueUserWorkItem(() =>
                 {
                     UpdateDatabase(Global.Setting.User, canDelete: true);
                 });
            }
            else
            {
                // Otherwise the login is repeated on a worker thread under
                // ThreadHelper.DefaultLock. A failed result is dropped without touching global
                // state or the database.
                ThreadHelper.QueueUserWorkItemWithLock(() =>
                {
                    ResultInfo<User> result = SyncFunc();
                    if (!result.IsSucc)
                        return;
                    DispatcherHelper.BeginInvoke((user) =>
                    {
                        // Memory is updated before the save, so the UI sees server data even if
                        // UpdateDatabase then fails.
                        UpdateGlobal(user, canDelete: true);
                        UpdateDatabase(user, canDelete: true);
                    }, result.Data, DispatcherPriority.Normal);//读取用户数据，注意这里需要调成相对优先级，防止被下面的界面刷新代码卡死
                }, ThreadHelper.DefaultLock);
            }

            // Both background paths deliver their data through Global.Setting rather than through
            // this return value.
            return null;
        }

        private ResultInfo<User> SyncFunc()
        {
            ResultInfo<User> result = new ResultInfo<User>();

            // The returned tuple holds the token in Item1, the user in Item2 and the salesclerk in
            // Item3, as used below.
            var r = LoginService.Userlogin(Global.Setting.Login.Account, Global.Setting.Login.Md5Password);
            if (!r.IsSucc)
            {
                result.Msg = r.Msg;
                return result;
            }

            // Token and salesclerk are written to Global.Setting here, before UpdateGlobal runs,
            // and in foreground mode as well.
            Global.Setting.Token = r.Data.Item1;
            Global.Setting.Salesclerk = r.Data.Item3;
            // As at login, the user row is kept under the account that logged in, for offline login.
            r.Data.Item2.Account = Global.Setting.Login.Account;
            r.Data.Item2.Md5Password = Global.Setting.Login.Md5Password;

            result.Data = r.Data.Item2;
            result.IsSucc = true;
            return result;
        }
        #endregion

        #region 内存数据
        public override void UpdateGlobal(User data, bool canDelete = false)
        {
            // This must come first because GetUserConfigIsEnable reads the module settings of
            // Global.Setting.User.
            Global.Setting.User = data;

            // When an entry is missing, the defaults are: minimum price enforced, stock ignored,
            // auto unbox off.
            Global.Setting.IgnoreMinimumPrice = GetUserConfigIsEnable("ReceptionCashierSet", "Cash_Allow_Without_Discount", false);
            Global.Setting.IgnoreStock = GetUserConfigIsEnable("ZeroInventorySales", "ZeroInventorySales", true);
            Global.Setting.IsAutoUnbox = GetUserConfigIsEnable("SplitOpenACase", "SplitOpenACase", false);
        }

        public override ResultInfo<User> ReadDatabase()
        {
            ResultInfo<User> result = new ResultInfo<User>();
            try
            {
                #region 读取本地数据

                using (Map.Database db = new Map.Database())
                {
                    // Both the account and the MD5 password must match, so only a row saved by an
                    // earlier online login with the same credentials is found.
                    var user = result.Data = db.Set<User>().Where(q => q.Account == Global.Setting.Login.Account && q.Md5Password == Global.Setting.Login.Md5Password).FirstOrDefault();
                    if (user == null)
                    {
                        result.Msg = "不存在当前账号的用户信息，请先在有网情况下正常登录一次";
                        return result;
                    }

                    // The salesclerk is optional. When no row exists, Global.Setting.Salesclerk
                    // keeps whatever value it held before.
                    var se = db.Set<Salesclerk>().Where(q => q.UserId == user.UserId && q.Account == Global.Setting.Login.Account).FirstOrDefault();
                    if (se != null)
                    {
                        se.Permission = Newtonsoft.Json.JsonConvert.DeserializeObject<Permission>(se.PermissionJson);
                        Global.Setting.Salesclerk = se;
                    }
                    // Shop and UserConfig are required; a missing row fails with the same message
                    // as a missing user.
                    user.Shop = db.Set<Shop>().Where(q => q.UserId == user.UserId).FirstOrDefault();
                    if (user.Shop == null)
                    {
                        result.Msg = "不存在当前账号的用户信息，请先在有网情况下正常登录一次";
                        return result;
                    }


                    var config = user.UserConfig = db.Set<UserConfig>().Where(q => q.UserId == user.UserId).FirstOrDefault();
                    if (user.UserConfig == null)
                    {
                        result.Msg = "不存在当前账号的用户信息，请先在有网情况下正常登录一次";
                        return result;
                    }
                    // These columns are JSON. Any deserialization error ends in the catch below
                    // and is reported as a read failure.
                    config.MemberCallNames = Newtonsoft.Json.JsonConvert.DeserializeObject<List<string>>(config.MemberCallNamesJson);

                    config.MemberLevels = Newtonsoft.Json.JsonConvert.DeserializeObject<List<sv_memberlevel>>(config.MemberLevelsJson);
                    config.MemberGroups = Newtonsoft.Json.JsonConvert.DeserializeObject<List<sv_membergroup>>(config.MemberGroupsJson);
                    config.MemberTags = Newtonsoft.Json.JsonConvert.DeserializeObject<List<MemberTag>>(config.MemberTagsJson);

                    // The discounts of all member levels are flattened into one list.
                    Global.Setting.CategoryDiscounts = config.MemberLevels.SelectMany(level => level.ToCategoryDiscounts()).ToList();

                    // Units are replaced only when the JSON is a non-empty array; otherwise
                    // Global.Setting.Units keeps its earlier value.
                    if (!string.IsNullOrEmpty(config.UnitsJson))
                    {
                        JToken jToken = JToken.Parse(config.UnitsJson);
                        if (jToken.HasValues && jToken.Type == JTokenType.Array)
                            Global.Setting.Units = jToken.GetValues<string>("[*]");
                    }

                    // Module settings come from the UserModuleConfigOnline table, the one
                    // UpdateDatabase maintains.
                    user.UserModuleConfigs = db.Set<UserModuleConfigOnline>().Where(q => q.UserId == user.UserId).ToList();
                }

                result.IsSucc = true;
                return result;
                #endregion
            }
            catch (Exception ex)
            {
                AppLogger.Error(ex.Message, ex, true);
                result.Msg = "读取数据库期间，应用程序发生异常";
                return result;
            }
        }

        /// <summary>
        /// Each part is written only when its comparer reports a difference from the stored row. On
        /// update, the stored OfflineId is copied onto the incoming object so the existing row is
        /// overwritten instead of a second one being added. The first write that affects no rows
        /// returns failure, and the parts after it are not written.
        /// </summary>
        public override ResultInfo<bool> UpdateDatabase(User data, bool canDelete = false)
        {
            ResultInfo<bool> result = new ResultInfo<bool>();
            try
            {
                int rows = 0;
                #region 保存到本地数据库
                using (Map.Database db = new Map.Database())
                {
                    // The salesclerk is saved only when it has a positive online id, matched by
                    // user id and account.
                    if (Global.Setting.Salesclerk.OnlineId > 0)
                    {
                        var Salesclerk = db.Set<Salesclerk>().Where(q => q.UserId == data.UserId && q.Account == data.Account).FirstOrDefault();
                        if (!new SalesclerkComparer().Equals(Salesclerk, Global.Setting.Salesclerk))
                        {
                            if (Salesclerk == null)
                                rows = db.Add<Salesclerk>(Global.Setting.Salesclerk);
                            else
                            {
                                Global.Setting.Salesclerk.OfflineId = Salesclerk.OfflineId;
                                rows = db.Update<Salesclerk>(Global.Setting.Salesclerk);
                            }
                            if (rows <= 0)
                            {
                                result.Msg = "保存权限信息失败";
                                return result;
                            }
                        }
                    }
                 

                    // The shop row is matched by UserId alone.
                    var shop = db.Set<Shop>().Where(q => q.UserId == data.UserId).FirstOrDefault();

                    if (!new ShopComparer().Equals(data.Shop, shop))
                    {
                        if (shop == null)
                            rows = db.Add<Shop>(data.Shop);
                        else
                        {
                            data.Shop.OfflineId = shop.OfflineId;
                            rows = db.Update<Shop>(data.Shop);
                        }
                        if (rows <= 0)
                        {
                            result.Msg = "保存店铺信息失败";
                            return result;
                        }
                    }


                    var config = db.Set<UserConfig>().Where(q => q.UserId == data.UserId).FirstOrDefault();
                    if (!new UserConfigComparer().Equals(data.UserConfig, config))
                    {
                        if (config == null)
                            rows = db.Add<UserConfig>(data.UserConfig);
                        else
                        {
                            data.UserConfig.OfflineId = config.OfflineId;
                            rows = db.Update<UserConfig>(data.UserConfig);
                        }
                        if (rows <= 0)
                        {
                            result.Msg = "保存用户配置失败";
                            return result;
                        }
                    }


                    // Module settings are reconciled in two passes keyed on GroupCode and
                    // ConfigCode. For example, with stored rows A and B and incoming B' and C, A
                    // is deleted, B is overwritten by B' under B's OfflineId, and C is inserted by
                    // the next loop.
                    var lastModules = db.Set<UserModuleConfigOnline>().Where(q => q.UserId == data.UserId).ToList();
                    foreach (var item in lastModules)
                    {
                        var newitem = data.UserModuleConfigs.FirstOrDefault(q => q.GroupCode == item.GroupCode && q.ConfigCode == item.ConfigCode);
                        if (!new UserModuleConfigOnlineComparer().Equals(item, newitem))
                        {
                            if (newitem == null)//原来有，更新后删除了
                            {
                                rows = db.Delete<UserModuleConfigOnline>(item);
                            }
                            else
                            {
                                //原来有，更新后还有
                                newitem.OfflineId = item.OfflineId;
                                newitem.UserId = data.UserId;
                                rows = db.Update<UserModuleConfigOnline>(newitem);
                            }
                            if (rows <= 0)
                            {
                                result.Msg = "保存用户功能模块配置失败";
                                return result;
                            }
                        }
                    }

                    foreach (var item in data.UserModuleConfigs)
                    {
                        // Only incoming entries with no stored counterpart are inserted; matched
                        // ones were already handled above.
                        if (!lastModules.Any(q => q.GroupCode == item.GroupCode && q.ConfigCode == item.ConfigCode))
                        {
                            item.UserId = data.UserId;
                            rows = db.Add<UserModuleConfigOnline>(item);
                            if (rows <= 0)
                            {
                                result.Msg = "保存用户功能模块配置失败";
                                return result;
                            }
                        }
                    }


                    var ser = db.Set<SerialNumber>().Where(q => q.UserId == data.UserId).FirstOrDefault();
                    // The serial number row is written when it is missing or its number differs
                    // from UserConfig.SerialNumber.
                    if (ser == null || data.UserConfig.SerialNumber != ser.Number)
                    {
                        if (ser == null)
                        {
                            ser = new SerialNumber
                            {
                                UserId = data.UserId,
                                Number = data.UserConfig.SerialNumber
                            };
                            rows = db.Add<SerialNumber>(ser);
                        }
                        else
                        {
                            //原来有，更新后还有
                            ser.Number = data.UserConfig.SerialNumber;
                            rows = db.Update<SerialNumber>(ser);
                        }
                        if (rows <= 0)
                        {
                            result.Msg = "保存流水号失败";
                            return result;
                        }
                    }


                    #region 每日流水号


                    // The daily serial number is read from this module setting's JSON value. It is
                    // skipped when the setting is missing or its value is empty.
                    var everydayuserconfigDetail = data.UserModuleConfigs.FirstOrDefault(q => q.GroupCode == "EveryDaySerialNumber" && q.ConfigCode == "EveryDaySerialNumber");
                    if (everydayuserconfigDetail != null && !string.IsNullOrEmpty(everydayuserconfigDetail.Value))
                    {
                        var jobject = JObject.Parse(everydayuserconfigDetail.Value);
                        var ser2 = new EveryDaySerialNumber
                        {
                            UserId = data.UserId,//机构ID
                            Number = jobject.GetValue<int>("SerialNumber"),
                            Day = jobject.GetString("datetime").ToObject<int>(),
                            PaddingChar = jobject.GetValue<string>("tianchong"),
                            Prefix = jobject.GetValue<string>("qianzhui"),
                        };
                        int value;
                        // The lengths are set only when their strings parse: "changdu" of "4"
                        // gives MinLength 4, while an unparsable value leaves the property unset.
                        if (int.TryParse(jobject.GetString("changdu"), out value))
                            ser2.MinLength = value;
                        if (int.TryParse(jobject.GetString("maxLengths"), out value))
                            ser2.MaxLength = value;

                        var local = db.Set<EveryDaySerialNumber>().Where(q => q.UserId == data.UserId).FirstOrDefault();

                        if (!new EveryDaySerialNumberComparer().Equals(ser2, local))
                        {
                            if (local == null)
                                rows = db.Add<EveryDaySerialNumber>(ser2);
                            else
                            {
                                ser2.OfflineId = local.OfflineId;
                                rows = db.Update<EveryDaySerialNumber>(ser2);
                            }
                            if (rows <= 0)
                            {
                                result.Msg = "保存每日流水号失败";
                                return result;
                            }
                        }
                    }
                    #endregion

                    // The user row is written last, matched by UserId and Account. The null check
                    // comes before the comparer is consulted.
                    var user = db.Set<User>().Where(q => q.UserId == data.UserId && q.Account == data.Account).FirstOrDefault();
                    if (user == null || !new UserComparer().Equals(data, user))
                    {
                        if (user == null)
                            rows = db.Add<User>(data);
                        else
                        {
                            data.OfflineId = user.OfflineId;
                            rows = db.Update<User>(data);
                        }
                        if (rows <= 0)
                        {
                            result.Msg = "保存用户信息失败";
                            return result;
                        }
                    }

                    result.IsSucc = true;
                    return result;
                }
                #endregion
            }
            catch (Exception ex)
            {
                AppLogger.Error(ex.Message, ex, true);
                result.Msg = "保存本地数据期间，应用程序发生异常";
                return result;
            }
        }
        #endregion

        #region 交易相关
        /// <summary>
        /// 获取功能模块配置
        /// </summary>
        /// <param name="module_code">功能模块</param>
        /// <param name="config_code">配置功能</param>
        /// <returns>详情</returns>
        public UserModuleConfigOnline GetUserConfigDetail(string module_code, string config_code)
        {
            // When several entries match, the first one in list order wins.
            return GetUserConfigDetails(module_code, config_code).FirstOrDefault();
        }

        /// <summary>
        /// 获取功能模块配置
        /// <para>有可能同一个操作有多个值</para>
        /// </summary>
        /// <param name="module_code">功能模块</param>
        /// <param name="config_code">配置功能</param>
        /// <returns>详情</returns>
        public List<UserModuleConfigOnline> GetUserConfigDetails(string module_code, string config_code)
        {
            // Only entries whose UserId equals the current user's id are returned, and the search
            // is limited to the in-memory list installed by UpdateGlobal.
            return Global.Setting.User.UserModuleConfigs.Where(q => q.UserId == Global.Setting.User.UserId
                                                           && q.GroupCode == module_code
                                                           && q.ConfigCode == config_code).ToList();
        }

        public bool GetUserConfigIsEnable(string module_code, string config_code, bool nullValue = false)
        {
            var defin = GetUserConfigDetail(module_code, config_code);
            // The nullValue default is returned only when no entry exists; a stored entry decides
            // even when it is disabled.
            return defin == null ? nullValue : defin.IsEnabled;
        }

        public string GetUserConfigValue(string module_code, string config_code, string nullValue = "")
        {
            var defin = GetUserConfigDetail(module_code, config_code);
            // As with the flag, a stored entry's Value is returned even when it is empty.
            return defin == null ? nullValue : defin.Value;
        }

        /// <summary>
        /// 创建一个功能模型
        /// </summary>
        public UserModuleConfigOnline GetOrCreateUserConfigDetail(string module_code, string config_code)
        {
            var item = GetUserConfigDetail(module_code, config_code);
            if (item != null)
                return item;
            // This template lookup ignores GroupCode. It borrows GroupId, ConfigId and Remarks
            // from the first entry with the same ConfigCode, or takes the defaults of a fresh
            // object when there is none.
            var config = Global.Setting.User.UserModuleConfigs.FirstOrDefault(q => q.ConfigCode == config_code) ?? new UserModuleConfigOnline();
            item = new UserModuleConfigOnline
            {
                UserId = Global.Setting.User.UserId,
                GroupId = config.GroupId,
                GroupCode = module_code,
                ConfigId = config.ConfigId,
                ConfigCode = config_code,
                Remarks = config.Remarks,
            };
            // The new entry is added to the in-memory list only, so later lookups return this same
            // object. Nothing here writes it to the database.
            Global.Setting.User.UserModuleConfigs.Add(item);
            return item;
        }
        #endregion
    }
}
