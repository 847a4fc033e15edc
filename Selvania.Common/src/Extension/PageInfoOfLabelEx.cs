/*
 * Stores a label page layout as a per-user print template record. SaveTemplate uses the template
 * type to pick one of six private save routines. Each routine rewrites the page's known blocks to
 * brace placeholders and unhides them. It then serializes the whole page to JSON and either
 * updates the current user's row for that template code or inserts a new one. The page object
 * passed in is changed in place, so the caller sees the placeholder texts afterwards. Results come
 * back in a ResultInfo<bool>, and exceptions inside a routine's try block are logged and turned
 * into a message rather than rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Selvania.Model;
using Selvania.Model.Map;
using Newtonsoft.Json;

namespace Selvania.Common.Extension
{
    /// <summary>
    /// PageInfoOfLabel扩展方法
    /// </summary>
    public static class PageInfoOfLabelEx
    {

        /// <summary>
        /// 保存模板
        /// </summary>
        public static ResultInfo<bool> SaveTemplate(this PageInfoOfLabel pageInfo, PrinterTemplateType printerTemplateType)
        {
            // The template type alone picks the routine, and the routine fixes the stored Code and
            // Name. For example, PrinterTemplateType.Clothing ends up in the row whose Code is
            // "Clothing" and whose Name is "标签B".
            switch (printerTemplateType)
            {
                // The first two cases use the order-label placeholder set (shop, dish count,
                // title, taste, price, order and table numbers, phone, time, address). The other
                // four use the product-label set (title, unit price, barcode, specs).
                case PrinterTemplateType.LabelFk1://标签-店内标签为卡尺寸
                    return SaveTemplateOfLabelFk1(pageInfo);
                case PrinterTemplateType.CommodityLabel2://标签-外卖标签为40:70以内尺寸
                    return SaveTemplateOfCommodityLabel2(pageInfo);
                case PrinterTemplateType.LabelFk2://标签-A(取餐卡片尺寸)
                    return SaveTemplateOfLabelFk2(pageInfo);
                case PrinterTemplateType.Clothing://标签-B 比较正规的标签类型
                    return SaveTemplateOfClothing(pageInfo);
                case PrinterTemplateType.LabelC://标签-C
                    return SaveTemplateOfLabelC(pageInfo);
                case PrinterTemplateType.LabelD://标签-D
                    return SaveTemplateOfLabelD(pageInfo);
                // Any other template type is refused without touching the page or the database.
                // IsSucc is not assigned here, so it keeps whatever ResultInfo starts with, and
                // only Msg reports that saving is unsupported.
                default:
                    return new ResultInfo<bool>() { Msg = "该模板不支持保存" };
            }
        }

        /// <summary>
        /// 标签-店内标签为卡尺寸
        /// </summary>
        private static ResultInfo<bool> SaveTemplateOfLabelFk1(PageInfoOfLabel pageInfo)
        {
            // Created before the try so that the catch block can still fill in Msg and return this
            // same object.
            ResultInfo<bool> resultInfo = new ResultInfo<bool>();
            try
            {
                // Keys are block names in the page, and values are what the block's Text becomes.
                // Braced names are placeholders for later filling. OrderNo and TableNo keep a
                // fixed label in front, so a block keyed "OrderNo" is saved as "单号：{OrderNo}".
                Dictionary<string, string> textMap = new Dictionary<string, string>()
                {
                    { "ShopName","{ShopName}" },
                    { "NumberOfDishes","{NumberOfDishes}" },
                    { "Title","{Title}" },
                    { "Taste","{Taste}"},
                    { "TotalPrice","{TotalPrice}" },
                    { "OrderNo","单号：{OrderNo}" },
                    { "TableNo","牌号：{TableNo}"},
                    { "Phone","{Phone}" },
                    { "OrderTime","{OrderTime}"},
                    { "Address","{Address}"}
                };
                // Blocks is walked as key/value pairs. Only properties of each value change, not
                // the collection itself, so the enumeration stays valid. A null Blocks throws here
                // and ends up in the catch.
                foreach (var block in pageInfo.Blocks)
                {
                    // Blocks whose key is not in the map keep their current Text and IsHide
                    // exactly as the caller left them.
                    if (textMap.ContainsKey(block.Key))
                    {
                        // This overwrites whatever text the block held, so sample content shown
                        // while editing is not stored for mapped blocks.
                        block.Value.Text = textMap[block.Key];
                        // 空字段在打印填充时才隐藏
                        block.Value.IsHide = false;
                    }
                }
                // The Database instance is disposed at the end of this block, after either the
                // update or the insert.
                using (Database database = new Database())
                {
                    // Looks up rows for this template code owned by the signed-in user. Code is
                    // matched with an ordinal, case-sensitive comparison, so "labelfk1" would not
                    // match. ToList materializes the rows before the count check.
                    var printerTemplates = database.Set<PrintTemplate>().Where(q => "LabelFk1".Equals(q.Code, StringComparison.Ordinal) && q.UserId == Global.Setting.User.UserId).ToList();
                    if (printerTemplates.Count > 0)
                    {
                        // If several rows match, only the first one returned is overwritten and
                        // the others stay unchanged.
                        var printTemplate = printerTemplates[0];
                        // DefaultValueHandling.Ignore leaves out every property equal to its
                        // type's default. A block with IsHide false is therefore written with no
                        // IsHide key and reads back as false, and null values are dropped as well.
                        printTemplate.Template = JsonConvert.SerializeObject(pageInfo, new JsonSerializerSettings()
                        {
                            DefaultValueHandling = DefaultValueHandling.Ignore
                        });
                        // On update only the modifier fields are stamped; Creator and CreatedDate
                        // of the existing row are kept.
                        printTemplate.Modifier = Global.Setting.User.UserId;
                        printTemplate.ModifyDate = DateTime.Now;
                        // Success means the update reported more than zero affected rows; a result
                        // of zero leaves IsSucc false.
                        resultInfo.IsSucc = database.Update(printTemplate) > 0;
                    }
                    else
                    {
                        // No row exists yet for this user and code, so a new one is built. Creator
                        // and modifier are both the current user, both timestamps come from local
                        // DateTime.Now, the row is enabled with PrintMode 0, and Version records
                        // Global.Version as text.
                        var printTemplate = new PrintTemplate()
                        {
                            UserId = Global.Setting.User.UserId,
                            Code = "LabelFk1",
                            Name = "店内标签",
                            Template = JsonConvert.SerializeObject(pageInfo, new JsonSerializerSettings()
                            {
                                DefaultValueHandling = DefaultValueHandling.Ignore
                            }),
                            Creator = Global.Setting.User.UserId,
                            CreatedDate = DateTime.Now,
                            Modifier = Global.Setting.User.UserId,
                            ModifyDate = DateTime.Now,
                            IsEnabled = true,
                            PrintMode = 0,
                            Version = Global.Version.ToString()
                        };
                        // As with the update, a positive count from Add is taken as success.
                        resultInfo.IsSucc = database.Add(printTemplate) > 0;
                    }
                }
                // Msg is filled only when the database call reported no rows; on success it stays
                // as constructed.
                if (!resultInfo.IsSucc)
                {
                    resultInfo.Msg = "保存失败";
                }
                return resultInfo;
            }
            catch (Exception ex)
            {
                // Failures from the block loop, the user lookup, serialization or the database
                // call are logged with the message and exception object. The exception is not
                // rethrown.
                AppLogger.Error(ex.Message, ex, true);
                // The caller only gets a generic save-error text, and the details are found in the
                // log.
                resultInfo.Msg = "保存模板期间，程序发生错误";
                return resultInfo;
            }
        }

        /// <summary>
        /// 标签-外卖标签为40:70以内尺寸
        /// </summary>
        private static ResultInfo<bool> SaveTemplateOfCommodityLabel2(PageInfoOfLabel pageInfo)
        {
            ResultInfo<bool> resultInfo = new ResultInfo<bool>();
            try
            {
                // Same order-label placeholders as the LabelFk1 save. The two routines differ only
                // in the stored Code ("CommodityLabel2") and Name ("外卖标签").
                Dictionary<string, string> textMap = new Dictionary<string, string>()
                {
                    { "ShopName","{ShopName}" },
                    { "NumberOfDishes","{NumberOfDishes}" },
                    { "Title","{Title}" },
                    { "Taste","{Taste}"},
                    { "TotalPrice","{TotalPrice}" },
                    { "OrderNo","单号：{OrderNo}" },
                    { "TableNo","牌号：{TableNo}"},
                    { "Phone","{Phone}" },
                    { "OrderTime","{OrderTime}"},
                    { "Address","{Address}"}
                };
                foreach (var block in pageInfo.Blocks)
                {
                    if (textMap.ContainsKey(block.Key))
                    {
                        // For example, a Title block showing a sample dish name becomes "{Title}"
                        // before the page is serialized.
                        block.Value.Text = textMap[block.Key];
                        // 空字段在打印填充时才隐藏
                        block.Value.IsHide = false;
                    }
                }
                using (Database database = new Database())
                {
                    // Rows are keyed on the "CommodityLabel2" code plus the current user id, so
                    // each user keeps a separate copy of this layout.
                    var printerTemplates = database.Set<PrintTemplate>().Where(q => "CommodityLabel2".Equals(q.Code, StringComparison.Ordinal) && q.UserId == Global.Setting.User.UserId).ToList();
                    if (printerTemplates.Count > 0)
                    {
                        var printTemplate = printerTemplates[0];
                        // The JSON string replaces the whole stored template, so blocks removed
                        // from the page since the last save disappear from the record.
                        printTemplate.Template = JsonConvert.SerializeObject(pageInfo, new JsonSerializerSettings()
                        {
                            DefaultValueHandling = DefaultValueHandling.Ignore
                        });
                        printTemplate.Modifier = Global.Setting.User.UserId;
                        printTemplate.ModifyDate = DateTime.Now;
                        // IsSucc depends only on the affected-row count returned by Update.
                        resultInfo.IsSucc = database.Update(printTemplate) > 0;
                    }
                    else
                    {
                        var printTemplate = new PrintTemplate()
                        {
                            UserId = Global.Setting.User.UserId,
                            Code = "CommodityLabel2",
                            Name = "外卖标签",
                            Template = JsonConvert.SerializeObject(pageInfo, new JsonSerializerSettings()
                            {
                                DefaultValueHandling = DefaultValueHandling.Ignore
                            }),
                            Creator = Global.Setting.User.UserId,
                            CreatedDate = DateTime.Now,
                            Modifier = Global.Setting.User.UserId,
                            ModifyDate = DateTime.Now,
                            IsEnabled = true,
                            PrintMode = 0,
                            Version = Global.Version.ToString()
                        };
                        // A new record is created only when the lookup above found nothing for
                        // this user and code.
                        resultInfo.IsSucc = database.Add(printTemplate) > 0;
                    }
                }
                if (!resultInfo.IsSucc)
                {
                    resultInfo.Msg = "保存失败";
                }
                return resultInfo;
            }
            catch (Exception ex)
            {
                // Logged and swallowed like the other save routines; the method still returns
                // normally.
                AppLogger.Error(ex.Message, ex, true);
                resultInfo.Msg = "保存模板期间，程序发生错误";
                return resultInfo;
            }
        }

        /// <summary>
        /// 标签-A(取餐卡片尺寸)
        /// </summary>
        private static ResultInfo<bool> SaveTemplateOfLabelFk2(PageInfoOfLabel pageInfo)
        {
            ResultInfo<bool> resultInfo = new ResultInfo<bool>();
            try
            {
                // Product-label placeholder set. Both the Barcode text block and the BarcodeImage
                // block get "{Barcode}", so the two blocks carry the same placeholder.
                Dictionary<string, string> textMap = new Dictionary<string, string>()
                {
                    { "Title","{Title}" },
                    { "UnitPrice","{UnitPrice}" },
                    { "Barcode","{Barcode}" },
                    { "BarcodeImage","{Barcode}" },
                    { "Specs","{Specs}" }
                };
                foreach (var block in pageInfo.Blocks)
                {
                    if (textMap.ContainsKey(block.Key))
                    {
                        // Unlike the order labels, no fixed prefix is added here; every mapped
                        // block holds only its bare placeholder.
                        block.Value.Text = textMap[block.Key];
                        // 空字段在打印填充时才隐藏
                        block.Value.IsHide = false;
                    }
                }
                using (Database database = new Database())
                {
                    // The enum value LabelFk2 is saved under Code "LabelFk2" with Name "标签A", and
                    // lookups use the Code.
                    var printerTemplates = database.Set<PrintTemplate>().Where(q => "LabelFk2".Equals(q.Code, StringComparison.Ordinal) && q.UserId == Global.Setting.User.UserId).ToList();
                    if (printerTemplates.Count > 0)
                    {
                        var printTemplate = printerTemplates[0];
                        // Default-valued properties are omitted here too, so zero coordinates or
                        // false flags are not written out.
                        printTemplate.Template = JsonConvert.SerializeObject(pageInfo, new JsonSerializerSettings()
                        {
                            DefaultValueHandling = DefaultValueHandling.Ignore
                        });
                        printTemplate.Modifier = Global.Setting.User.UserId;
                        printTemplate.ModifyDate = DateTime.Now;
                        // The existing row keeps its original Version; only Template and the
                        // modifier fields change.
                        resultInfo.IsSucc = database.Update(printTemplate) > 0;
                    }
                    else
                    {
                        var printTemplate = new PrintTemplate()
                        {
                            UserId = Global.Setting.User.UserId,
                            Code = "LabelFk2",
                            Name = "标签A",
                            Template = JsonConvert.SerializeObject(pageInfo, new JsonSerializerSettings()
                            {
                                DefaultValueHandling = DefaultValueHandling.Ignore
                            }),
                            Creator = Global.Setting.User.UserId,
                            CreatedDate = DateTime.Now,
                            Modifier = Global.Setting.User.UserId,
                            ModifyDate = DateTime.Now,
                            IsEnabled = true,
                            PrintMode = 0,
                            Version = Global.Version.ToString()
                        };
                        // The Version string is written only when the row is first created.
                        resultInfo.IsSucc = database.Add(printTemplate) > 0;
                    }
                }
                if (!resultInfo.IsSucc)
                {
                    resultInfo.Msg = "保存失败";
                }
                return resultInfo;
            }
            catch (Exception ex)
            {
                AppLogger.Error(ex.Message, ex, true);
                resultInfo.Msg = "保存模板期间，程序发生错误";
                return resultInfo;
            }
        }

        /// <summary>
        /// 标签-B 比较正规的标签类型
        /// </summary>
        private static ResultInfo<bool> SaveTemplateOfClothing(PageInfoOfLabel pageInfo)
        {
            ResultInfo<bool> resultInfo = new ResultInfo<bool>();
            try
            {
                // Same map as the LabelFk2, LabelC and LabelD saves; only the stored Code and Name
                // differ between these four.
                Dictionary<string, string> textMap = new Dictionary<string, string>()
                {
                    { "Title","{Title}" },
                    { "UnitPrice","{UnitPrice}" },
                    { "Barcode","{Barcode}" },
                    { "BarcodeImage","{Barcode}" },
                    { "Specs","{Specs}" }
                };
                foreach (var block in pageInfo.Blocks)
                {
                    if (textMap.ContainsKey(block.Key))
                    {
                        block.Value.Text = textMap[block.Key];
                        // 空字段在打印填充时才隐藏
                        block.Value.IsHide = false;
                    }
                }
                using (Database database = new Database())
                {
                    // Stored under Code "Clothing" while its Name is "标签B", so the record's code
                    // matches the enum name, not the display name.
                    var printerTemplates = database.Set<PrintTemplate>().Where(q => "Clothing".Equals(q.Code, StringComparison.Ordinal) && q.UserId == Global.Setting.User.UserId).ToList();
                    if (printerTemplates.Count > 0)
                    {
                        var printTemplate = printerTemplates[0];
                        printTemplate.Template = JsonConvert.SerializeObject(pageInfo, new JsonSerializerSettings()
                        {
                            DefaultValueHandling = DefaultValueHandling.Ignore
                        });
                        printTemplate.Modifier = Global.Setting.User.UserId;
                        printTemplate.ModifyDate = DateTime.Now;
                        // A row that exists but matches no update still yields IsSucc false and
                        // the generic failure message below.
                        resultInfo.IsSucc = database.Update(printTemplate) > 0;
                    }
                    else
                    {
                        var printTemplate = new PrintTemplate()
                        {
                            UserId = Global.Setting.User.UserId,
                            Code = "Clothing",
                            Name = "标签B",
                            Template = JsonConvert.SerializeObject(pageInfo, new JsonSerializerSettings()
                            {
                                DefaultValueHandling = DefaultValueHandling.Ignore
                            }),
                            Creator = Global.Setting.User.UserId,
                            CreatedDate = DateTime.Now,
                            Modifier = Global.Setting.User.UserId,
                            ModifyDate = DateTime.Now,
                            IsEnabled = true,
                            PrintMode = 0,
                            Version = Global.Version.ToString()
                        };
                        // The inserted row is enabled immediately (IsEnabled true).
                        resultInfo.IsSucc = database.Add(printTemplate) > 0;
                    }
                }
                if (!resultInfo.IsSucc)
                {
                    resultInfo.Msg = "保存失败";
                }
                return resultInfo;
            }
            catch (Exception ex)
            {
                AppLogger.Error(ex.Message, ex, true);
                resultInfo.Msg = "保存模板期间，程序发生错误";
                return resultInfo;
            }
        }

        /// <summary>
        /// 标签-C
        /// </summary>
        private static ResultInfo<bool> SaveTemplateOfLabelC(PageInfoOfLabel pageInfo)
        {
            ResultInfo<bool> resultInfo = new ResultInfo<bool>();
            try
            {
                // Product-label placeholders again; a page without, say, a Specs block simply gets
                // no Specs placeholder.
                Dictionary<string, string> textMap = new Dictionary<string, string>()
                {
                    { "Title","{Title}" },
                    { "UnitPrice","{UnitPrice}" },
                    { "Barcode","{Barcode}" },
                    { "BarcodeImage","{Barcode}" },
                    { "Specs","{Specs}" }
                };
                foreach (var block in pageInfo.Blocks)
                {
                    if (textMap.ContainsKey(block.Key))
                    {
                        block.Value.Text = textMap[block.Key];
                        // 空字段在打印填充时才隐藏
                        block.Value.IsHide = false;
                    }
                }
                using (Database database = new Database())
                {
                    // Code "LabelC" is matched ordinally together with the current user id.
                    var printerTemplates = database.Set<PrintTemplate>().Where(q => "LabelC".Equals(q.Code, StringComparison.Ordinal) && q.UserId == Global.Setting.User.UserId).ToList();
                    if (printerTemplates.Count > 0)
                    {
                        var printTemplate = printerTemplates[0];
                        printTemplate.Template = JsonConvert.SerializeObject(pageInfo, new JsonSerializerSettings()
                        {
                            DefaultValueHandling = DefaultValueHandling.Ignore
                        });
                        printTemplate.Modifier = Global.Setting.User.UserId;
                        printTemplate.ModifyDate = DateTime.Now;
                        // A count of zero from Update leaves IsSucc false.
                        resultInfo.IsSucc = database.Update(printTemplate) > 0;
                    }
                    else
                    {
                        var printTemplate = new PrintTemplate()
                        {
                            UserId = Global.Setting.User.UserId,
                            Code = "LabelC",
                            Name = "标签C",
                            Template = JsonConvert.SerializeObject(pageInfo, new JsonSerializerSettings()
                            {
                                DefaultValueHandling = DefaultValueHandling.Ignore
                            }),
                            Creator = Global.Setting.User.UserId,
                            CreatedDate = DateTime.Now,
                            Modifier = Global.Setting.User.UserId,
                            ModifyDate = DateTime.Now,
                            IsEnabled = true,
                            PrintMode = 0,
                            Version = Global.Version.ToString()
                        };
                        // New rows get Name "标签C" and PrintMode 0.
                        resultInfo.IsSucc = database.Add(printTemplate) > 0;
                    }
                }
                if (!resultInfo.IsSucc)
                {
                    resultInfo.Msg = "保存失败";
                }
                return resultInfo;
            }
            catch (Exception ex)
            {
                AppLogger.Error(ex.Message, ex, true);
                resultInfo.Msg = "保存模板期间，程序发生错误";
                return resultInfo;
            }
        }

        /// <summary>
        /// 标签-D
        /// </summary>
        private static ResultInfo<bool> SaveTemplateOfLabelD(PageInfoOfLabel pageInfo)
        {
            ResultInfo<bool> resultInfo = new ResultInfo<bool>();
            try
            {
                // Last of the product-label routines, with the same five keys as the LabelFk2
                // save.
                Dictionary<string, string> textMap = new Dictionary<string, string>()
                {
                    { "Title","{Title}" },
                    { "UnitPrice","{UnitPrice}" },
                    { "Barcode","{Barcode}" },
                    { "BarcodeImage","{Barcode}" },
                    { "Specs","{Specs}" }
                };
                foreach (var block in pageInfo.Blocks)
                {
                    if (textMap.ContainsKey(block.Key))
                    {
                        block.Value.Text = textMap[block.Key];
                        // 空字段在打印填充时才隐藏
                        block.Value.IsHide = false;
                    }
                }
                using (Database database = new Database())
                {
                    // Code "LabelD" together with the current user id identifies the row; reading
                    // Global.Setting.User throws into the catch if it is not set.
                    var printerTemplates = database.Set<PrintTemplate>().Where(q => "LabelD".Equals(q.Code, StringComparison.Ordinal) && q.UserId == Global.Setting.User.UserId).ToList();
                    if (printerTemplates.Count > 0)
                    {
                        var printTemplate = printerTemplates[0];
                        printTemplate.Template = JsonConvert.SerializeObject(pageInfo, new JsonSerializerSettings()
                        {
                            DefaultValueHandling = DefaultValueHandling.Ignore
                        });
                        printTemplate.Modifier = Global.Setting.User.UserId;
                        printTemplate.ModifyDate = DateTime.Now;
                        // As in the other routines, Modifier and ModifyDate are stamped before the
                        // update call.
                        resultInfo.IsSucc = database.Update(printTemplate) > 0;
                    }
                    else
                    {
                        var printTemplate = new PrintTemplate()
                        {
                            UserId = Global.Setting.User.UserId,
                            Code = "LabelD",
                            Name = "标签D",
                            Template = JsonConvert.SerializeObject(pageInfo, new JsonSerializerSettings()
                            {
                                DefaultValueHandling = DefaultValueHandling.Ignore
                            }),
                            Creator = Global.Setting.User.UserId,
                            CreatedDate = DateTime.Now,
                            Modifier = Global.Setting.User.UserId,
                            ModifyDate = DateTime.Now,
                            IsEnabled = true,
                            PrintMode = 0,
                            Version = Global.Version.ToString()
                        };
                        // Name "标签D" is set only on creation and is not changed by later updates.
                        resultInfo.IsSucc = database.Add(printTemplate) > 0;
                    }
                }
                if (!resultInfo.IsSucc)
                {
                    resultInfo.Msg = "保存失败";
                }
                // Reached after either branch; Msg is already set if the database reported no
                // affected rows.
                return resultInfo;
            }
            catch (Exception ex)
            {
                // The true flag is passed through to AppLogger.Error unchanged, as in every save
                // routine here.
                AppLogger.Error(ex.Message, ex, true);
                resultInfo.Msg = "保存模板期间，程序发生错误";
                return resultInfo;
            }
        }

    }

}
