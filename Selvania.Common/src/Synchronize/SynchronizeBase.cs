/*
 * Abstract base that keeps one record per signed-in user in step across three places: the network
 * (Sync), memory (UpdateGlobal) and the local database. Sync and UpdateGlobal are left to
 * subclasses. ReadDatabase and UpdateDatabase can be overridden, and by default both are limited
 * to the Global.Setting.User.UserId that is current when they are called.
 */
using Selvania.Model;
using Selvania.Model.Map;
using System;
using System.Linq;

namespace Selvania.Common.Synchronize
{
    /// <summary>
    /// 单个对象的数据同步基类：联网获取(Sync)、内存数据(UpdateGlobal)、本地数据库(ReadDatabase/UpdateDatabase)
    /// </summary>
    public abstract class SynchronizeBase<T> where T : class, IDatabaseModel, new()
    {
        /// <summary>
        /// 是否第一次同步数据（不是第一次就允许取消同步）
        /// </summary>
        public bool IsFirstTime { get; set; }

        /// <summary>
        /// 是否刚刚登录系统（刚刚登录系统将强制同步数据至最新）
        /// </summary>
        public bool IsJustLogin { get; set; }

        /// <summary>
        /// 是否后台同步：后台时 Sync 自行更新内存与数据库并返回 null
        /// </summary>
        public virtual bool IsBackground { get; set; }

        /// <summary>
        /// 联网同步
        /// </summary>
        public abstract ResultInfo<T> Sync();

        /// <summary>
        /// 更新内存数据
        /// </summary>
        public abstract void UpdateGlobal(T data, bool canDelete = false);

        /// <summary>
        /// 读取本地数据：当前用户的第一条记录
        /// </summary>
        public virtual ResultInfo<T> ReadDatabase()
        {
            var result = new ResultInfo<T>();
            try
            {
                using (Database db = new Database())
                {
                    // Takes the first stored row for the current user with no ordering, so if
                    // several exist, the database decides which one comes back. No row gives null
                    // Data while success is still reported.
                    result.Data = db.Set<T>().Where(q => q.UserId == Global.Setting.User.UserId).FirstOrDefault();
                }
                // Success is marked only after the context is disposed, so an error while
                // disposing also ends in the catch.
                result.IsSucc = true;
                return result;
            }
            catch (Exception ex)
            {
                // Any exception is logged and replaced by a fixed message for the user. This
                // method never sets IsSucc or Data on this path.
                AppLogger.Error(ex.Message, ex, true);
                result.Msg = "读取本地数据期间，应用程序发生异常";
                return result;
            }
        }

        /// <summary>
        /// 保存到本地数据库：当前用户已有记录则更新，否则新增
        /// </summary>
        public virtual ResultInfo<bool> UpdateDatabase(T data, bool canDelete = false)
        {
            return DataHelper.UpdateDatabase(data, q => q.UserId == Global.Setting.User.UserId);
        }
    }
}
