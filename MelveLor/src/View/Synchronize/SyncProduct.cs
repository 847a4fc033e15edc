/*
 * Keeps products, product categories and extra bar codes in step between the server, the local
 * database and Global.Setting, and searches the in-memory products. Sync fetches all three through
 * SyncFunc; in the background it then applies them on the dispatcher with UpdateGlobal followed by
 * UpdateDatabase. ReadDatabase loads all three for the current user. The categories and barCodes
 * fields carry what SyncFunc or ReadDatabase gathered into the next UpdateGlobal and
 * UpdateDatabase.
 */
using Selvania.Common;
using Selvania.Common.Extension;
using Selvania.Common.Synchronize;
using Selvania.DAL;
using Selvania.Interfaces;
using Selvania.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using Map = Selvania.Model.Map;

namespace MelveLor.View.Synchronize
{
    /// <summary>
    /// 商品、商品分类与一品多码同步，以及从内存中查找商品
    /// </summary>
    internal sealed class SyncProduct : SynchronizeListBase<Product>, IProductManager
    {
        /// <summary>
        /// 每页商品数
        /// </summary>
        private const int PageSize = 200;

        /// <summary>
        /// Categories and bar codes come with the products: Sync and ReadDatabase fill them, and
        /// UpdateGlobal/UpdateDatabase apply them together with the products.
        /// </summary>
        private List<ProductCategory> categories;
        private List<ProductBarCode> barCodes;

        private bool? isBackground;
        /// <summary>
        /// Defaults to background until a value is set.
        /// </summary>
        public override bool IsBackground
        {
            get { return isBackground ?? true; }
            set { isBackground = value; }
        }

        #region 联网
        public override ResultInfo<List<Product>> Sync()
        {
            // In the foreground the fetched data is returned unapplied, so the caller must apply
            // it.
            if (!IsBackground)
                return SyncFunc();

            // Runs under ThreadHelper.DefaultLock and returns null at once; a failed fetch is
            // dropped without touching memory or the database.
            ThreadHelper.QueueUserWorkItemWithLock(() =>
            {
                var result = SyncFunc();
                if (!result.IsSucc) return;

                // Memory is updated before the database in one dispatcher callback, with canDelete
                // true for both.
                DispatcherHelper.BeginInvoke(a => { UpdateGlobal(a, true); UpdateDatabase(a, true); }, result.Data);
            }, ThreadHelper.DefaultLock);
            return null;
        }

        /// <summary>
        /// All categories (first and second level), all products page by page, then the extra bar
        /// codes. Any failure discards what was gathered.
        /// </summary>
        private ResultInfo<List<Product>> SyncFunc()
        {
            var result = new ResultInfo<List<Product>>();
            var token = Global.Setting.Token;

            var first = ProductService.GetFirstCategory(token, true);
            if (!first.IsSucc)
            {
                result.Msg = first.Msg;
                return result;
            }
            // First-level categories lead the list, followed by the children fetched for each of
            // them in turn; one failed request ends the whole sync.
            var categoryList = new List<ProductCategory>(first.Data);
            foreach (var category in first.Data)
            {
                var second = ProductService.GetCategoryById(token, (int)category.OnlineId, 1, 1000);
                if (!second.IsSucc)
                {
                    result.Msg = second.Msg;
                    return result;
                }
                categoryList.AddRange(second.Data);
            }

            var products = new List<Product>();
            // Example: with Item1 450, pages 1 and 2 bring 200 each and page 3 brings 50, which is
            // short, so the loop stops; with Item1 400 it stops after page 2 because 2 × 200 >=
            // 400.
            for (int page = 1; ; page++)
            {
                var list = ProductService.GetProductList(token, page, PageSize);
                if (!list.IsSucc)
                {
                    result.Msg = list.Msg;
                    return result;
                }
                products.AddRange(list.Data.Item2);
                // Item1 is the page count times the page size (see GetProductList).
                if (list.Data.Item2.Count < PageSize || page * PageSize >= list.Data.Item1) break;
            }

            var codes = ProductService.GetProductsBarCodes(token);
            if (!codes.IsSucc)
            {
                result.Msg = codes.Msg;
                return result;
            }

            // The fields are set only after every request succeeded, so a failed sync keeps the
            // previous categories and bar codes.
            categories = categoryList;
            barCodes = codes.Data;
            result.Data = products;
            result.IsSucc = true;
            return result;
        }
        #endregion

        #region 内存数据
        public override void UpdateGlobal(List<Product> products, bool canDelete = false)
        {
            // Rows without a UserId get the current user's, since ReadDatabase and UpdateDatabase
            // filter on it.
            foreach (var product in products)
                if (string.IsNullOrEmpty(product.UserId)) product.UserId = Global.Setting.User.UserId;

            // A null field leaves the in-memory categories or bar codes as they are.
            if (categories != null)
            {
                foreach (var category in categories)
                    if (string.IsNullOrEmpty(category.UserId)) category.UserId = Global.Setting.User.UserId;
                Global.Setting.ProductCategories = categories.OrderBy(q => q.Sort).ToList();
            }
            if (barCodes != null)
            {
                foreach (var code in barCodes)
                    if (string.IsNullOrEmpty(code.UserId)) code.UserId = Global.Setting.User.UserId;
                Global.Setting.ProductBarCodes = barCodes;
            }
            // Flags products that have a Type 2 taste in Global.Setting.Tastes before the list is
            // published.
            SyncTaste.SetCanChooseSpec(products);
            // A new list is assigned so that Setting raises the change and the product panels
            // reload.
            Global.Setting.Products = new List<Product>(products);
        }

