/*
 * Holds helpers for the local database and for request signing. GetSignature hashes its three
 * inputs joined in order. The two UpdateDatabase overloads open a Database, compare what is
 * already stored with the new data, and add, update or delete rows. Any exception is logged and
 * turned into a failed ResultInfo with a fixed message instead of being thrown.
 */
using Selvania.Model;
using Selvania.Model.Map;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Selvania.Common
{
    /// <summary>
    /// 数据帮助类：本地数据库合并保存、接口签名
    /// </summary>
    public static class DataHelper
    {
        /// <summary>
        /// 登录接口签名：MD5(md5PassWord + timestamp + nonce)，32位小写
        /// </summary>
        /// <param name="md5PassWord">密码的MD5值</param>
        /// <param name="timestamp">Unix时间戳（秒）</param>
        /// <param name="nonce">随机数</param>
        public static string GetSignature(string md5PassWord, string timestamp, string nonce)
        {
            // The parts are joined with no separator, so for example "ab", "10" and "7" hash the
            // string "ab107".
            return EncryptHelper.GetMd5String(md5PassWord + timestamp + nonce);
        }

        /// <summary>
        /// 把 list 合并到本地数据库中 where 范围内的记录：
        /// same 判定为同一条的记录更新（内容相同则跳过），没有的新增；
        /// canDelete 时，范围内在 list 中已没有的记录删除
        /// </summary>
        /// <param name="list">新数据</param>
        /// <param name="where">本地记录的范围，如当前用户</param>
        /// <param name="same">(本地记录, 新记录) 是否同一条</param>
        /// <param name="canDelete">是否删除多余记录</param>
        public static ResultInfo<bool> UpdateDatabase<T>(List<T> list, Expression<Func<T, bool>> where, Func<T, T, bool> same, bool canDelete = false)
            where T : class, IDatabaseModel, new()
        {
            var result = new ResultInfo<bool>();
            try
            {
                var comparer = new CustomEqComparer<T>();
                using (Database db = new Database())
                {
                    // The rows in scope are read once, and all matching against the new list is
                    // done in memory.
                    var olds = db.Set<T>().Where(where).ToList();
                    foreach (var item in list)
                    {
                        // Rows are kept per user, so a row without one is given the current user's.
                        if (string.IsNullOrEmpty(item.UserId))
                            item.UserId = Global.Setting.User.UserId;

                        // Only the first stored row that same accepts is used; any other stored
                        // matches are left as they are.
                        var old = olds.FirstOrDefault(q => same(q, item));
                        if (old == null)
                        {
                            db.Add(item);
                            continue;
                        }
                        // The local key is copied so the update targets the existing row.
                        item.OfflineId = old.OfflineId;
                        // Unchanged records cost no write; Update runs only when the comparer sees
                        // a difference.
                        if (!comparer.Equals(item, old))
                            db.Update(item);
                    }

                    // For example, take stored A and B with new A2 and C, where same pairs A with
                    // A2. A2 updates A, C is added and, with canDelete, B is deleted.
                    if (canDelete)
                    {
                        foreach (var old in olds)
                        {
                            if (!list.Any(q => same(old, q)))
                                db.Delete(old);
                        }
                    }
                }
                // Success sets both IsSucc and Data to true; on failure they are left unset.
                result.IsSucc = result.Data = true;
                return result;
            }
            catch (Exception ex)
            {
                AppLogger.Error(ex.Message, ex, true);
                result.Msg = "保存本地数据期间，应用程序发生异常";
                return result;
            }
        }

        /// <summary>
        /// 保存一条记录：本地数据库中 where 找到的第一条记录更新为 entity，找不到则新增
        /// </summary>
        public static ResultInfo<bool> UpdateDatabase<T>(T entity, Expression<Func<T, bool>> where)
            where T : class, IDatabaseModel, new()
        {
            var result = new ResultInfo<bool>();
            try
            {
                int rows;
                using (Database db = new Database())
                {
                    var old = db.Set<T>().Where(where).FirstOrDefault();
                    if (old == null)
                        rows = db.Add(entity);
                    else
                    {
                        // As in the list overload, the stored key is copied so the update hits the
                        // found row.
                        entity.OfflineId = old.OfflineId;
                        rows = db.Update(entity);
                    }
                }
                // A call that throws nothing but affects no rows still counts as a failure.
                if (rows <= 0)
                {
                    result.Msg = "保存本地数据失败";
                    return result;
                }
                result.IsSucc = result.Data = true;
                return result;
            }
            catch (Exception ex)
            {
                AppLogger.Error(ex.Message, ex, true);
                result.Msg = "保存本地数据期间，应用程序发生异常";
                return result;
            }
        }
    }
}
