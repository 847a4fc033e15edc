// Cloud API stand-in: product, category, barcode and taste calls.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace ApiServer
{
    /// <summary>
    /// Products, categories, barcodes and tastes (ProductService): lists, add/edit, delete,
    /// and barcode look-ups.
    /// </summary>
    public static class ProductHandlers
    {
        public static void Register(Server server)
        {
            var store = server.Store;
            server.MapKey("/product/GetFirstCategory", (req, s) =>
            {
                var all = req.QBool("isall");
                var rows = store.Categories.Where(c => Json.Long(c, "sv_psc_parentid") == 0 && (all || Enabled(c)));
                return Reply.Ok(new JArray(rows.OrderBy(c => Json.Long(c, "sv_sort")).Select(Json.Copy)));
            });
            server.MapKey("/product/GetCategoryById", (req, s) =>
            {
                var cid = req.QLong("cid");
                var rows = store.Categories.Where(c => Json.Long(c, "sv_psc_parentid") == cid && cid != 0).OrderBy(c => Json.Long(c, "sv_sort"));
                return Reply.Ok(new JArray(Json.Page(rows, req.QInt("page", 1), req.QInt("count")).Select(Json.Copy)));
            });
            server.MapKey("/product/SaveCategory", (req, s) => SaveCategory(store, req.JsonObject()));
            server.MapKey("/product/GetProductPcCashierList", (req, s) => ProductList(store, req));
            server.MapKey("/product", (req, s) => req.Method == "DELETE" ? Delete(store, req.Q("ids")) : Save(store, req.JsonObject()));
            server.MapKey("/product/GetCashierTasteInfoQueryByProductId", (req, s) => Tastes(store, req.QLong("prdouct_id"), req.QLong("productcategoryId")));
            server.MapKey("/product/GetGoodsInfoByBarcode", (req, s) => Barcode(store, req.Q("barcode")));
            server.MapKey("/product/Getsv_more_barcodeList", (req, s) => Reply.Ok(new JArray(store.MoreBarcodes.Select(Json.Copy))));
        }

        private static bool Enabled(JObject c)
        {
            return c["sv_enabled"] == null || Json.Bool(c, "sv_enabled");
        }

        /// <summary>
        /// A top-level category carries productcategory_id/sv_pc_name, a sub-category
        /// productsubcategory_id/sv_psc_name and its parent in sv_psc_parentid (or productcategory_id).
        /// Id 0 adds, any other id edits.
        /// </summary>
        private static Reply SaveCategory(Store store, JObject body)
        {
            var isSub = body["sv_psc_name"] != null || Json.Long(body, "productsubcategory_id") != 0;
            var idKey = isSub ? "productsubcategory_id" : "productcategory_id";
            var nameKey = isSub ? "sv_psc_name" : "sv_pc_name";
            var name = Json.Str(body, nameKey);
            if (name.Length == 0) return Reply.Fail("分类名称不能为空");
            var id = Json.Long(body, idKey);
            long parent = 0;
            if (isSub)
            {
                parent = Json.Long(body, "sv_psc_parentid");
                if (parent == 0) parent = Json.Long(body, "productcategory_id");
                if (!store.Categories.Any(c => Json.Long(c, "sv_psc_parentid") == 0 && Json.Long(c, "productcategory_id") == parent))
                    return Reply.Fail("上级分类不存在");
            }
            if (store.Categories.Any(c => Json.Long(c, "sv_psc_parentid") == parent && Json.Str(c, nameKey) == name && Json.Long(c, idKey) != id))
                return Reply.Fail("分类名称已存在");

            JObject category;
            if (id == 0)
            {
                category = new JObject();
                id = store.NextId("category");
                store.Categories.Add(category);
            }
            else
            {
                category = store.Categories.FirstOrDefault(c => Json.Long(c, idKey) == id);
                if (category == null) return Reply.Fail("分类不存在");
            }
            foreach (var p in body.Properties()) category[p.Name] = p.Value.DeepClone();
            category[idKey] = id;
            category["sv_psc_parentid"] = parent;
            category["user_id"] = store.ShopUserId;
            if (category["sv_enabled"] == null) category["sv_enabled"] = true;
            return Reply.Ok(id.ToString());
        }

        private static Reply ProductList(Store store, Request req)
        {
            var first = req.QLong("category", -1);
            var second = req.QLong("producttype_id", -1);
            var name = req.Q("name");
            var isn = req.Q("isn");
            IEnumerable<JObject> rows = store.Products;
            if (isn.Length > 0) rows = rows.Where(p => Json.Str(p, "sv_p_barcode") == isn);
            if (first > 0) rows = rows.Where(p => Json.Long(p, "productcategory_id") == first);
            if (second > 0) rows = rows.Where(p => Json.Long(p, "productsubcategory_id") == second);
            if (name.Length > 0)
                rows = rows.Where(p => Json.Str(p, "sv_p_name").Contains(name) || Json.Str(p, "sv_p_barcode") == name ||
                                       Json.Str(p, "sv_mnemonic_code").IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0 ||
                                       Json.Str(p, "sv_p_artno") == name ||
                                       store.MoreBarcodes.Any(b => Json.Long(b, "product_id") == Json.Long(p, "product_id") && Json.Str(b, "barcode") == name));
            var all = rows.ToList();
            var size = req.QInt("pageSize", 20);
            var page = Json.Page(all, req.QInt("pageIndex", 1), size);
            // "total" is a page count: the client multiplies it by the page size.
            var pages = size <= 0 ? 1 : (all.Count + size - 1) / size;
            return Reply.Ok(new JObject { { "total", pages }, { "list", new JArray(page.Select(p => ProductRow(store, p))) } });
        }

        /// <summary>A product with its category names filled in from the categories, and the printer its first-level category is linked to.</summary>
        internal static JObject ProductRow(Store store, JObject p)
        {
            var row = Json.Copy(p);
            var first = store.Categories.FirstOrDefault(c => Json.Long(c, "sv_psc_parentid") == 0 && Json.Long(c, "productcategory_id") == Json.Long(p, "productcategory_id"));
            if (first != null) row["sv_pc_name"] = Json.Str(first, "sv_pc_name");
            var second = store.Categories.FirstOrDefault(c => Json.Long(c, "sv_psc_parentid") != 0 && Json.Long(c, "productsubcategory_id") == Json.Long(p, "productsubcategory_id"));
            if (second != null) row["sv_psc_name"] = Json.Str(second, "sv_psc_name");
            var category = Json.Long(p, "productcategory_id").ToString();
            var link = store.PrinterAssociations.FirstOrDefault(a => !Json.Bool(a, "is_delete") && Json.Str(a, "procut_category_id").Split(',').Contains(category));
            var printer = store.Printers.FirstOrDefault(x => link != null && Json.Long(x, "sv_printer_id") == Json.Long(link, "sv_printer_id") && !Json.Bool(x, "sv_is_active"));
            row["sv_printer_id"] = printer == null ? 0 : Json.Long(printer, "sv_printer_id");
            row["sv_printer_ip"] = Json.Str(printer, "sv_printer_ip");
            row["sv_printer_port"] = Json.Str(printer, "sv_printer_port");
            return row;
        }

        private static Reply Save(Store store, JObject body)
        {
            var name = Json.Str(body, "sv_p_name");
            if (name.Length == 0) return Reply.Fail("商品名称不能为空");
            var id = Json.Long(body, "product_id");
            var barcode = Json.Str(body, "sv_p_barcode");
            if (barcode.Length > 0 && store.Products.Any(p => Json.Str(p, "sv_p_barcode") == barcode && Json.Long(p, "product_id") != id))
                return Reply.Fail("商品条码已存在");

            JObject product;
            if (id == 0)
            {
                product = new JObject();
                id = store.NextId("product");
                store.Products.Add(product);
            }
            else
            {
                product = store.Product(id);
                if (product == null) return Reply.Fail("商品不存在");
            }
            foreach (var p in body.Properties()) product[p.Name] = p.Value.DeepClone();
            product["product_id"] = id;
            product["user_id"] = store.ShopUserId;
            return Reply.Ok(id.ToString());
        }

        private static Reply Delete(Store store, string ids)
        {
            var list = (ids ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(x => { long v; return long.TryParse(x, out v) ? v : 0; }).Where(v => v > 0).ToList();
            if (list.Count == 0) return Reply.Fail("请选择要删除的商品");
            var removed = store.Products.RemoveAll(p => list.Contains(Json.Long(p, "product_id")));
            store.MoreBarcodes.RemoveAll(b => list.Contains(Json.Long(b, "product_id")));
            return removed == 0 ? Reply.Fail("商品不存在") : Reply.Ok(removed);
        }

        /// <summary>
        /// Seeded tastes: {id, name, price, type (0 taste, 1 add-on, 2 spec), sv_newspec_algorithm,
        /// product_ids [..], category_ids [..]}; empty id lists mean every product.
        /// </summary>
        private static Reply Tastes(Store store, long productId, long categoryId)
        {
            Func<JObject, bool> applies = t =>
            {
                var pids = (t["product_ids"] as JArray)?.Select(x => (long)x).ToList() ?? new List<long>();
                var cids = (t["category_ids"] as JArray)?.Select(x => (long)x).ToList() ?? new List<long>();
                if (pids.Count == 0 && cids.Count == 0) return true;
                return pids.Contains(productId) || cids.Contains(categoryId);
            };
            var mine = store.Tastes.Where(applies).ToList();
            Func<int, JArray> of = type => new JArray(mine.Where(t => Json.Long(t, "type") == type).Select(t =>
            {
                var row = new JObject { { "id", t["id"] }, { "name", t["name"] }, { "price", t["price"] ?? 0 } };
                if (type == 2) row["sv_newspec_algorithm"] = t["sv_newspec_algorithm"] ?? 0;
                return row;
            }));
            return Reply.Ok(new JObject { { "tasteList", of(0) }, { "chargingList", of(1) }, { "specList", of(2) } });
        }

        /// <summary>The shop's own products first (main or extra barcode), then the seeded barcode library.</summary>
        private static Reply Barcode(Store store, string barcode)
        {
            if (string.IsNullOrEmpty(barcode)) return Reply.Fail("条码不能为空");
            var product = store.Products.FirstOrDefault(p => Json.Str(p, "sv_p_barcode") == barcode);
            if (product == null)
            {
                var extra = store.MoreBarcodes.FirstOrDefault(b => Json.Str(b, "barcode") == barcode);
                if (extra != null) product = store.Product(Json.Long(extra, "product_id"));
            }
            if (product != null)
                return Reply.Ok(new JObject
                {
                    { "probarcodelib_goods_name", Json.Str(product, "sv_p_name") },
                    { "probarcodelib_price", Json.Num(product, "sv_p_unitprice") },
                    { "probarcodelib_barcode", barcode }
                });
            var lib = store.BarcodeLibrary.FirstOrDefault(b => Json.Str(b, "probarcodelib_barcode") == barcode);
            return lib == null ? Reply.Fail("未找到该条码的商品") : Reply.Ok(Json.Copy(lib));
        }

    }
}
