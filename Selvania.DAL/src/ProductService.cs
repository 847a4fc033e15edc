/*
 * Gives a point-of-sale client its product, category, order, settlement and serial-number
 * operations, online through HTTP and offline through a local Database. Each online method builds
 * a relative URL with the token as the key parameter and calls HttpHelper. It checks the
 * transport-level IsSucc first and the server's succeed flag second, then turns values into models
 * with ModelConvertHelper or direct JObject reads inside a ResultInfo. The offline methods read
 * and write SettleOfOrder, CateringTable, SerialNumber and EveryDaySerialNumber rows scoped to
 * Global.Setting.User.UserId, and append HttpQueue entries that hold the method name and the
 * serialized parameters. Global.Setting.User.UserConfig.SerialNumber is shared state; the
 * GetSerialNo callback and both offline order paths change it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Selvania.Common;
using Selvania.Common.Extension;
using Selvania.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Selvania.Model.Map;

namespace Selvania.DAL
{
    /// <summary>
    /// 商品服务
    /// </summary>
    public static class ProductService
    {
        /// <summary>
        /// 获取一级分类
        /// </summary>
        /// <param name="token"></param>
        /// <param name="includeDisable"></param>
        /// <returns></returns>
        public static ResultInfo<List<ProductCategory>> GetFirstCategory(string token, bool includeDisable = false)
        {
            // ResultInfo starts empty, and every early return below sets only Msg, so callers must
            // check IsSucc before reading Data.
            var result = new ResultInfo<List<ProductCategory>>();
            try
            {
                // bool.ToString yields "True" or "False", so isall is sent with that
                // capitalization; as in every online call here, the token travels as the key query
                // parameter.
                var url = string.Format("/product/GetFirstCategory?key={0}&isall={1}", token, includeDisable.ToString());
                var checkResult = new HttpHelper().HttpGet<CheckResult>(url);
                // Two failure levels are checked in order: IsSucc covers the HTTP call itself and
                // its message is passed on unchanged, while data.succeed below is the server's own
                // verdict.
                if (!checkResult.IsSucc)
                {
                    result.Msg = checkResult.Msg;
                    return result;
                }

                var data = checkResult.Data;
                if (!data.succeed)
                {
                    // The ToErrorMsg text is appended to a fixed prefix, so the caller gets one
                    // string that names both the operation and the server's reason.
                    result.Msg = "获取一级分类失败" + data.ToErrorMsg();
                    return result;
                }

                // values is read with as, so a missing or non-array payload gives an empty list
                // and still counts as success, not as an error.
                var categories = data.values as JArray;
                if (categories != null)
                    result.Data = ModelConvertHelper.ParseJson<ProductCategory>(categories);
                else result.Data = new List<ProductCategory>();
                result.IsSucc = true;
                return result;
            }
            catch (Exception exp)
            {
                // Any exception, including one thrown while parsing the array, is logged with the
                // exception object and replaced by a generic message, so this method does not
                // throw for those.
                AppLogger.Error(exp.Message, exp);
                result.Msg = "获取一级分类期间，应用程序发生异常";
                return result;
            }
        }

        /// <summary>
        /// 获取二级分类
        /// </summary>
        /// <param name="token"></param>
        /// <param name="cid"></param>        
        /// <param name="page"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public static ResultInfo<List<ProductCategory>> GetCategoryById(string token, int cid, int page, int count)
        {
            var result = new ResultInfo<List<ProductCategory>>();
            try
            {
                // cid, page and count are passed on as decimal strings exactly as given; no range
                // check happens here.
                var url = string.Format("/product/GetCategoryById?key={0}&cid={1}&page={2}&count={3}", token, cid.ToString(), page.ToString(), count.ToString());
                var checkResult = new HttpHelper().HttpGet<CheckResult>(url);
                if (!checkResult.IsSucc)
                {
                    result.Msg = checkResult.Msg;
                    return result;
                }

                var data = checkResult.Data;
                if (!data.succeed)
                {
                    result.Msg = "获取二级分类失败" + data.ToErrorMsg();
                    return result;
                }

                // Same fallback as GetFirstCategory: a null or non-array values yields an empty
                // list with IsSucc true.
                var categories = data.values as JArray;
                if (categories != null)
                    result.Data = ModelConvertHelper.ParseJson<ProductCategory>(categories);
                else result.Data = new List<ProductCategory>();
                result.IsSucc = true;
                return result;
            }
            catch (Exception exp)
            {
                AppLogger.Error(exp.Message, exp);
                result.Msg = "获取二级分类期间，应用程序发生异常";
                return result;
            }
        }

        /// <summary>
        /// 新增商品分类
        /// </summary>
        /// <param name="token"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public static ResultInfo<bool> SaveCategory(string token, string data)
        {
            // This method has no try/catch, so an exception from the HTTP call reaches the caller
            // instead of becoming a Msg.
            var result = new ResultInfo<bool>();
            var url = "/product/SaveCategory?key=" + token;
            // data is posted as the request body exactly as given, so the caller must pass text
            // that is already serialized.
            var checkResult = new HttpHelper().HttpPost<CheckResult>(url, data);
            if (!checkResult.IsSucc)
            {
                result.Msg = checkResult.Msg;
                return result;
            }

            var data2 = checkResult.Data;
            if (!data2.succeed)
            {
                result.Msg = "新增商品分类失败" + data2.ToErrorMsg();
                return result;
            }

            // Both flags are set together, so on success Data is true, and on every failure path
            // Data keeps its default false.
            result.IsSucc = result.Data = true;
            return result;
        }

        /// <summary>
        /// 获取商品列表
        /// </summary>
        /// <param name="token"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="categoryIdOfFirst"></param>
        /// <param name="categoryIdOfSecond"></param>
        /// <param name="search"></param>
        /// <param name="isn"></param>
        /// <returns></returns>
        public static ResultInfo<Tuple<int, List<Product>>> GetProductList(string token, int pageIndex, int pageSize,
            long categoryIdOfFirst = -1, long categoryIdOfSecond = -1, string search = null, string isn = null)
        {
            var result = new ResultInfo<Tuple<int, List<Product>>>();
            try
            {
                // string.Format renders a null search or isn as empty text, giving name= and isn=;
                // the default -1 for both category ids is sent as the literal -1.
                var url = string.Format("/product/GetProductPcCashierList?key={0}&pageIndex={1}&pageSize={2}&category={3}&producttype_id={4}&name={5}&isn={6}", token, pageIndex, pageSize, categoryIdOfFirst.ToString(), categoryIdOfSecond.ToString(), search,isn);
                var checkResult = new HttpHelper().HttpGet<CheckResult>(url);
                if (!checkResult.IsSucc)
                {
                    result.Msg = checkResult.Msg;
                    return result;
                }

                var data = checkResult.Data;
                // Unlike the category calls, a succeeded response with null values counts as
                // failure here, because the code below needs an object.
                if (!data.succeed || data.values == null)
                {
                    result.Msg = "获取商品失败" + data.ToErrorMsg();
                    return result;
                }

                // The hard cast throws InvalidCastException when values is not a JSON object, and
                // the catch below turns that into the generic list error.
                var jValue = ((JObject)data.values);
                // The first tuple item is pageSize multiplied by the server's total field: with
                // pageSize 20 and total 3 the tuple carries 60.
                var total = pageSize * jValue.GetValue<int>("total");
                var list = jValue.GetValue<JArray>("list");

                // A missing list still succeeds, and carries the computed total with an empty
                // product list.
                if (list == null)
                    result.Data = new Tuple<int, List<Product>>(total, new List<Product>());
                else
                {
                    var products = ModelConvertHelper.ParseJson<Product>(list);
                    result.Data = new Tuple<int, List<Product>>(total, products);
                }
                result.IsSucc = true;
                return result;
            }
            catch (Exception exp)
            {
                AppLogger.Error(exp.Message, exp);
                result.Msg = "获取商品列表期间，应用程序发生异常";
                return result;
            }
        }

        /// <summary>
        /// 反结帐
        /// </summary>
        /// <param name="order"></param>
        /// <returns></returns>
        public static ResultInfo<long> AntiSettlement(string token, SettleOfOrder order)
        {
            // The order is converted with ToDataOfPlaceOrder, the same conversion PlaceOrder uses,
            // and sent as JSON. There is no try/catch, so serialization or network exceptions
            // reach the caller.
            var result = new ResultInfo<long>();
            var url = "/Order/AntiSettlement?key=" + token;
            var data = order.ToDataOfPlaceOrder();
            var json = JsonConvert.SerializeObject(data);
            var checkResult = new HttpHelper().HttpPost<CheckResult>(url, json);

            if (!checkResult.IsSucc)
            {
                result.Msg = checkResult.Msg;
                return result;
            }

            var data2 = checkResult.Data;
            if (!data2.succeed)
            {
                result.Msg = "生成反结账单失败" + data2.ToErrorMsg();
                return result;
            }

            long id;

            // The new record id is parsed from values; if values is null or not a number, Data
            // stays 0 but the call is still reported as succeeded.
            if (long.TryParse(data2.values?.ToString(), out id))
                result.Data = id;

            result.IsSucc = true;
            return result;
        }

        /// <summary>
        /// 获取沽清商品
        /// </summary>        
        /// <returns></returns>
        public static ResultInfo<List<Product>> GetSelectList(string token)
        {
            var result = new ResultInfo<List<Product>>();
            var url = "/product/GetSelectList?key=" + token;
            var checkResult = new HttpHelper().HttpGet<CheckResult>(url);
            if (!checkResult.IsSucc)
            {
                result.Msg = checkResult.Msg;
                return result;
            }

            var data = checkResult.Data;
            if (!data.succeed)
            {
                result.Msg = "获取沽清商品失败" + data.ToErrorMsg();
                return result;
            }

            // A hard cast is used here, so a non-array values throws InvalidCastException, and
            // without a try/catch that exception reaches the caller.
            var data1 = (JArray)checkResult.Data.values;
            result.Data = ModelConvertHelper.ParseJson<Product>(data1);

            result.IsSucc = true;
            return result;
        }

        /// <summary>
        /// 修改沽清商品
        /// </summary>
        /// <param name="token"></param>
        /// <param name="product"></param>
        /// <returns></returns>
        public static ResultInfo<bool> OperateProductExtend(string token, sv_product product)
        {
            var result = new ResultInfo<bool>();
            var url = "/product/OperateProductExtend?key=" + token;
            // The product is serialized with JsonConvert here, whereas AddProductNew uses
            // ModelConvertHelper.SerializeObject for its body.
            var checkResult = new HttpHelper().HttpPost<CheckResult>(url, JsonConvert.SerializeObject(product));
            if (!checkResult.IsSucc)
            {
                result.Msg = checkResult.Msg;
                return result;
            }

            var data = checkResult.Data;
            if (!data.succeed)
            {
                result.Msg = "修改沽清商品失败" + data.ToErrorMsg();
                return result;
            }

            // Only success is reported: Data is left at its default false even when the update
            // worked, so callers should rely on IsSucc.
            result.IsSucc = true;
            return result;
        }

        /// <summary>
        /// 添加或修改商品信息
        /// </summary>
        /// <param name="token"></param>
        /// <param name="product"></param>
        /// <returns></returns>
        public static ResultInfo<long> AddProductNew(string token, Product product)
        {
            var result = new ResultInfo<long>();
            // DeleteProducts posts to the same /product path with a key; the two differ in the ids
            // parameter and in the third argument passed to HttpPost.
            var url = string.Format("/product?key={0}&p_source=400",token);

            var serializedProduct = ModelConvertHelper.SerializeObject(product);
            // null is passed as the third HttpPost argument here, while DeleteProducts passes
            // "Delete" in the same position.
            var checkResult = new HttpHelper().HttpPost<CheckResult>(url, serializedProduct, null);
            if (!checkResult.IsSucc)
            {
                result.Msg = checkResult.Msg;
                return result;
            }

            var data = checkResult.Data;
            if (!data.succeed)
            {
                result.Msg = "添加或修改商品信息失败" + data.ToErrorMsg();
                return result;
            }

            // 服务器返回商品ID
            long id;
            // A null or non-numeric values leaves Data at 0 while IsSucc is still set to true.
            if (long.TryParse(data.values?.ToString(), out id))
                result.Data = id;

            result.IsSucc = true;
            return result;
        }

        /// <summary>
        /// 根据商品ID查询相关口味信息
        /// </summary>
        /// <param name="token"></param>
        /// <param name="productId"></param>
        /// <param name="productcategoryId"></param>
        /// <returns></returns>
        public static ResultInfo<List<Taste>> GetCashierTasteInfoQueryByProductId(string token, long productId, long productcategoryId)
        {
            var result = new ResultInfo<List<Taste>>();
            // productId and productcategoryId are formatted as decimal numbers, and the query
            // parameter names are sent exactly as written.
            var url = string.Format("/product/GetCashierTasteInfoQueryByProductId?key={0}&prdouct_id={1}&productcategoryId={2}", token, productId, productcategoryId);
            var checkResult = new HttpHelper().HttpGet<CheckResult>(url);
            if (!checkResult.IsSucc)
            {
                result.Msg = checkResult.Msg;
                return result;
            }

            var data = checkResult.Data;
            if (!data.succeed)
            {
                result.Msg = "查询相关口味信息失败" + data.ToErrorMsg();
                return result;
            }

            // Success and an empty list are set before the payload is inspected, so a values that
            // is not an object returns success with no entries.
            result.IsSucc = true;
            result.Data = new List<Taste>();

            var json = data.values as JObject;
            if (json == null)
                return result;

            // The three loops append in a fixed order into one flat list: tastes with Type left at
            // its default, then chargings with Type 1, then specifications with Type 2. Every
            // entry takes ProductId from the argument, not from the payload.
            var tastes = json.GetValues<JObject>("tasteList.[*]");
            foreach (var x in tastes)
            {
                result.Data.Add(new Taste
                {
                    OnlineId = x.GetValue<long>("id"),
                    Name = x.GetValue<string>("name"),
                    Price = x.GetValue<double>("price"),
                    ProductId = productId
                });
            }

            // Charging entries read the same id, name and price fields as tastes and differ only
            // by Type 1.
            var chargings = json.GetValues<JObject>("chargingList.[*]");
            foreach (var x in chargings)
            {
                result.Data.Add(new Taste
                {
                    OnlineId = x.GetValue<long>("id"),
                    Name = x.GetValue<string>("name"),
                    Price = x.GetValue<double>("price"),
                    Type = 1,
                    ProductId = productId
                });
            }

            // Specification entries are the only ones that read sv_newspec_algorithm, which goes
            // into PricingMethod.
            var specifications = json.GetValues<JObject>("specList.[*]");
            foreach (var x in specifications)
            {
                result.Data.Add(new Taste
                {
                    OnlineId = x.GetValue<long>("id"),
                    Name = x.GetValue<string>("name"),
                    Price = x.GetValue<double>("price"),
                    Type = 2,
                    PricingMethod = x.GetValue<int>("sv_newspec_algorithm"),
                    ProductId = productId
                });
            }

            return result;
        }

        /// <summary>
        /// 获取流水号
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        public static ResultInfo<string> GetSerialNo(string token)
        {
            var result = new ResultInfo<string>();
            try
            {
                // The serial number comes from the user page response, and the whole user
                // configuration is converted along the way.
                var url = "/System/GetUserPage?key=" + token;

                var checkResult = new HttpHelper().HttpGet<CheckResult>(url);
                if (!checkResult.IsSucc)
                {
                    result.Msg = checkResult.Msg;
                    return result;
                }

                var data = checkResult.Data;
                if (!data.succeed || data.values == null)
                {
                    result.Msg = "获取流水号失败" + data.ToErrorMsg();
                    return result;
                }

                var json = (JObject)data.values;
                // sv_userconfig is mapped to UserConfig first, and the returned string is its
                // SerialNumber in decimal, e.g. 1052 becomes "1052".
                var userConfig = json.ToObject<sv_userconfig>().ToUserConfig();
                result.Data = userConfig.SerialNumber.ToString();
                result.IsSucc = true;

                // The converted config is passed as the state of a callback queued through
                // ThreadHelper.QueueUserWorkItem. result is returned right after queuing, and this
                // method does not wait for the callback.
                ThreadHelper.QueueUserWorkItem<UserConfig>((state) =>
                {
                    // The serial number is compared separately, so the offline SerialNumber row is
                    // rewritten through UpdateSerialNoOffline only when the number changed.
                    if (Global.Setting.User.UserConfig.SerialNumber != state.SerialNumber)
                    {
                        Global.Setting.User.UserConfig.SerialNumber = state.SerialNumber;
                        ProductService.UpdateSerialNoOffline(state.SerialNumber);
                    }

                    // The whole config is then compared with Equals. If it differs, it replaces
                    // Global.Setting.User.UserConfig and is stored through
                    // LoginService.UpdateUserConfigOffline.
                    if (!Global.Setting.User.UserConfig.Equals(state))
                    {
                        Global.Setting.User.UserConfig = state;
                        LoginService.UpdateUserConfigOffline(state);
                    }
                }, userConfig);

                return result;
            }
            catch (Exception exp)
            {
                AppLogger.Error(exp.Message, exp);
                result.Msg = "获取流水号期间，应用程序发生异常";
                return result;
            }
        }

        /// <summary>
        /// 获取离线流水记录
        /// </summary>
        /// <returns></returns>
        public static ResultInfo<string> GetSerialNoOffline()
        {
            var result = new ResultInfo<string>();
            try
            {
                // First throws when the current user has no SerialNumber row, and the catch
                // reports that as the offline error. The row must therefore exist, for example
                // created by UpdateSerialNoOffline, before this can succeed.
                using (var context = new Database())
                {
                    var info = context.Set<SerialNumber>()
                        .Where(q => q.UserId == Global.Setting.User.UserId)
                        .First();
                    result.Data = info.Number.ToString();
                }
                result.IsSucc = true;
                return result;
            }
            catch (Exception exp)
            {
                AppLogger.Error(exp.Message, exp);
                result.Msg = "离线获取流水号期间，应用程序发生异常";
                return result;
            }
        }

        /// <summary>
        /// 更新离线流水记录
        /// </summary>
        /// <param name="number"></param>
        /// <returns></returns>
        public static ResultInfo<bool> UpdateSerialNoOffline(long number)
        {
            var result = new ResultInfo<bool>();
            try
            {
                // count holds the affected row count returned by Add or Update, and that count
                // decides success below.
                var count = 0;
                using (var context = new Database())
                {
                    var info = context.Set<SerialNumber>()
                        .Where(q => q.UserId == Global.Setting.User.UserId)
                        .FirstOrDefault();

                    // Works as an upsert keyed by Global.Setting.User.UserId: a missing row is
                    // created with the given number and an existing one is overwritten, e.g.
                    // stored 100 and number 120 leaves 120.
                    if (info == null)
                    {
                        info = new SerialNumber
                        {
                            UserId = Global.Setting.User.UserId,
                            Number = number
                        };
                        count = context.Add(info);
                    }
                    else
                    {
                        info.Number = number;
                        count = context.Update(info);
                    }
                }

                // A zero or negative count is reported as failure, with only Msg set.
                if (count <= 0)
                    result.Msg = "更新流水号失败";
                else result.IsSucc = true;
                return result;
            }
            catch (Exception exp)
            {
                AppLogger.Error(exp.Message, exp);
                result.Msg = "更新离线流水号期间，应用程序发生异常";
                return result;
            }
        }

        /// <summary>
        /// 获取每日流水号
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        public static ResultInfo<string> GetSerialNoDaily(string token)
        {
            var result = new ResultInfo<string>();

            // plusone=true is always sent; this method offers no way to request the daily number
            // without that flag.
            var url = string.Format("/System/GetDailySerialNumber?key={0}&plusone=true", token);

            var checkResult = new HttpHelper().HttpGet<CheckResult>(url);
            if (!checkResult.IsSucc)
            {
                result.Msg = checkResult.Msg;
                return result;
            }

            var data = checkResult.Data;
            if (!data.succeed || (dynamic)data.values == null)
            {
                result.Msg = "获取每日流水号失败" + data.ToErrorMsg();
                return result;
            }

            // values is not null after the check above, so Data holds its string form.
            result.Data = data.values?.ToString();

            result.IsSucc = true;
            return result;
        }

        /// <summary>
        /// 获取离线每日流水记录
        /// </summary>
        /// <returns></returns>
        public static ResultInfo<string> GetSerialNoDailyOffline()
        {
            var result = new ResultInfo<string>();
            try
            {
                var count = 0;
                using (var context = new Database())
                {
                    // First throws if the user has no EveryDaySerialNumber row, and the catch
                    // reports that as an offline error.
                    var entity = context.Set<EveryDaySerialNumber>()
                        .Where(q => q.UserId == Global.Setting.User.UserId)
                        .First();

                    // Only the day of the month is compared: a stored Day of 14 read on the 15th
                    // resets Number to 1 and writes it back before the number is built.
                    var today = DateTime.Now.Day;

                    if (entity.Day != today)
                    {
                        entity.Day = today;
                        entity.Number = 1;
                        count = context.Update(entity);
                        if (count <= 0)
                        {
                            result.Msg = "更新每日流水号失败";
                            return result;
                        }
                    }

                    // Reading does not advance the counter; SettleOffline increments it when an
                    // order carries a daily serial number.
                    result.Data = entity.BuildSerialNumber();
                }

                result.IsSucc = true;
                return result;
            }
            catch (Exception exp)
            {
                AppLogger.Error(exp.Message, exp);
                result.Msg = "离线获取每日流水号期间，应用程序发生异常";
                return result;
            }
        }

        /// <summary>
        /// 下单
        /// </summary>
        /// <param name="order"></param>
        /// <returns></returns>
        public static ResultInfo<string> PlaceOrder(string token, SettleOfOrder order)
        {
            var result = new ResultInfo<string>();
            // An order with no products is rejected before any request is made, and this check
            // runs outside the try block.
            if (order.Products.Count == 0)
            {
                result.Msg = "请选择商品！";
                return result;
            }
            try
            {
                var url = "/Order/Post_guadan?key=" + token;
                var data = order.ToDataOfPlaceOrder();
                var json = JsonConvert.SerializeObject(data);
                var checkResult = new HttpHelper().HttpPost<CheckResult>(url, json);
                if (!checkResult.IsSucc)
                {
                    result.Msg = checkResult.Msg;
                    return result;
                }

                var data2 = checkResult.Data;
                // The response must carry an object, because the order number is read from its
                // wt_nober field.
                if (!data2.succeed || data2.values == null)
                {
                    result.Msg = "下单失败" + data2.ToErrorMsg();
                    return result;
                }

                var jObject = (JObject)data2.values;
                result.Data = jObject.GetString("wt_nober");
                result.IsSucc = true;
                return result;
            }
            catch (Exception exp)
            {
                AppLogger.Error(exp.Message, exp);
                result.Msg = "下单期间，应用程序发生异常";
                return result;
            }
        }

        /// <summary>
        /// 下单至桌台并离线
        /// </summary>
        /// <returns></returns>
        public static ResultInfo<string> PlaceOrderWithTableOffline(SettleOfOrder order, SettleOfOrder source)
        {
            var result = new ResultInfo<string>();
            try
            {
                // ProductsJson is filled from order.Products before the order is serialized. data
                // is a finished string, so the later reassignment in the IsAddNew branch does not
                // alter the queued payload.
                order.ProductsJson = JsonConvert.SerializeObject(order.Products);
                var data = JsonConvert.SerializeObject(order);
                var count = 0;
                using (var context = new Database())
                {
                    // When adding to an existing table order, the stored row gets ProductsJson
                    // from source.Products. The order also takes the OfflineId of the row matched
                    // by user, table and WithoutListId; First throws if no such row exists.
                    if (order.IsAddNew)
                    {
                        order.ProductsJson = JsonConvert.SerializeObject(source.Products);
                        var entity = context.Set<SettleOfOrder>()
                            .Where(q => q.UserId == Global.Setting.User.UserId && q.TableId == order.TableId && q.WithoutListId == order.WithoutListId)
                            .First();
                        order.OfflineId = entity.OfflineId;
                        count = context.Update(order);
                    }
                    else
                    {
                        // A new order takes one id from context.Id for both OfflineId and
                        // WithoutListId, and the table below is linked to it through that same
                        // value.
                        order.OfflineId = order.WithoutListId = context.Id("SettleOfOrder");
                        count = context.Add(order);
                    }

                    if (count <= 0)
                    {
                        result.Msg = "离线下单失败";
                        return result;
                    }

                    // The table is found by its OnlineId equal to order.TableId; First throws if
                    // the table is not stored locally.
                    var table = context.Set<CateringTable>()
                            .Where(q => q.UserId == Global.Setting.User.UserId && q.OnlineId == order.TableId)
                            .First();

                    // Anti-settlement orders give the table the anti-settlement potted status and
                    // other orders the normal potted status. Amount and WithoutListId are
                    // overwritten on every call.
                    table.Status = order.IsAntiSettlement ? (int)TableStatus.AntiSettlementPotted : (int)TableStatus.Potted;
                    table.Amount = order.AmountOfPaid;
                    table.WithoutListId = order.WithoutListId;
                    // BeginTime is set only when empty, so adding to a table that already has an
                    // order keeps the time of its first order.
                    if (!table.BeginTime.HasValue)
                        table.BeginTime = order.OrderTime;

                    count = context.Update(table);
                    if (count <= 0)
                    {
                        result.Msg = "更新桌台失败";
                        return result;
                    }

                    var serNo = context.Set<SerialNumber>()
                     .Where(q => q.UserId == Global.Setting.User.UserId)
                     .First();
                    // The local counter advances only when the order used the current number.
                    // Stored 105 with order SerialNo 105 gives 106 in both the row and
                    // Global.Setting.User.UserConfig; an order carrying 104 leaves both unchanged.
                    if (order.SerialNo.ToObject<long>() == serNo.Number)
                    {
                        Global.Setting.User.UserConfig.SerialNumber = serNo.Number = serNo.Number + 1;
                        count = context.Update(serNo);
                        if (count <= 0)
                        {
                            result.Msg = "更新流水号失败";
                            return result;
                        }
                    }

                    // The queue entry records the method name and a string array holding the
                    // serialized order and its OfflineId, so the entry carries the same payload
                    // together with its local id.
                    var queue = new HttpQueue
                    {
                        UserId = Global.Setting.User.UserId,
                        Remarks = "离线下单",
                        Method = "PlaceOrderWithTableOffline",
                        ParamsJson = JsonConvert.SerializeObject(new string[] { data, order.OfflineId.ToString() })
                    };
                    count = context.Add(queue);
                    if (count <= 0)
                    {
                        result.Msg = "创建同步记录失败";
                        return result;
                    }
                }

                // The caller gets the order's own SerialNo, not the incremented counter.
                result.Data = order.SerialNo;
                result.IsSucc = true;
                return result;
            }
            catch (Exception exp)
            {
                AppLogger.Error(exp.Message, exp);
                result.Msg = "离线下单期间，应用程序发生异常";
                return result;
            }
        }

        /// <summary>
        /// 结账
        /// </summary>
        /// <param name="order"></param>
        public static ResultInfo<string> Settle(string token, SettleOfOrder order)
        {
            var result = new ResultInfo<string>();

            // An empty or null Authcode selects /Order/Post_settle and any other value selects
            // /api/PayMent/Post_settle; the same body is sent either way.
            var url = string.Format("{0}?key={1}",string.IsNullOrEmpty(order.Authcode) ? "/Order/Post_settle" : "/api/PayMent/Post_settle",token);

            // Unlike AntiSettlement and PlaceOrder, settlement converts the order with
            // ToDataOfSettle, passing true.
            var data = order.ToDataOfSettle(true);

            var json = JsonConvert.SerializeObject(data);

            var checkResult = new HttpHelper().HttpPost<CheckResult>(url, json);
            if (!checkResult.IsSucc)
            {
                result.Msg = checkResult.Msg;
                return result;
            }

            var data2 = checkResult.Data;
            // This endpoint's answer is read from Result instead of values, and a null Result
            // counts as failure.
            if (!data2.succeed || data2.Result == null)
            {
                result.Msg = "结算失败" + data2.ToErrorMsg();
                return result;
            }

            result.Data = data2.Result?.ToString();
            result.IsSucc = true;
            return result;
        }

        /// <summary>
        /// 离线结账
        /// </summary>
        /// <param name="order"></param>
        public static ResultInfo<string> SettleOffline(SettleOfOrder order)
        {
            var result = new ResultInfo<string>();
            try
            {

                // As in PlaceOrderWithTableOffline, ProductsJson is refreshed before serializing.
                // data is captured here, so the ids assigned below are not part of the queued
                // order string.
                order.ProductsJson = JsonConvert.SerializeObject(order.Products);

                var data = JsonConvert.SerializeObject(order);
                var count = 0;
                using (var context = new Database())
                {
                    // orderId stays 0 except on the anti-settlement path, where it carries the id
                    // of the anti-settlement record into the queue parameters.
                    var orderId = 0L;
                    // With a WithoutListId of 0 no existing row is looked up, and a new row is
                    // added with one fresh id as both OfflineId and OrderId.
                    if (order.WithoutListId == 0L)
                    {
                        order.OfflineId = order.OrderId = context.Id("SettleOfOrder");
                        count = context.Add(order);
                    }
                    else
                    {
                        // The existing row is matched by user and WithoutListId, and by table only
                        // when order.TableId is non-zero, so an order with TableId 0 matches a row
                        // on any table.
                        var existOrder = (from q in context.Set<SettleOfOrder>()
                                          where q.UserId == Global.Setting.User.UserId && (order.TableId == 0 || q.TableId == order.TableId) && q.WithoutListId == order.WithoutListId
                                          select q).FirstOrDefault();

                        // Anti-settlement stores two rows. The first is the anti-settlement record
                        // itself, added or updated with IsDeleted false. The second is a fresh
                        // copy with IsAntiSettlement false and a new id as both OfflineId and
                        // OrderId.
                        if (order.IsAntiSettlement)
                        {
                            order.IsDeleted = false;
                            if (existOrder == null)
                            {
                                order.OfflineId = orderId = context.Id("SettleOfOrder");
                                count = context.Add(order);
                            }
                            else
                            {
                                order.OfflineId = orderId = existOrder.OfflineId;
                                count = context.Update(order);
                            }

                            // This check covers only the first write; the second Add is checked by
                            // the shared count test after the branch.
                            if (count <= 0)
                            {
                                result.Msg = "更新反结账单失败";
                                return result;
                            }

                            order.IsAntiSettlement = false;
                            order.OfflineId = order.OrderId = context.Id("SettleOfOrder");
                            count = context.Add(order);
                            // Both flags are set on the order object after the second Add, so that
                            // Add ran with IsAntiSettlement false and IsDeleted false.
                            order.IsAntiSettlement = true;
                            order.IsDeleted = true;
                        }
                        else
                        {
                            // A normal settlement either updates the matched row in place, reusing
                            // its OfflineId as OrderId, or adds a new row when none matches.
                            if (existOrder == null)
                            {
                                order.OfflineId = order.OrderId = context.Id("SettleOfOrder");
                                count = context.Add(order);
                            }
                            else
                            {
                                order.OfflineId = order.OrderId = existOrder.OfflineId;
                                count = context.Update(order);
                            }
                        }
                    }

                    // count here reflects the last write made in whichever branch ran.
                    if (count <= 0)
                    {
                        result.Msg = "离线结账失败";
                        return result;
                    }

                    // A TableId of 0 skips the table update entirely.
                    if (order.TableId != 0L)
                    {
                        var table = context.Set<CateringTable>()
                            .Where(q => q.UserId == Global.Setting.User.UserId && q.OnlineId == order.TableId)
                            .First();

                        // ClearTable resets the table first; NotClearTable then only sets the
                        // status of the cleared table back to Open.
                        table.ClearTable();
                        if (order.NotClearTable)
                            table.Status = (int)TableStatus.Open;
                        count = context.Update(table);

                        if (count <= 0)
                        {
                            result.Msg = "更新桌台失败";
                            return result;
                        }
                    }

                    var serNo = context.Set<SerialNumber>()
                    .Where(q => q.UserId == Global.Setting.User.UserId)
                    .First();
                    // Same rule as in PlaceOrderWithTableOffline: the counter and the Global
                    // config advance only when the order's SerialNo equals the stored number.
                    if (order.SerialNo.ToObject<long>() == serNo.Number)
                    {
                        Global.Setting.User.UserConfig.SerialNumber = serNo.Number = serNo.Number + 1;
                        count = context.Update(serNo);
                        if (count <= 0)
                        {
                            result.Msg = "更新流水号失败";
                            return result;
                        }
                    }

                    // The daily counter is touched only when the order carries a non-empty daily
                    // serial number string.
                    if (!string.IsNullOrEmpty(order.SerialNoDaily))
                    {
                        var serNoDaily = context.Set<EveryDaySerialNumber>()
                        .Where(q => q.UserId == Global.Setting.User.UserId)
                        .First();

                        var today = DateTime.Now.Day;
                        // A stored Day other than today's day of the month sets Number to 2, where
                        // GetSerialNoDailyOffline resets to 1. On the same day it adds one, e.g. 7
                        // becomes 8.
                        if (serNoDaily.Day != today)
                        {
                            serNoDaily.Day = today;
                            serNoDaily.Number = 2;
                        }
                        else
                            serNoDaily.Number = serNoDaily.Number + 1;
                        count = context.Update(serNoDaily);
                        if (count <= 0)
                        {
                            result.Msg = "更新每日流水号失败";
                            return result;
                        }
                    }

                    // Three strings are queued: the order JSON, the final OfflineId (the copy's id
                    // on the anti-settlement path) and orderId, which is 0 unless the
                    // anti-settlement path ran.
                    var queue = new HttpQueue
                    {
                        UserId = Global.Setting.User.UserId,
                        Remarks = "离线结账",
                        Method = "SettleOffline",
                        ParamsJson = JsonConvert.SerializeObject(new string[] { data, order.OfflineId.ToString(), orderId.ToString() })
                    };
                    count = context.Add(queue);
                    if (count <= 0)
                    {
                        result.Msg = "创建同步记录失败";
                        return result;
                    }
                }
                // As in the table variant, the caller receives the order's own SerialNo.
                result.Data = order.SerialNo;
                result.IsSucc = true;
                return result;
            }
            catch (Exception exp)
            {
                AppLogger.Error(exp.Message, exp);
                result.Msg = "离线结账期间，应用程序发生异常";
                return result;
            }
        }

        /// <summary>
        /// 根据商品条码获取商品信息
        /// </summary>
        /// <returns></returns>
        public static ResultInfo<Product> GetGoodsInfoByBarcode(string token, string barCode)
        {
            var result = new ResultInfo<Product>();
            // The barcode is inserted into the query as given.
            var url = string.Format("/product/GetGoodsInfoByBarcode?key={0}&barcode={1}", token, barCode);

            var checkResult = new HttpHelper().HttpGet<CheckResult>(url);
            if (!checkResult.IsSucc)
            {
                result.Msg = checkResult.Msg;
                return result;
            }

            var data = checkResult.Data;
            if (!data.succeed || (dynamic)data.values == null)
            {
                result.Msg = "查询商品失败" + data.ToErrorMsg();
                return result;
            }

            // Only the name, original unit price and barcode are filled, from the probarcodelib
            // fields; every other Product member keeps its default.
            var json = (JObject)data.values;
            var product = new Product
            {
                Name = json.GetString("probarcodelib_goods_name"),
                UnitPriceOfOriginal = json.GetValue<double>("probarcodelib_price"),
                BarCode = json.GetString("probarcodelib_barcode")
            };

            result.Data = product;
            result.IsSucc = true;
            return result;
        }

        /// <summary>
        /// 商品拆箱
        /// </summary>
        /// <param name="token"></param>
        /// <param name="product_id"></param>
        /// <param name="pricing_method"></param>
        /// <param name="product_parent_id"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public static ResultInfo<bool> Unbox(string token, long product_id, int pricing_method, long product_parent_id, double count)
        {
            var result = new ResultInfo<bool>();
            // All arguments travel in the query string through string.Format, and the POST body is
            // empty.
            var url = string.Format("/product/ProductDevanning?key={0}&id={1}&type={2}&parentid={3}&ordernumber={4}", token, product_id, pricing_method, product_parent_id, count);

            var checkResult = new HttpHelper().HttpPost<CheckResult>(url, string.Empty);
            if (!checkResult.IsSucc)
            {
                result.Msg = checkResult.Msg;
                return result;
            }

            var data = checkResult.Data;
            if (!data.succeed)
            {
                result.Msg = "商品拆箱失败" + data.ToErrorMsg();
                return result;
            }

            // As in OperateProductExtend, success leaves Data at false, so callers should rely on
            // IsSucc.
            result.IsSucc = true;
            return result;
        }

        /// <summary>
        /// 退货
        /// </summary>
        /// <param name="token"></param>
        /// <param name="cause"></param>
        /// <param name="remark"></param>
        /// <param name="order_id"></param>
        /// <param name="product_id"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public static ResultInfo<bool> Return(string token, string cause, string remark, long order_id, long product_id = 0L, double count = 0d)
        {
            var result = new ResultInfo<bool>();
            var url = "/intelligent/returensales_new?key=" + token;

            // The five body fields are always sent, and return_type is added below depending on
            // the product id.
            var data = new JObject();
            data.Add("order_id", order_id);
            data.Add("order_product_id", product_id);
            data.Add("return_cause", cause);
            data.Add("return_num", count);
            data.Add("return_remark", remark);
            // A product_id of 0, the default, sends return_type 1; any other product id sends
            // return_type 0.
            if (product_id == 0)
            {
                data.Add("return_type", 1);
                data["order_product_id"] = product_id;
                data["return_num"] = count;
            }
            else data.Add("return_type", 0);

            var json = JsonConvert.SerializeObject(data);
            var checkResult = new HttpHelper().HttpPost<CheckResult>(url, json);
            if (!checkResult.IsSucc)
            {
                result.Msg = checkResult.Msg;
                return result;
            }

            var res = checkResult.Data;
            if (!res.succeed)
            {
                result.Msg = "退货失败" + res.ToErrorMsg();
                return result;
            }

            result.IsSucc = true;
            return result;
        }

        /// <summary>
        /// 批量删除商品
        /// </summary>
        /// <param name="token"></param>
        /// <param name="product_ids"></param>
        /// <returns></returns>
        public static ResultInfo<bool> DeleteProducts(string token, params long[] product_ids)
        {
            var result = new ResultInfo<bool>();

            // string.Join builds a comma list, e.g. ids 3, 7 and 9 become "3,7,9"; calling with no
            // ids sends an empty ids value.
            var ids = string.Join(",", product_ids);
            var url = string.Format("/product?key={0}&ids={1}", token, ids);
            // The "Delete" third argument is what sets this call apart from AddProductNew's post
            // to the same /product path, which passes null there.
            var checkResult = new HttpHelper().HttpPost<CheckResult>(url, string.Empty, "Delete");
            if (!checkResult.IsSucc)
            {
                result.Msg = checkResult.Msg;
                return result;
            }

            var data = checkResult.Data;
            if (!data.succeed)
            {
                result.Msg = "删除商品失败" + data.ToErrorMsg();
                return result;
            }

            result.IsSucc = true;
            return result;
        }

        /// <summary>
        /// 获取自动生成的商品条码
        /// </summary>
        /// <returns></returns>
        public static ResultInfo<string> GetAutomaticallyGenerateBarCode(string token, bool isAdded)
        {
            var result = new ResultInfo<string>();
            // isAdded is sent in plusone as "True" or "False".
            var url = string.Format("/product/GetAutomaticallyGenerateMemberId?key={0}&plusone={1}", token, isAdded);
            var checkResult = new HttpHelper().HttpGet<CheckResult>(url);
            if (!checkResult.IsSucc)
            {
                result.Msg = checkResult.Msg;
                return result;
            }

            var data = checkResult.Data;
            if (!data.succeed || (dynamic)data.values == null)
            {
                result.Msg = "获取商品条码失败" + data.ToErrorMsg();
                return result;
            }

            // values is not null after the check above, so Data is its string form.
            result.Data = data.values.ToString();
            result.IsSucc = true;
            return result;
        }

        /// <summary>
        /// Fetches the product barcode list in one request. As in the category calls, it returns an
        /// empty list with success when values is not an array, and it logs any exception and
        /// converts it into a message.
        /// </summary>
        public static ResultInfo<List<ProductBarCode>> GetProductsBarCodes(string token)
        {
            var result= new ResultInfo<List<ProductBarCode>>();
            try
            {
                var url = "/product/Getsv_more_barcodeList?key=" + token;
                var checkResult = new HttpHelper().HttpGet<CheckResult>(url);
                if (!checkResult.IsSucc)
                {
                    result.Msg = checkResult.Msg;
                    return result;
                }
                var data = checkResult.Data;
                if (!data.succeed)
                {
                    result.Msg = "查询一品多码失败" + data.ToErrorMsg();
                    return result;
                }

                var jArray = data.values as JArray;
                if (jArray == null)
                    result.Data = new List<ProductBarCode>();
                else result.Data = ModelConvertHelper.ParseJson<ProductBarCode>(jArray);
                result.IsSucc = true;
                return result;
            }
            catch (Exception exp)
            {
                AppLogger.Error(exp.Message, exp);
                result.Msg = "查询一品多码期间，应用程序发生异常！";
                return result;
            }
        }
    }
}
