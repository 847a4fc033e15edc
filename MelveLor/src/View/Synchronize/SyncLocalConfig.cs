/*
 * Keeps the signed-in user's UserModuleConfig records in the local database and merges them into
 * Global.Setting.UserModuleConfigs, the in-memory list that every lookup here reads. Sync loads
 * rows from the database only on the first call; later calls do nothing. UpdateIsEnabled builds or
 * changes an entry and passes it to Update, which writes the row and then calls UpdateGlobal to
 * merge it into memory. UpdateGlobal also recalculates Global.Setting.SwitchOfWithoutImage after
 * every merge. UpdateDatabase performs no write, so rows reach the database only through Update.
 */
using Selvania.Common;
using Selvania.Common.Extension;
using Selvania.Common.Synchronize;
using Selvania.Interfaces;
using Selvania.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using Map = Selvania.Model.Map;

namespace MelveLor.View.Synchronize
{
    internal sealed class SyncLocalConfig : SynchronizeListBase<UserModuleConfig>, ILocalConfigManager
    {
        #region 参数
        /// <summary>
        /// Only the first run is a foreground one, because after it Sync returns without doing
        /// anything.
        /// </summary>
        public override bool IsBackground => !IsFirstTime;
        #endregion


        #region 联网
        public override ResultInfo<List<UserModuleConfig>> Sync()
        {
            // After the first run there is nothing to fetch, so null is returned instead of a
            // result object.
            if (!IsFirstTime)
                return null;
            return ReadDatabase();
        }

        #endregion

        public ResultInfo<bool> Update(UserModuleConfig config)
        {
            var result = new ResultInfo<bool>();
            // The label follows the same OfflineId test as the branch below, so the failure
            // message names the operation that was attempted.
            var action = config.OfflineId == 0 ? "新增" : "更新";
            try
            {
                int rows = 0;
                #region 保存到本地数据库
                using (Map.Database db = new Map.Database())
                {
                    if (config.OfflineId == 0)
                    {
                        // A new id is reserved from the database under the table name before the
                        // insert. The config then carries it, so a later Update of the same object
                        // takes the update branch.
                        config.OfflineId = db.Id("UserModuleConfig");
                        rows = db.Add(config);
                    }
                    else
                    {
                        rows = db.Update(config);
                    }
                }

                if (rows <= 0)
                {
                    result.Msg = $"{action}用户功能模板配置失败";
                    return result;
                }

                // Memory is merged only after a row was written, so a failed save leaves
                // Global.Setting unchanged.
                UpdateGlobal(new List<UserModuleConfig> { config });
                result.IsSucc = result.Data = true;
                return result;
                #endregion
            }
            catch (Exception ex)
            {
                AppLogger.Error(ex.Message, ex, true);
                result.Msg = $"{action}本地用户功能模板配置期间，应用程序发生异常";
                return result;
            }
        }

        public ResultInfo<bool> UpdateIsEnabled(string groupCode, string congifCode, bool isEnabled)
        {
            var result = new ResultInfo<bool>();
            var item = Global.Setting.UserModuleConfigs.Where(q => q.GroupCode == groupCode && q.ConfigCode == congifCode && q.UserId == Global.Setting.User.UserId).FirstOrDefault();
            // The acting salesclerk's online id is recorded when it is positive; otherwise the
            // user id is recorded as creator and modifier.
            var creator = Global.Setting.Salesclerk.OnlineId > 0 ? Global.Setting.Salesclerk.OnlineId.ToString() : Global.Setting.User.UserId;
            if (item == null)
            {
                item = new UserModuleConfig
                {
                    UserId = Global.Setting.User.UserId,
                    GroupCode = groupCode,
                    ConfigCode = congifCode,
                    IsEnabled = isEnabled,
                    CreatedDate = DateTime.Now,
                    Creator = creator,
                    ModifyDate = DateTime.Now,
                    Modifier = creator
                };
            }
            else
            {
                // For example, an entry already enabled and a call with isEnabled true returns
                // IsSucc true with Data left false, and does not touch the database.
                if (item.IsEnabled == isEnabled)
                {
                    result.IsSucc = true;
                    return result;
                }

                item.IsEnabled = isEnabled;
                item.ModifyDate = DateTime.Now;
                item.Modifier = creator;
            }
            return Update(item);
        }


        public bool IsEnabled(string groupCode, string congifCode, bool defaultValue = false)
        {
            // Unlike UpdateIsEnabled, this lookup does not filter on UserId and takes the first
            // match. The caller's default applies when no entry exists.
            var item = Global.Setting.UserModuleConfigs.Where(q => q.GroupCode == groupCode && q.ConfigCode == congifCode).FirstOrDefault();
            if (item == null)
                return defaultValue;
            return item.IsEnabled;
        }
        public override void UpdateGlobal(List<UserModuleConfig> details, bool canDelete = false)
        {
            for (int i = 0; i < details.Count; i++)
            {
                var detail = details[i];
                // Entries are matched by OfflineId only; a detail with no match is appended as it
                // is.
                var item = Global.Setting.UserModuleConfigs.FirstOrDefault(q => q.OfflineId == detail.OfflineId);
                if (item == null)
                    Global.Setting.UserModuleConfigs.Add(detail);
                else
                {
                    if (new UserModuleConfigComparer().Equals(detail, item))
                    {
                        // The caller's list entry is replaced with the instance held in memory, so
                        // afterwards both lists share one object.
                        details[i] = item;
                        continue;
                    }
                    // Values are copied into the existing object rather than swapping it, so other
                    // holders of that reference see the new values.
                    detail.CopyTo(item);
                    details[i] = item;
                }
            }

            // Without image mode is on unless an entry explicitly disables it.
            Global.Setting.SwitchOfWithoutImage = IsEnabled("ReceptionCashierSet", "WithoutImage", true);//默认开启无图模式

        }

        public override ResultInfo<List<UserModuleConfig>> ReadDatabase()
        {
            var result = new ResultInfo<List<UserModuleConfig>>();
            // A call after the first reports success with Data left unset.
            if (!IsFirstTime)
            {
                result.IsSucc = true;
                return result;
            }
            try
            {
                using (Map.Database db = new Map.Database())
                {
                    result.Data = db.Set<UserModuleConfig>()
                        .Where(q => q.UserId == Global.Setting.User.UserId).ToList();
                    result.IsSucc = true;
                }
                return result;
            }
            catch (Exception ex)
            {
                AppLogger.Error(ex.Message, ex, true);
                result.Msg = "查询本地用户功能模板配置期间，应用程序发生异常";
                return result;
            }
        }

        public override ResultInfo<bool> UpdateDatabase(List<UserModuleConfig> list, bool canDelete = false)
        {
            // Always reports success without writing.
            return new ResultInfo<bool> { IsSucc = true };
        }
    }
}
