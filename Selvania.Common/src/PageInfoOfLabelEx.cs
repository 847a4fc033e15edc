/*
 * Turns a label page layout into a reusable print template and stores it per user. SaveTemplate
 * picks a private saver by template type. Each saver overwrites every block's Text with a
 * placeholder string taken from its own key map. It then serializes the whole page to JSON and
 * either updates the current user's existing PrintTemplate row with that code or inserts a new
 * one. Results come back as a ResultInfo<bool>, with Msg set whenever saving does not succeed.
 */
using BarcodeLib;
using Selvania.Model;
using Selvania.Model.Map;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Selvania.Common
{
    /// <summary>
    /// Extension methods on PageInfoOfLabel. All persistence goes through a short-lived DataBase
    /// context opened inside each saver.
    /// </summary>
    public static class PageInfoOfLabelEx
    {
        /// <summary>
        /// Only LabelFk1, CommodityLabel2 and Clothing can be saved. Any other PrinterTemplateType
        /// returns a result whose Msg says the template does not support saving, and IsSucc is
        /// never assigned.
        /// </summary>
        public static ResultInfo<bool> SaveTemplate(this PageInfoOfLabel pageInfo, PrinterTemplateType printerTemplateType)
        {
            switch (printerTemplateType)
            {
                case PrinterTemplateType.LabelFk1:
                    return SaveTemplateOfLabelFk1(pageInfo);
                case PrinterTemplateType.CommodityLabel2:
                    return SaveTemplateOfCommodityLabel2(pageInfo);
                case PrinterTemplateType.Clothing:
                    return SaveTemplateOfClothing(pageInfo);
                default:
                    return new ResultInfo<bool>
                    {
                        Msg = "该模板不支持保存"
                    };
            }
        }

        /// <summary>
        /// Saves the layout under code "LabelFk1" for the logged-in user. It mutates pageInfo's
        /// blocks in place, so the caller's object holds placeholders afterwards, not the preview
        /// text.
        /// </summary>
        private static ResultInfo<bool> SaveTemplateOfLabelFk1(PageInfoOfLabel pageInfo)
        {
            ResultInfo<bool> resultInfo = new ResultInfo<bool>();
            try
            {
                // Maps block keys to placeholder text. Most entries are a bare "{Key}", but
                // OrderNo and TableNo also carry a fixed label before the placeholder. For
                // example, the OrderNo block's Text becomes "单号：{OrderNo}".
                Dictionary<string, string> dic = new Dictionary<string, string>
                {
                    {"ShopName","{ShopName}" },
                    {"NumberOfDishes","{NumberOfDishes}" },
                    {"Title","{Title}" },
                    {"Taste","{Taste}" },
                    { "TotalPrice", "{TotalPrice}"},  //总价
                    { "OrderNo", "单号：{OrderNo}"},
                    { "TableNo", "牌号：{TableNo}"},
                    { "Phone", "{Phone}"},  //收货人号码
                    { "OrderTime","{OrderTime}"},
                    { "Address", "{Address}"}  //收货人地址
                };
                foreach (var blockPair in pageInfo.Blocks)
                {
                    // The indexer throws KeyNotFoundException for a block key missing from the
                    // map. The catch below turns that into a failure result, so one unexpected
                    // block aborts the whole save before anything is written.
                    blockPair.Value.Text = dic[blockPair.Key];
                }

                using (var db = new DataBase())
                {
                    // Matches on an ordinal comparison of Code plus the current user's id.
                    // Templates therefore stay separate per user, and the lookup is
                    // case-sensitive.
                    var printTemplates = db.Set<PrintTemplate>().Where(q => "LabelFk1".Equals(q.Code, StringComparison.Ordinal) && q.UserId.Equals(Global.Setting.UserInfo.user_id)).ToList();
                    if (printTemplates.Count > 0)
                    {
                        // If several rows match, only the first returned row is updated.
                        var printTemplate = printTemplates[0];
                        // DefaultValueHandling.Ignore leaves out properties that hold their type's
                        // default value, which keeps the stored JSON smaller. Anything reading it
                        // back sees those properties as defaults.
                        printTemplate.Template = JsonConvert.SerializeObject(pageInfo, new JsonSerializerSettings { DefaultValueHandling = DefaultValueHandling.Ignore });
                        printTemplate.Modifier = Global.Setting.UserInfo.user_id;
                        printTemplate.ModifyDate = DateTime.Now;
                        // Success means the update reported at least one affected row. A zero
                        // count is treated as a failure.
                        resultInfo.IsSucc = db.Update(printTemplate) > 0;
                    }
                    else
                    {
                        // First save for this user and code. Creator and Modifier are both the
                        // current user, the template starts enabled, and no specific print mode is
                        // set.
                        PrintTemplate printTemplate = new PrintTemplate
                        {
                            UserId = Global.Setting.UserInfo.user_id,
                            Code = "LabelFk1",
                            Name = "餐饮标签",
                            Template = JsonConvert.SerializeObject(pageInfo, new JsonSerializerSettings { DefaultValueHandling = DefaultValueHandling.Ignore }),
                            Creator = Global.Setting.UserInfo.user_id,
                            CreatedDate = DateTime.Now,
                            Modifier = Global.Setting.UserInfo.user_id,
                            ModifyDate = DateTime.Now,
                            IsEnabled = true,
                            PrintMode = EnPrintMode.NotAppoint
                        };
                        // As with the update branch, a row count of zero counts as a failure.
                        resultInfo.IsSucc = db.Add(printTemplate) > 0;
                    }
                }

                // Here the data layer completed without throwing but reported no change, so a
                // generic save-failed message is set.
                if (!resultInfo.IsSucc)
                    resultInfo.Msg = "保存失败";

                return resultInfo;
            }
            catch (Exception ex)
            {
                // The exception is logged in full, but the caller only gets a general error
                // message, with IsSucc left as constructed.
                AppLogger.Error(ex.Message, ex);
                resultInfo.Msg = "保存模板期间，程序发生错误";
                return resultInfo;
            }
        }

        /// <summary>
        /// Follows the same map-then-upsert steps as the LabelFk1 saver. Only the stored Code
        /// "CommodityLabel2" and the display Name differ; the placeholder map is the same.
        /// </summary>
        private static ResultInfo<bool> SaveTemplateOfCommodityLabel2(PageInfoOfLabel pageInfo)
        {
            ResultInfo<bool> resultInfo = new ResultInfo<bool>();
            try
            {
                // Any block key outside these ten makes the save fail through the catch below.
                Dictionary<string, string> dic = new Dictionary<string, string>
                {
                    {"ShopName","{ShopName}" },
                    {"NumberOfDishes","{NumberOfDishes}" },
                    {"Title","{Title}" },
                    {"Taste","{Taste}" },
                    { "TotalPrice", "{TotalPrice}"},  //总价
                    { "OrderNo", "单号：{OrderNo}"},
                    { "TableNo", "牌号：{TableNo}"},
                    { "Phone", "{Phone}"},  //收货人号码
                    { "OrderTime","{OrderTime}"},
                    { "Address", "{Address}"}  //收货人地址
                };
                foreach (var blockPair in pageInfo.Blocks)
                {
                    blockPair.Value.Text = dic[blockPair.Key];
                }

                using (var db = new DataBase())
                {
                    // This lookup must use the same code string as the insert branch further down.
                    // Otherwise every save would insert a new row instead of updating the existing
                    // one.
                    var printTemplates = db.Set<PrintTemplate>().Where(q => "CommodityLabel2".Equals(q.Code, StringComparison.Ordinal) && q.UserId.Equals(Global.Setting.UserInfo.user_id)).ToList();
                    if (printTemplates.Count > 0)
                    {
                        var printTemplate = printTemplates[0];
                        printTemplate.Template = JsonConvert.SerializeObject(pageInfo, new JsonSerializerSettings { DefaultValueHandling = DefaultValueHandling.Ignore });
                        printTemplate.Modifier = Global.Setting.UserInfo.user_id;
                        printTemplate.ModifyDate = DateTime.Now;
                        resultInfo.IsSucc = db.Update(printTemplate) > 0;
                    }
                    else
                    {
                        PrintTemplate printTemplate = new PrintTemplate
                        {
                            UserId = Global.Setting.UserInfo.user_id,
                            Code = "CommodityLabel2",
                            Name = "奶茶标签",
                            Template = JsonConvert.SerializeObject(pageInfo, new JsonSerializerSettings { DefaultValueHandling = DefaultValueHandling.Ignore }),
                            Creator = Global.Setting.UserInfo.user_id,
                            CreatedDate = DateTime.Now,
                            Modifier = Global.Setting.UserInfo.user_id,
                            ModifyDate = DateTime.Now,
                            IsEnabled = true,
                            PrintMode = EnPrintMode.NotAppoint
                        };
                        resultInfo.IsSucc = db.Add(printTemplate) > 0;
                    }
                }

                if (!resultInfo.IsSucc)
                    resultInfo.Msg = "保存失败";

                return resultInfo;
            }
            catch (Exception ex)
            {
                AppLogger.Error(ex.Message, ex);
                resultInfo.Msg = "保存模板期间，程序发生错误";
                return resultInfo;
            }
        }

        /// <summary>
        /// Saves a garment layout under code "Clothing", using a smaller four-key placeholder map.
        /// </summary>
        private static ResultInfo<bool> SaveTemplateOfClothing(PageInfoOfLabel pageInfo)
        {
            ResultInfo<bool> resultInfo = new ResultInfo<bool>();
            try
            {
                // Both the Barcode and BarcodeImage blocks get "{Barcode}". The text block and the
                // image block are therefore filled from the same value when the template is used.
                Dictionary<string, string> dic = new Dictionary<string, string>
                {
                    {"Title","{Title}" },
                    {"UnitPrice","{UnitPrice}" },
                    {"Barcode","{Barcode}" },
                    {"BarcodeImage","{Barcode}" }
                };
                // Each block must be one of the four keys above, or the save fails.
                foreach (var blockPair in pageInfo.Blocks)
                {
                    blockPair.Value.Text = dic[blockPair.Key];
                }

                using (var db = new DataBase())
                {
                    // Same per-user, ordinal, case-sensitive match on the code, here "Clothing".
                    var printTemplates = db.Set<PrintTemplate>().Where(q => "Clothing".Equals(q.Code, StringComparison.Ordinal) && q.UserId.Equals(Global.Setting.UserInfo.user_id)).ToList();
                    if (printTemplates.Count > 0)
                    {
                        var printTemplate = printTemplates[0];
                        printTemplate.Template = JsonConvert.SerializeObject(pageInfo, new JsonSerializerSettings { DefaultValueHandling = DefaultValueHandling.Ignore });
                        printTemplate.Modifier = Global.Setting.UserInfo.user_id;
                        printTemplate.ModifyDate = DateTime.Now;
                        resultInfo.IsSucc = db.Update(printTemplate) > 0;
                    }
                    else
                    {
                        // The inserted row uses the same defaults as the other savers. Only Code
                        // and Name differ.
                        PrintTemplate printTemplate = new PrintTemplate
                        {
                            UserId = Global.Setting.UserInfo.user_id,
                            Code = "Clothing",
                            Name = "商品标签二",
                            Template = JsonConvert.SerializeObject(pageInfo, new JsonSerializerSettings { DefaultValueHandling = DefaultValueHandling.Ignore }),
                            Creator = Global.Setting.UserInfo.user_id,
                            CreatedDate = DateTime.Now,
                            Modifier = Global.Setting.UserInfo.user_id,
                            ModifyDate = DateTime.Now,
                            IsEnabled = true,
                            PrintMode = EnPrintMode.NotAppoint
                        };
                        // Success again depends on the affected-row count being above zero.
                        resultInfo.IsSucc = db.Add(printTemplate) > 0;
                    }
                }

                if (!resultInfo.IsSucc)
                    resultInfo.Msg = "保存失败";

                return resultInfo;
            }
            catch (Exception ex)
            {
                // Errors in the key lookup, the serialization or the database calls all end up
                // here with the same message.
                AppLogger.Error(ex.Message, ex);
                resultInfo.Msg = "保存模板期间，程序发生错误";
                return resultInfo;
            }
        }
    }
}