        public override ResultInfo<List<Product>> ReadDatabase()
        {
            var result = new ResultInfo<List<Product>>();
            try
            {
                // Categories and bar codes go into the fields here, so a following UpdateGlobal or
                // UpdateDatabase applies them with the products.
                using (Map.Database db = new Map.Database())
                {
                    var userId = Global.Setting.User.UserId;
                    result.Data = db.Set<Product>().Where(q => q.UserId == userId).ToList();
                    categories = db.Set<ProductCategory>().Where(q => q.UserId == userId).ToList();
                    barCodes = db.Set<ProductBarCode>().Where(q => q.UserId == userId).ToList();
                }
                result.IsSucc = true;
                return result;
            }
            catch (Exception ex)
            {
                // The exception is logged, and the caller gets IsSucc false with a general
                // message.
                AppLogger.Error(ex.Message, ex, true);
                result.Msg = "读取本地商品数据期间，应用程序发生异常";
                return result;
            }
        }

        public override ResultInfo<bool> UpdateDatabase(List<Product> list, bool canDelete = false)
        {
            var userId = Global.Setting.User.UserId;
            // Products match on OnlineId among the current user's rows; a failure here stops
            // before categories and bar codes are written.
            var result = DataHelper.UpdateDatabase<Product>(list, q => q.UserId == userId, (a, b) => a.OnlineId == b.OnlineId, canDelete);
            if (!result.IsSucc) return result;
            if (categories != null)
            {
                // Categories match only when both OnlineId and ParentId agree.
                result = DataHelper.UpdateDatabase<ProductCategory>(categories, q => q.UserId == userId, (a, b) => a.OnlineId == b.OnlineId && a.ParentId == b.ParentId, canDelete);
                if (!result.IsSucc) return result;
            }
            if (barCodes != null)
                result = DataHelper.UpdateDatabase<ProductBarCode>(barCodes, q => q.UserId == userId, (a, b) => a.OnlineId == b.OnlineId, canDelete);
            // The result is that of the last write performed.
            return result;
        }
        #endregion

        #region 查找
        /// <summary>
        /// 从内存中查找商品：分类为 -1 表示全部；条码（含一品多码）完全匹配优先，其次电子秤条码，否则按名称、助记码、条码、货号包含查找
        /// </summary>
        public List<Product> SearchFromGlobal(long categoryIdOfFirst, long categoryIdOfSecond, string search, Func<IEnumerable<Product>, IEnumerable<Product>> filter = null)
        {
            // Deleted products are always left out; -1 skips that category level, and the optional
            // filter runs before any text search.
            IEnumerable<Product> list = Global.Setting.Products.Where(q => !q.IsDeleted);
            if (categoryIdOfFirst != -1) list = list.Where(q => q.CategoryIdOfFirst == categoryIdOfFirst);
            if (categoryIdOfSecond != -1) list = list.Where(q => q.CategoryIdOfSecond == categoryIdOfSecond);
            if (filter != null) list = filter(list);
            // A null or empty search returns the filtered list without matching text.
            if (string.IsNullOrEmpty(search)) return list.ToList();

            search = search.Trim();
            // Ids of products that own an extra bar code equal to the trimmed text; an exact match
            // on either kind of code wins over every other rule.
            var ids = new HashSet<long>(Global.Setting.ProductBarCodes.Where(q => q.BarCode == search).Select(q => q.ProductId));
            var exact = list.Where(q => q.BarCode == search || ids.Contains(q.OnlineId)).ToList();
            if (exact.Count > 0) return exact;
            //电子秤条码：第3到7位为称重商品的货号
            if (search.Length == 13)
            {
                // Example: "2012345000018" gives Substring(2, 5) = "12345", compared only with the
                // ProductNo of weighed products.
                var weighed = list.Where(q => q.PricingMethod == PricingMethod.Weighting && q.ProductNo == search.Substring(2, 5)).ToList();
                if (weighed.Count > 0) return weighed;
            }

            // Fallback: case-insensitive substring match on name, mnemonic code, bar code or
            // product number.
            return list.Where(q => Contains(q.Name, search) || Contains(q.MnemonicCode, search)
                                   || Contains(q.BarCode, search) || Contains(q.ProductNo, search)).ToList();
        }

        private static bool Contains(string text, string search)
        {
            // Null or empty fields never match.
            return !string.IsNullOrEmpty(text) && text.IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0;
        }
        #endregion
    }
}
