/*
 * Converts a Product into other shapes: an sv_product record, label data, and a priced settlement
 * line with its package contents. It also fills in printer details and works out a member
 * discount. Package handling has two steps: GetPackageProducts parses PackageProductsJson into
 * settlement lines, and GetPackageProductGroups parses PackageGroupJson into groups. It then
 * places those lines into the groups by GroupId and corrects each group's counts.
 * ToSettleOfProduct depends on the grouped result for its add-price. AssociatePrinter and
 * GetDiscount read shared configuration from Global.Setting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Selvania.Model;
using Newtonsoft.Json.Linq;

namespace Selvania.Common.Extension
{
    public static class ProductEx
    {
        /// <summary>
        /// Copies fields one to one into a new sv_product; the int casts narrow the category ids
        /// and OnlineId.
        /// </summary>
        public static sv_product ToSvProduct(this Product product)
        {
            var svProduct = new sv_product();
            svProduct.user_id = product.UserId;
            svProduct.sv_p_name = product.Name;
            svProduct.sv_p_total_weight = product.TotalWeightOfStock;
            svProduct.sv_p_storage = product.QuantityOfStock;
            svProduct.sv_p_artno = product.ProductNo;
            svProduct.sv_p_barcode = product.BarCode;
            svProduct.sv_p_unitprice = product.UnitPriceOfOriginal;
            svProduct.sv_purchaseprice = product.PurchasePrice;
            svProduct.sv_distributionprice = product.DeliveryPrice;
            svProduct.productcategory_id = (int)product.CategoryIdOfFirst;
            svProduct.sv_pc_name = product.CategoryNameOfFirst;
            svProduct.productsubcategory_id = (int)product.CategoryIdOfSecond;
            svProduct.sv_psc_name = product.CategoryNameOfSecond;
            svProduct.sv_p_specs = product.Specs;
            svProduct.sv_product_type = product.ProductType;
            svProduct.sv_p_minunitprice = product.UnitPriceOfMinimum;
            svProduct.sv_p_mindiscount = product.DiscountOfMinimum;
            svProduct.sv_p_memberprice = product.UnitPriceOfMember;
            svProduct.sv_printer_id = product.PrinterId;
            svProduct.sv_printer_ip = product.PrinterIp;
            svProduct.sv_printer_port = product.PrinterPort;
            svProduct.sv_product_integral = product.ProductIntegral;
            // The numeric value goes through its string form into the enum; Enum.Parse also
            // accepts a numeric string that matches no named member, so such a value is kept
            // rather than rejected.
            svProduct.sv_pricing_method = (EnumPricingMethod)Enum.Parse(typeof(EnumPricingMethod), product.PricingMethod.ToString());
            svProduct.sv_packing_charges = product.UnitPriceOfPack;
            svProduct.sv_is_select = product.IsMinqing;
            svProduct.sv_select_remaining = product.QuantityOfMinqing;
            svProduct.sv_p_unit = product.NameOfUnit;
            svProduct.product_id = (int)product.OnlineId;
            svProduct.producttype_id = product.CategoryType;
            svProduct.sv_p_images = product.Images;
            svProduct.sv_groupjson = product.PackageGroupJson;
            svProduct.combination_new = product.PackageProductsJson;
            return svProduct;
        }

        /// <summary>
        /// Only name, specs, original and member unit price and barcode reach the label.
        /// </summary>
        public static LabelTemplateData ToLabelTemplateData(this Product product)
        {
            var data = new LabelTemplateData()
            {
                Title = product.Name,
                Specs = product.Specs,
                UnitPrice = product.UnitPriceOfOriginal,
                UnitPriceOfMember = product.UnitPriceOfMember,
                Barcode = product.BarCode
            };

            return data;
        } 

        /// <summary>
        /// The defaults give one unit and a member discount factor of 1; the line holds the result
        /// of product.Copy() rather than the caller's product.
        /// </summary>
        public static SettleOfProduct ToSettleOfProduct(this Product product, double count = 1, double discountOfMember = 1)
        {
            var copyOfProduct = product.Copy();
            var settleProduct = new SettleOfProduct()
            {
                Product = copyOfProduct,
                UnitPriceOfOriginal = copyOfProduct.UnitPriceOfOriginal,
                QuantityOfBuy = count,
                PackageProductGroups = copyOfProduct.GetPackageProductGroups(),
                UnitPriceOfUnpack = copyOfProduct.UnitPriceOfPack,
                OriginalPriceOfProduct = copyOfProduct.UnitPriceOfOriginal,
                DiscountOfMember = discountOfMember
            };
            // MinimumPrice and the add-price must be set before CalculatePrice runs, since it is
            // the last step.
            settleProduct.MinimumPrice = settleProduct.GetMinimumPrice();
            // Per-unit add-price is the sum of TotalOfAddPrice over required package items in
            // every group; two required items each with quantity 2 and add price 3 give 6 + 6 =
            // 12, and optional items add nothing.
            settleProduct.UnitPriceOfAddPrice = settleProduct.PackageProductGroups.Sum(q => q.PackageProducts.Where(p => p.IsRequired).Sum(o => o.TotalOfAddPrice));
            settleProduct.CalculatePrice();
            return settleProduct;
        }

        /// <summary>
        /// Returns an empty list for a product whose ProductType is 0 or that has no package JSON;
        /// otherwise each array element becomes one settlement line.
        /// </summary>
        public static List<SettleOfProduct> GetPackageProducts(this Product product, bool includeTastes = true)
        {
            var packageProducts = new List<SettleOfProduct>();
            if (product.ProductType == 0 || string.IsNullOrEmpty(product.PackageProductsJson))
            {
                return packageProducts;
            }

            var products = JArray.Parse(product.PackageProductsJson);
            foreach (var json in products)
            {
                var settleProduct = new SettleOfProduct();
                var pkgProduct = new Product()
                {
                    OnlineId = json.GetValue<long>("product_list_id"),
                    Name = json.GetValue<string>("sv_p_name"),
                    PrinterIp = json.GetValue<string>("sv_printer_ip"),
                    PrinterPort = json.GetValue<string>("sv_printer_port"),
                    CategoryIdOfFirst = json.GetValue<int>("productcategory_id")
                };
                settleProduct.Product = pkgProduct;
                // Outside catering mode every package item counts as required, whatever
                // is_required says.
                settleProduct.IsRequired = Global.Setting.IsCatering ? json.GetValue<bool>("is_required") : true;
                settleProduct.QuantityOfBuy = json.GetValue<double>("product_number");
                settleProduct.UnitPriceOfAddPrice = json.GetValue<double>("add_price");
                settleProduct.GroupId = json.GetValue<int>("groupingid");
                // Add-price total for the item is quantity times unit add price, e.g. 2 × 1.5 = 3.
                settleProduct.TotalOfAddPrice = settleProduct.QuantityOfBuy * settleProduct.UnitPriceOfAddPrice;
                // GetPackageProductGroups passes false, so grouped items carry no tastes or taste
                // totals.
                if (includeTastes)
                {
                    var tastes = json.GetValue<JArray>("listTaste");
                    if (tastes != null && tastes.HasValues)
                    {
                        foreach (var jsonTaste in tastes)
                        {
                            settleProduct.Tastes.Add(new Taste()
                            {
                                OnlineId = jsonTaste.GetValue<long>("sv_taste_id"),
                                Name = jsonTaste.GetValue<string>("Name"),
                                Price = jsonTaste.GetValue<double>("Price"),
                                Type = jsonTaste.GetValue<int>("sv_taste_data_type")
                            });
                        }

                        // Only tastes whose PricingMethod is 0 are summed; with prices 2 and 3 and
                        // quantity 2 this gives 5 per unit and a TotalOfTaste of 10.
                        settleProduct.UnitPriceOfTaste = settleProduct.Tastes
                            .Where(q => q.PricingMethod == 0)
                            .Sum(q => q.Price);
                        settleProduct.TotalOfTaste = settleProduct.UnitPriceOfTaste * settleProduct.QuantityOfBuy;
                    }
                }
                packageProducts.Add(settleProduct);
            }

            return packageProducts;
        }

        /// <summary>
        /// Products that are not ProductType.Packaging get an empty list.
        /// </summary>
        public static List<PackageProductGroup> GetPackageProductGroups(this Product product)
        {
            var packageGroups = new List<PackageProductGroup>();
            if (product.ProductType != ProductType.Packaging)
            {
                return packageGroups;
            }

            if (!string.IsNullOrEmpty(product.PackageGroupJson))
            {
                var jsonGroups = JToken.Parse(product.PackageGroupJson);
                // Group JSON with no values, such as an empty array, yields one catch-all group
                // with Sort -1 and an unset GroupId; SelectedCount int.MaxValue marks it for
                // replacement by the item count later.
                if (!jsonGroups.HasValues)
                {
                    packageGroups.Add(new PackageProductGroup()
                    {
                        Type = 1,
                        Sort = -1,
                        SelectedCount = int.MaxValue,
                    });
                }
                else
                {
                    foreach (var json in jsonGroups)
                    {
                        // A repeated group id is skipped, so the first entry with that id defines
                        // the group.
                        if (packageGroups.Any(q => q.GroupId == json.GetValue<int>("id"))) continue;

                        packageGroups.Add(new PackageProductGroup()
                        {
                            GroupId = json.GetValue<int>("id"),
                            Name = json.GetValue<string>("name"),
                            Sort = json.GetValue<int>("sort"),
                            Type = json.GetValue<int>("type"),
                            Total = json.GetValue<int>("count"),
                            SelectedCount = json.GetValue<int>("maxSelect")
                        });
                    }
                }
            }

            // Package items without tastes are placed into groups by matching groupingid.
            var packageProducts = product.GetPackageProducts(false);
            foreach (var package_product in packageProducts)
            {
                var group = packageGroups
                    .FirstOrDefault(q => q.GroupId == package_product.GroupId);
                // An item whose group id has no group gets a new catch-all group, which later
                // items with the same id then join.
                if (group == null)
                {
                    group = new PackageProductGroup()
                    {
                        GroupId = package_product.GroupId,
                        Type = 1,
                        Sort = -1,
                        SelectedCount = int.MaxValue
                    };
                    packageGroups.Add(group);
                }

                group.PackageProducts.Add(package_product);
            }

            foreach (var group in packageGroups)
            {
                // Total is overwritten with the actual item count, replacing any "count" read from
                // JSON.
                group.Total = group.PackageProducts.Count();
                // The sentinel becomes the item count, so every item in such a group may be
                // selected.
                if (group.SelectedCount == int.MaxValue) group.SelectedCount = group.Total;

                // Type 0 groups make every item required.
                if (group.Type == 0)
                {
                    foreach (var package_product in group.PackageProducts)
                    {
                        package_product.IsRequired = true;
                    }
                }
                else
                {
                    // Otherwise the allowed selection count is raised to at least the number of
                    // required items; with 5 items, maxSelect 2 and 3 required, SelectedCount
                    // becomes 3.
                    if (group.SelectedCount < group.Total)
                    {
                        int required = 0;
                        foreach (var package_product in group.PackageProducts)
                        {
                            if (package_product.IsRequired) required++;
                        }

                        if (required > group.SelectedCount)
                            group.SelectedCount = required;
                    }
                }
            }

            // Highest Sort comes first, ties broken by higher Type; catch-all groups with Sort -1
            // fall after groups with a non-negative Sort.
            packageGroups = packageGroups.OrderByDescending(q => q.Sort)
                .ThenByDescending(q => q.Type)
                .ToList();

            return packageGroups;
        }

        /// <summary>
        /// Takes the first non-deleted association listing the product's first-level category, then
        /// the configured printer with that id; if either is missing the product stays unchanged.
        /// </summary>
        public static void AssociatePrinter(this Product product, List<PrinterAssociation> associations)
        {
            var association = associations.FirstOrDefault(q => q.CategoryIds.Contains(product.CategoryIdOfFirst) && !q.IsDeleted);
            if (association == null) return;

            var printer = Global.Setting.PrinterConfigs.FirstOrDefault(q => q.OnlineId == association.PrinterId);
            if (printer == null) return;

            product.PrinterId = printer.OnlineId;
            product.PrinterIp = printer.PrinterIp;
            product.PrinterPort = printer.Port.ToString();
        }

        /// <summary>
        /// Returns null without a member. Otherwise the first category discount for the member's
        /// level that lists either of the product's category ids is returned as stored.
        /// </summary>
        public static double? GetDiscount(this Product product, Member member)
        {
            if (member == null) return null;

            var cartegoryDiscounts = Global.Setting.CategoryDiscounts
                .Where(q => q.MemberLevelId == member.MemberLevelId);
            foreach (var categoryDiscount in cartegoryDiscounts)
            {
                bool hasIt = false;
                foreach (var categoryId in categoryDiscount.CategoryIds)
                {
                    if (categoryId == product.CategoryIdOfFirst || categoryId == product.CategoryIdOfSecond)
                    {
                        hasIt = true;
                        break;
                    }
                }

                if (hasIt) return categoryDiscount.Discount;
            }

            // The member's own discount is divided by 10, so 8.5 becomes 0.85; a missing or
            // non-positive value gives 1, meaning full price.
            return member.Discount.HasValue && member.Discount.Value > 0
                ? member.Discount.Value / 10
                : 1;
        }
    }
}
