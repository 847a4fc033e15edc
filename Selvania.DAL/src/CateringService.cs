/*
 * Wraps the remote catering endpoints for regions and tables, plus a local database copy of the
 * same data for use without a connection. Each online method builds a relative URL with the token
 * as the key parameter and calls HttpHelper. It then checks two layers: the transport result
 * (IsSucc/Msg), then the server's own succeed flag. The first failing layer's message is copied
 * into ResultInfo.Msg. GetRegionAndTable queues a background write of the fetched lists into the
 * local tables for the current user, which GetRegionAndTableOffline later reads back. The offline
 * table operation edits local rows and appends an HttpQueue record holding the serialized request.
 */
using Selvania.Common;
using Selvania.Common.Extension;
using Selvania.Model;
using Selvania.Model.Map;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Selvania.DAL
{
    public static class CateringService
    {
        /// 31获取点菜房台信息
        public static ResultInfo<CashierRegionTableInfoModel> GetCashierRegionTableInfo(string token)
        {
            var res = new ResultInfo<CashierRegionTableInfoModel>();
            try
            {
                var url = "/Catering/GetCashierRegionTableInfo?queryTableCount=true&key=" + token;
                // A failed HTTP call is reported with HttpHelper's own message, before the
                // server's succeed flag or values are looked at.
                var checkRes = new HttpHelper().HttpGet<CheckResult>(url);
                if (!checkRes.IsSucc) { res.Msg = checkRes.Msg; return res; }
                var cr = checkRes.Data;
                // Both a server-side failure and a missing values object count as errors, so
                // ToObject below never runs on null.
                if (!cr.succeed || cr.values == null)
                {
                    res.Msg = "查询房台失败" + cr.ToErrorMsg();
                    return res;
                }
                JObject rj = cr.values;
                // The whole values object maps onto one model, unlike GetRegionAndTable, which
                // pulls out two named arrays from the same endpoint.
                res.Data = rj.ToObject<CashierRegionTableInfoModel>();
                res.IsSucc = true;
                return res;
            }
            catch (Exception ex)
            {
                // The exception is logged in full, but the caller only gets a fixed message in
                // Msg, with IsSucc left false.
                AppLogger.Error(ex.Message, ex);
                res.Msg = "查询房台期间，应用程序发生错误";
                return res;
            }
        }

        /// 获取区域和台位
        public static ResultInfo<Tuple<List<Region>, List<CateringTable>>> GetRegionAndTable(string token)
        {
            var res = new ResultInfo<Tuple<List<Region>, List<CateringTable>>>();
            try
            {
                var url = "/Catering/GetCashierRegionTableInfo?queryTableCount=true&key=" + token;
                var checkRes = new HttpHelper().HttpGet<CheckResult>(url);
                if (!checkRes.IsSucc) { res.Msg = checkRes.Msg; return res; }
                var cr = checkRes.Data;
                if (!cr.succeed || cr.values == null)
                {
                    res.Msg = "查询房台失败" + cr.ToErrorMsg();
                    return res;
                }
                JObject rj = cr.values;
                List<Region> rl = null;
                var ja = rj.GetValue<JArray>("cateringRegionList");
                // A missing or empty cateringRegionList gives an empty list rather than null, so
                // callers can iterate the tuple items without null checks.
                if (ja == null || !ja.HasValues) rl = new List<Region>(); else rl = ja.ParseJson<Region>();
                List<CateringTable> ctl = null;
                ja = rj.GetValue<JArray>("cateringTablePageList");
                if (ja == null || !ja.HasValues) ctl = new List<CateringTable>(); else ctl = ja.ParseJson<CateringTable>();
                res.Data = new Tuple<List<Region>, List<CateringTable>>(rl, ctl);
                // The local database write runs on a queued work item, so the method returns
                // before it finishes. The region list is passed as a new list built by ToList,
                // while the table list is the same instance placed in res.Data.
                ThreadHelper.QueueUserWorkItem((state) =>
                {
                    // Reconciles the local rows whose UserId matches the current user against the
                    // fetched list, pairing items by OnlineId.
                    DataHelper.UpdateDatabase<Region>(state.Item1, q => q.UserId == Global.Setting.User.UserId, (a, b) => a.OnlineId == b.OnlineId, true);
                    DataHelper.UpdateDatabase<CateringTable>(state.Item2, q => q.UserId == Global.Setting.User.UserId, (a, b) => a.OnlineId == b.OnlineId, true);
                }, new Tuple<List<Region>, List<CateringTable>>(rl.ToList(), ctl));
               
                res.IsSucc = true;
                return res;
            }
            catch (Exception ex)
            {
                AppLogger.Error(ex.Message, ex);
                res.Msg = "查询房台期间，应用程序发生错误";
                return res;
            }
        }

        /// 离线获取区域和台位
        public static ResultInfo<Tuple<List<Region>, List<CateringTable>>> GetRegionAndTableOffline()
        {
            var res = new ResultInfo<Tuple<List<Region>, List<CateringTable>>>();
            try
            {
                using (var db = new Selvania.Model.Map.Database())
                {
                    // Reads only rows stored for the current user, i.e. what GetRegionAndTable
                    // last wrote in the background.
                    List<Region> rl = db.Set<Region>().Where(q => q.UserId == Global.Setting.User.UserId).ToList();
                    List<CateringTable> ctl = db.Set<CateringTable>().Where(q => q.UserId == Global.Setting.User.UserId).ToList();
                    foreach (var item in ctl)
                    {
                        // Tables without stored fee JSON keep their Fees value untouched instead
                        // of being parsed.
                        if (string.IsNullOrEmpty(item.ServiceFeeJson)) continue;
                        item.Fees = ModelConvertHelper.ParseJaStr<ServiceFee>(item.ServiceFeeJson);
                    }
                    res.Data = new Tuple<List<Region>, List<CateringTable>>(rl, ctl);
                    res.IsSucc = true;
                }
                return res;
            }
            catch (Exception ex)
            {
                AppLogger.Error(ex.Message, ex);
                res.Msg = "离线查询房台期间，应用程序发生错误";
                return res;
            }
        }

        /// 4.6.14根据操作类型操作台位
        public static ResultInfo<bool> OperateCateringTableByOperateType(string token, OperateCateringTableModel data)
        {
            var res = new ResultInfo<bool>();
            var url = "/Catering/OperateCateringTableByOperateType?key=" + token;
            // The whole operation model is sent as the JSON request body.
            var json = JsonConvert.SerializeObject(data);
            var checkRes = new HttpHelper().HttpPost<CheckResult>(url, json);
            if (!checkRes.IsSucc) { res.Msg = checkRes.Msg; return res; }
            var cr = checkRes.Data;
            // Only the succeed flag is checked here; no values are read from a successful
            // response.
            if (!cr.succeed)
            {
                res.Msg = "开台失败" + cr.ToErrorMsg();
                return res;
            }
            // Success sets both IsSucc and Data to true; every failure path leaves both false.
            res.IsSucc = res.Data = true;
            return res;
        }

        /// 4.6.14根据操作类型操作台位（离线）
        public static ResultInfo<bool> OperateCateringTableByOperateTypeOffline(OperateCateringTableModel data)
        {
            var res = new ResultInfo<bool>();
            string detail = null;
            // Sets the operation label used in every message below; any other operate type leaves
            // it null.
            switch (data.OperateType)
            {
                case EnumOperateCateringTable.OpenTable:
                    detail = "开台";
                    break;
                case EnumOperateCateringTable.ClearTable:
                    detail = "清桌";
                    break;
                case EnumOperateCateringTable.ChangeTable:
                    detail = "换台";
                    break;
                default:
                    break;
            }
            try
            {
                int num = 0;
                using (var db = new Selvania.Model.Map.Database())
                {
                    // Tables are looked up by their server OnlineId within the current user's
                    // rows, not by a local key.
                    var ct = db.Set<CateringTable>().Where(q => q.UserId == Global.Setting.User.UserId && q.OnlineId == data.OperateTableId).FirstOrDefault();
                    if (ct == null) { res.Msg = "不存在桌台"; return res; }
                    switch (data.OperateType)
                    {
                        case EnumOperateCateringTable.OpenTable:
                            ct.OpenTable(data.OpenTableNum);
                            break;
                        case EnumOperateCateringTable.ClearTable:
                            ct.ClearTable();
                            break;
                        case EnumOperateCateringTable.ChangeTable:
                            // For a table change, the target table comes from
                            // ChangeOrFightCateringTableId; it is saved first, and the source
                            // table is saved after the switch.
                            var ct2 = db.Set<CateringTable>().Where(q => q.UserId == Global.Setting.User.UserId && q.OnlineId == data.ChangeOrFightCateringTableId).FirstOrDefault();
                            if (ct2 == null) { res.Msg = "不存在桌台"; return res; }
                            ct.ChangeTable(ct2);
                            num = db.Update(ct2);
                            // Update returns the number of affected rows, so zero means the target
                            // table was not saved.
                            if (!(num > 0)) { res.Msg = detail + "失败"; return res; }
                            break;
                        default:
                            break;
                    }
                    // Runs for every operate type, including ones the switch does not handle, so
                    // the table row is always written back once found.
                    num = db.Update(ct);
                    if (!(num > 0)) { res.Msg = detail + "失败"; return res; }

                    // The original request is kept as JSON inside a one-element string array in
                    // ParamsJson, tagged with this method's name and the operation label.
                    var json = JsonConvert.SerializeObject(data);
                    var hq = new HttpQueue()
                    {
                        UserId = Global.Setting.User.UserId,
                        Remarks = detail,
                        Method = "OperateCateringTableByOperateTypeOffline",
                        ParamsJson = JsonConvert.SerializeObject(new string[] { json })
                    };
                    num = db.Add(hq);
                    // The local table changes are already saved when this step runs, so a failure
                    // here returns an error after those rows have changed.
                    if (!(num > 0)) { res.Msg = "创建同步记录失败"; return res; }
                }

                res.IsSucc = true;
                return res;
            }
            catch (Exception ex)
            {
                AppLogger.Error(ex.Message, ex);
                res.Msg = detail + "期间，应用程序发生错误";
                return res;
            }
        }

        /// 4.6.36并台
        public static ResultInfo<bool> AndCateringTable(string token, long mergeOutWithoutListId, long mergeIotoTableId)
        {
            var res = new ResultInfo<bool>();
            // The merge-into list id is always sent as 0. Only the source list id and the target
            // table id come from the caller.
            var url = string.Format("/Catering/AndCateringTable?key={0}&mergeOutWithoutListId={1}&mergeIntoWithoutListId=0&mergeIotoTableId={2}", token, mergeOutWithoutListId, mergeIotoTableId);
            var checkRes = new HttpHelper().HttpGet<CheckResult>(url);
            if (!checkRes.IsSucc) { res.Msg = checkRes.Msg; return res; }
            var cr = checkRes.Data;
            if (!cr.succeed)
            {
                res.Msg = "并台失败" + cr.ToErrorMsg();
                return res;
            }
            res.IsSucc = res.Data = true;
            return res;
        }
    }
}
