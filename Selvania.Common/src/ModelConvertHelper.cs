/*
 * Converts between the server's JSON records and the Selvania.Model entity types, in both
 * directions. Parsing enters through ParseJaStr or ParseJsonStr for text, or the ParseJson
 * overloads for Newtonsoft JArray and JObject values. The JObject overload picks a ParseJsonOf
 * method by the requested type, and the array overload runs each element through that overload.
 * Writing enters through SerializeList or SerializeObject, which let ToJson pick a Serialize
 * method by runtime type and then render the JObject as text. Some parsers call back into the
 * dispatcher for nested data: members inside statistics, tags inside a member, service fees inside
 * a table. ToJson recognizes five of the fifteen parseable types, and any other type throws.
 */
using Selvania.Common.Extension;
using Selvania.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Model = Selvania.Model;

namespace Selvania.Common
{
    /// <summary>
    /// Static helpers with no fields of their own; the JArray and string extension forms let
    /// callers write ja.ParseJson&lt;T&gt;() and text.ParseJsonStr&lt;T&gt;().
    /// </summary>
    public static class ModelConvertHelper
    {
        /// <summary>
        /// Parses text that must be a JSON array at the top level, since JArray.Parse throws a
        /// JsonReaderException otherwise, and converts each element through the JObject dispatcher.
        /// This is the route for nested array strings such as member tags and table service fees.
        /// </summary>
        public static List<T> ParseJaStr<T>(string jsonStr) where T : class, new()
        {
            var ja = JArray.Parse(jsonStr);
            return ParseJson<T>(ja);
        }

        /// <summary>
        /// Builds the list in the array's order, one entity per element; an empty array gives an
        /// empty list.
        /// </summary>
        public static List<T> ParseJson<T>(this JArray ja) where T : class, new()
        {
            var list = new List<T>();
            // The loop variable is typed JObject, so every element must be an object; a number,
            // string or null element makes the cast in the foreach throw InvalidCastException.
            foreach (JObject json in ja)
            {
                list.Add(ParseJson<T>(json));
            }
            return list;
        }

        /// <summary>
        /// Same as ParseJaStr but for a single top-level JSON object; JObject.Parse throws if the
        /// text is an array or is not valid JSON.
        /// </summary>
        public static T ParseJsonStr<T>(this string jsonStr) where T : class, new()
        {
            var json = JObject.Parse(jsonStr);
            return ParseJson<T>(json);
        }

        /// <summary>
        /// Chooses the parser by asking whether T can hold each model type, so T may be the model
        /// itself or any base type or interface of it. The checks run in this fixed order and the
        /// first hit wins: for T = object the first test already succeeds and a ProductCategory
        /// comes back. The result is cast with as T, and a T that matches none of the checks falls
        /// through to the exception.
        /// </summary>
        public static T ParseJson<T>(JObject json) where T : class, new()
        {
            var type = typeof(T);
            if (type.IsAssignableFrom(typeof(ProductCategory))) return ParseJsonOfProductCategory(json) as T;
            if (type.IsAssignableFrom(typeof(Product))) return ParseJsonOfProduct(json) as T;
            if (type.IsAssignableFrom(typeof(Employee))) return ParseJsonOfEmployee(json) as T;
            if (type.IsAssignableFrom(typeof(PrinterAssociation))) return ParseJsonOfPrinterAssociation(json) as T;
            if (type.IsAssignableFrom(typeof(MemberStatistics))) return ParseJsonOfMemberStatistics(json) as T;
            if (type.IsAssignableFrom(typeof(RechargeStatistics))) return ParseJsonOfRechargeStatistics(json) as T;
            if (type.IsAssignableFrom(typeof(Member))) return ParseJsonOfMember(json) as T;
            if (type.IsAssignableFrom(typeof(MemberTag))) return ParseJsonOfMemberTag(json) as T;
            if (type.IsAssignableFrom(typeof(PrinterConfig))) return ParseJsonOfPrinterConfig(json) as T;
            if (type.IsAssignableFrom(typeof(Region))) return ParseJsonOfRegion(json) as T;
            if (type.IsAssignableFrom(typeof(CateringTable))) return ParseJsonOfCateringTable(json) as T;
            if (type.IsAssignableFrom(typeof(ServiceFee))) return ParseJsonOfServiceFee(json) as T;
            if (type.IsAssignableFrom(typeof(Permission))) return ParseJsonOfPermission(json) as T;
            if (type.IsAssignableFrom(typeof(CategoryDiscount))) return ParseJsonOfCategoryDiscount(json) as T;
            if (type.IsAssignableFrom(typeof(ProductBarCode))) return ParseJsonOfProductBarCode(json) as T;

            // The exception message is the type name followed by a note that conversion for it is
            // not supported.
            throw new Exception(type + "暂不支持转换");
        }

        /// <summary>
        /// Converts each item with ToJson, so every item must be one of the five types ToJson
        /// recognizes; the filled array is rendered as JSON text at the end. An empty list yields
        /// an empty array, and a null list makes the foreach throw.
        /// </summary>
        public static string SerializeList<T>(List<T> list)
        {
            var ja = new JArray();
            foreach (var obj in list)
            {
                ja.Add(ToJson(obj));
            }
            return JsonConvert.SerializeObject(ja);
        }

        /// <summary>
        /// Uses the same rule as SerializeList for a single object; a null obj matches none of the
        /// is tests and reaches the exception in ToJson.
        /// </summary>
        public static string SerializeObject<T>(T obj)
        {
            return JsonConvert.SerializeObject(ToJson(obj));
        }

        /// <summary>
        /// Matches on the runtime type of obj, not on T, so an object passed through a base-typed
        /// variable still finds its writer. The error message names T, which can differ from the
        /// runtime type of obj.
        /// </summary>
        public static JObject ToJson<T>(T obj)
        {
            if (obj is ProductCategory) return SerializeProductCategory(obj as ProductCategory);
            if (obj is Product) return SerializeProduct(obj as Product);
            if (obj is Member) return SerializeMember(obj as Member);
            if (obj is MemberTag) return SerializeMemberTag(obj as MemberTag);
            if (obj is PrinterConfig) return SerializePrinterConfig(obj as PrinterConfig);

            throw new Exception(typeof(T) + "暂不支持转换");
        }

        /// <summary>
        /// A category record carries either a top-level or a sub-category id and name, and the
        /// parent id decides which pair of keys is read.
        /// </summary>
        public static ProductCategory ParseJsonOfProductCategory(JObject json)
        {
            var category = new ProductCategory
            {
                UserId = json.GetString("user_id"),
                TypeId = json.GetValue<int>("producttype_id"),
                TypeName = json.GetString("sv_pt_name"),
                ParentId = json.GetValue<int>("sv_psc_parentid"),
                Sort = json.GetValue<int>("sv_sort"),
                IsEnabled = json.GetValue<bool>("sv_enabled")
            };
            // A parent id of 0 marks a top-level category. For example, sv_psc_parentid 0 reads
            // productcategory_id and sv_pc_name, while sv_psc_parentid 12 reads
            // productsubcategory_id and sv_psc_name into the same OnlineId and Name.
            if (category.ParentId == 0)
            {
                category.OnlineId = json.GetValue<long>("productcategory_id");
                category.Name = json.GetString("sv_pc_name");
            }
            else
            {
                category.OnlineId = json.GetValue<long>("productsubcategory_id");
                category.Name = json.GetString("sv_psc_name");
            }

            return category;
        }

        /// <summary>
        /// Writes the keys that ParseJsonOfProductCategory reads, so a category keeps its values
        /// through a write-then-parse round trip.
        /// </summary>
        public static JObject SerializeProductCategory(ProductCategory category)
        {
            var jo = new JObject
            {
                { "user_id", category.UserId },
                { "producttype_id", category.TypeId },
                { "sv_pt_name", category.TypeName },
                { "sv_psc_parentid", category.ParentId },
                { "sv_sort", category.Sort },
                { "sv_enabled", category.IsEnabled }
            };
            // Mirrors the parser's branch, so the id and name land under the keys the parser will
            // look for with the same parent id.
            if (category.ParentId == 0)
            {
                jo.Add("productcategory_id", category.OnlineId);
                jo.Add("sv_pc_name", category.Name);
            }
            else
            {
                jo.Add("productsubcategory_id", category.OnlineId);
                jo.Add("sv_psc_name", category.Name);
            }

            return jo;
        }

        /// <summary>
        /// Reads a product record into Product, then applies the optional price fields and a
        /// mnemonic-code fallback after the initializer.
        /// </summary>
        public static Product ParseJsonOfProduct(JObject json)
        {
            var product = new Product
            {
                UserId = json.GetString("user_id"),
                OnlineId = json.GetValue<long>("product_id"),
                Name = json.GetString("sv_p_name"),
                NameOfUnit = json.GetString("sv_p_unit"),
                TotalWeightOfStock = json.GetValue<double>("sv_p_total_weight"),
                ProductNo = json.GetString("sv_p_artno"),
                BarCode = json.GetString("sv_p_barcode"),
                MnemonicCode = json.GetString("sv_mnemonic_code"),
                CategoryIdOfFirst = json.GetValue<long>("productcategory_id"),
                CategoryNameOfFirst = json.GetString("sv_pc_name"),
                CategoryIdOfSecond = json.GetValue<long>("productsubcategory_id"),
                CategoryNameOfSecond = json.GetString("sv_psc_name"),
                UnitPriceOfOriginal = json.GetValue<double>("sv_p_unitprice"),
                PurchasePrice = json.GetValue<double>("sv_purchaseprice"),
                DeliveryPrice = json.GetValue<double>("sv_distributionprice"),
                Specs = json.GetString("sv_p_specs"),
                QuantityOfStock = json.GetValue<double>("sv_p_storage"),
                ProductType = json.GetValue<int>("sv_product_type"),
                CategoryType = json.GetValue<int>("producttype_id"),
                PrinterId = json.GetValue<long>("sv_printer_id"),
                PrinterIp = json.GetString("sv_printer_ip"),
                PrinterPort = json.GetString("sv_printer_port"),
                ProductIntegral = json.GetValue<double?>("sv_product_integral"),
                PricingMethod = json.GetValue<int>("sv_pricing_method"),
                IsMinqing = json.GetValue<bool>("sv_is_select"),
                QuantityOfMinqing = json.GetValue<double>("sv_select_remaining"),
                TotalQuantityOfMinqing = json.GetValue<double>("sv_select_count"),
                Images = json.GetString("sv_p_images"),
                UnitPriceOfPack = json.GetValue<double>("sv_packing_charges"),
                PackageGroupJson = json.GetString("sv_groupjson"),
                PackageProductsJson = json.GetString("combination_new")
            };

            // The three optional prices are assigned only when the JSON value is above zero, so 0
            // or a negative value leaves the property as the new Product holds it. For example,
            // sv_p_memberprice 0 leaves UnitPriceOfMember untouched, while 18.5 sets it to 18.5.
            // The writer sends an empty value as 0 through GetValueOrDefault, and this test turns
            // that 0 back into no assignment.
            var unitPrice = json.GetValue<double>("sv_p_minunitprice");
            if (unitPrice > 0) product.UnitPriceOfMinimum = unitPrice;
            unitPrice = json.GetValue<double>("sv_p_mindiscount");
            if (unitPrice > 0) product.DiscountOfMinimum = unitPrice;
            unitPrice = json.GetValue<double>("sv_p_memberprice");
            if (unitPrice > 0) product.UnitPriceOfMember = unitPrice;

            // When the record has no mnemonic code, or an empty one, a code is derived from the
            // product name through SpellHelper.GetFirstCode.
            if (string.IsNullOrEmpty(product.MnemonicCode))
                product.MnemonicCode = SpellHelper.GetFirstCode(product.Name);

            return product;
        }

        /// <summary>
        /// Writes the product fields under the same keys ParseJsonOfProduct reads. The mnemonic
        /// fallback here uses ??, so it applies only to a null code, whereas the parser also
        /// replaces an empty one.
        /// </summary>
        private static JObject SerializeProduct(Product product)
        {
            var jo = new JObject
            {
                { "user_id", product.UserId },
                { "product_id", product.OnlineId },
                { "sv_p_name", product.Name },
                { "sv_p_unit", product.NameOfUnit },
                { "sv_p_total_weight", product.TotalWeightOfStock },
                { "sv_p_artno", product.ProductNo },
                { "sv_p_barcode", product.BarCode },
                { "sv_mnemonic_code", product.MnemonicCode ?? SpellHelper.GetFirstCode(product.Name) },
                { "productcategory_id", product.CategoryIdOfFirst },
                { "sv_pc_name", product.CategoryNameOfFirst },
                { "productsubcategory_id", product.CategoryIdOfSecond },
                { "sv_psc_name", product.CategoryNameOfSecond },
                { "sv_p_unitprice", product.UnitPriceOfOriginal },
                { "sv_distributionprice", product.DeliveryPrice },
                { "sv_purchaseprice", product.PurchasePrice },
                { "sv_p_specs", product.Specs },
                { "sv_p_storage", product.QuantityOfStock },
                { "sv_product_type", product.ProductType },
                { "producttype_id", product.CategoryType },
                { "sv_product_integral", product.ProductIntegral },
                { "sv_pricing_method", product.PricingMethod},
                { "sv_p_images", product.Images },
                { "sv_packing_charges", product.UnitPriceOfPack },
                { "sv_p_minunitprice", product.UnitPriceOfMinimum.GetValueOrDefault()},
                { "sv_p_mindiscount", product.DiscountOfMinimum.GetValueOrDefault()},
                { "sv_p_memberprice", product.UnitPriceOfMember.GetValueOrDefault()},
                { "sv_printer_id", product.PrinterId },
                { "sv_printer_ip", product.PrinterIp },
                { "sv_printer_port", product.PrinterPort },
                { "sv_is_select", product.IsMinqing },
                { "sv_select_remaining", product.QuantityOfMinqing },
                { "sv_select_count", product.TotalQuantityOfMinqing },
                { "sv_groupjson", product.PackageGroupJson },
                { "combination_new", product.PackageProductsJson }
            };

            // A bundle product, meaning ProductType is not 0, that also has package content gets
            // two extra keys derived from PackageProductsJson. Ordinary products carry neither
            // key.
            if (product.ProductType != 0 && !string.IsNullOrEmpty(product.PackageProductsJson))//组合商品
            {
                var sb = new StringBuilder();
                // PackageProductsJson must hold JSON array text, or JArray.Parse throws. Each
                // element contributes its product_list_id and its product_number, each followed by
                // a comma. For example, elements {product_list_id 5, product_number 2} and {7, 1}
                // give "5,2,7,1,", trailing comma included.
                foreach (var pro in JArray.Parse(product.PackageProductsJson).GetValues<JObject>("[*]"))
                {
                    sb.Append(pro.GetString("product_list_id") + ",");
                    sb.Append(pro.GetString("product_number") + ",");
                }
                jo.Add("combination", sb.ToString());
                // combination_type is true only for ProductType 1; any other non-zero type writes
                // false.
                jo.Add("combination_type", product.ProductType == 1);
            }
            return jo;
        }

        /// <summary>
        /// Maps one extra barcode record of a product to its product id and barcode; ToJson has no
        /// writer for this type.
        /// </summary>
        public static ProductBarCode ParseJsonOfProductBarCode(JObject json)
        {
            var barCode = new ProductBarCode
            {
                OnlineId = json.GetValue<long>("more_barcode_id"),
                ProductId = json.GetValue<long>("product_id"),
                UserId = json.GetString("user_id"),
                BarCode = json.GetString("barcode")
            };
            return barCode;
        }

        /// <summary>
        /// A one-to-one mapping of an employee record. Birthday, EntryDate, LeaveDate, AddPeople,
        /// PositionId and GroupId are read with nullable types, while Adddate, Branch and Age are
        /// read as plain values.
        /// </summary>
        public static Employee ParseJsonOfEmployee(JObject json)
        {
            var member = new Employee
            {
                OnlineId = json.GetValue<long>("sv_employee_id"),
                Name = json.GetString("sv_employee_name"),
                Birthday = json.GetValue<DateTime?>("sv_employee_birthday"),
                IdCard = json.GetString("sv_employee_idcard"),
                Avatar = json.GetString("sv_employee_photo"),
                QQ = json.GetString("sv_employee_qq"),
                Phone = json.GetString("sv_employee_phone"),
                Address = json.GetString("sv_employee_address"),
                Education = json.GetString("sv_employee_education"),
                BasePay = json.GetValue<double>("sv_employee_basepay"),
                EntryDate = json.GetValue<DateTime?>("sv_employee_entrydate"),
                LeaveDate = json.GetValue<DateTime?>("sv_employee_leavedate"),
                IsAtWorke = json.GetValue<bool>("sv_employee_state"),
                EmployeeNo = json.GetString("sv_employee_number"),
                CardNo = json.GetString("sv_employee_cardnumber"),
                Remarks = json.GetString("sv_employee_remarks"),
                UserId = json.GetString("user_id"),
                Adddate = json.GetValue<DateTime>("sv_employee_adddate"),
                AddPeople = json.GetValue<int?>("sv_employee_addpeople"),
                PositionId = json.GetValue<int?>("sv_positionid"),
                Branch = json.GetValue<int>("sv_employee_branch"),
                BranchName = json.GetString("sv_employee_branchName"),
                BranchID = json.GetString("branchID"),
                Age = json.GetValue<int>("sv_employee_age"),
                GroupId = json.GetValue<int?>("sp_grouping_id"),
                GroupName = json.GetString("sp_grouping_name"),
                GroupPrivilegeJson = json.GetString("sp_grouping_privilege")
            };
            return member;
        }

        /// <summary>
        /// Builds the member summary from aggregate counters. The member list under topUser goes
        /// through the array dispatcher with T = Member, so ParseJsonOfMember parses each entry.
        /// </summary>
        static MemberStatistics ParseJsonOfMemberStatistics(JObject json)
        {
            var member = new MemberStatistics
            {
                CountOfBirthOnToday = json.GetValue<int>("bircount"),
                CountOfBirthOnMonth = json.GetValue<int>("mbircount"),
                CountOfMember = json.GetValue<int>("usercount"),
                TotalAmountOfMember = json.GetValue<double>("blanceamount"),
                CountOfNewDaily = json.GetString("averageUser").ToObject<double>(),
                TotalAmountOfConsume = json.GetValue<double>("receivable_count"),
                CountOfConsume = json.GetValue<int>("ordercount"),
                AmountOfConsumeDaily = json.GetValue<int>("average"),
            };

            // Top3 is assigned only when GetValue yields an array; otherwise it keeps what the new
            // MemberStatistics holds.
            var jArray = json.GetValue<JArray>("topUser");
            if (jArray != null)
                member.Top3 = ParseJson<Member>(jArray);
            return member;
        }

        /// <summary>
        /// Has the same shape as the member summary, with scalar totals plus a member list, but
        /// here the list is under the list key.
        /// </summary>
        static RechargeStatistics ParseJsonOfRechargeStatistics(JObject json)
        {
            var member = new RechargeStatistics
            {
                TotalOfGift = json.GetValue<double>("presenttotal"),
                TotalOfRecharge = json.GetValue<double>("sumup"),
                TotalOfConsum = json.GetValue<double>("consumption"),
                TotalOfCancel = json.GetValue<double>("sumcancel"),
                TotalOfBalance = json.GetValue<double>("all_sv_mw_availableamount")
            };

            var jArray = json.GetValue<JArray>("list");
            if (jArray != null)
                member.Top3 = ParseJson<Member>(jArray);
            return member;
        }

        /// <summary>
        /// Reads member profile, recharge and wallet fields from one record, so the same parser
        /// serves plain member lists and recharge-report rows. sv_detail_value feeds both
        /// AmountOfActivity and IntegralOfGive.
        /// </summary>
        private static Member ParseJsonOfMember(JObject json)
        {
            var member = new Member
            {
                OnlineId = json.GetValue<long>("member_id"),
                CountOfShopping = json.GetValue<int>("shoppingGoodCount"),
                TimesOfShopping = json.GetValue<int>("shoppingCount"),
                CardNo = json.GetString("sv_mr_cardno"),
                Phone = json.GetString("sv_mr_mobile"),
                Password = json.GetString("sv_mr_pwd"),
                Name = json.GetString("sv_mr_name"),
                Email = json.GetString("sv_mr_email"),
                WeChat = json.GetString("sv_mr_wechat"),
                QQ = json.GetString("sv_mr_qq"),
                Hobby = json.GetString("sv_mr_favorite"),
                Call = json.GetString("sv_mr_nick"),
                Address = json.GetString("sv_mr_address"),
                Creator = json.GetString("sv_mr_creator"),
                MemberLevelId = json.GetValue<long>("memberlevel_id"),
                MemberLevelName = json.GetString("sv_ml_name"),
                MemberGroupId = json.GetValue<int>("membergroup_id"),
                MemberGroupName = json.GetString("sv_mg_name"),
                Birthday = json.GetValue<DateTime?>("sv_mr_birthday"),
                CreatedDate = json.GetValue<DateTime>("sv_mr_adddate"),
                UserId = json.GetString("user_id"),
                ShopName = json.GetString("userName"),
                ExpiredDate = json.GetValue<DateTime?>("sv_mr_deadline"),
                Avatar = json.GetString("sv_mr_headimg"),
                IsLockOfMemberLevel = json.GetValue<bool>("sv_mr_islocklevel"),
                Discount = json.GetValue<double?>("sv_ml_commondiscount"),
                Status = json.GetValue<int>("sv_mr_status"),
                IsDeleted = json.GetValue<bool>("sv_isdelete"),
                RegisterWay = json.GetValue<int>("sv_registration"),

                AmountOfRecharge = json.GetValue<double>("sv_mrr_money"),
                AmountOfGive = json.GetValue<double>("sv_mrr_present"),
                PaymentMethod = json.GetString("sv_mrr_payment"),
                GivingType = json.GetValue<int>("sv_user_givingtype"),
                AmountOfActivity = json.GetValue<int>("sv_detail_value"),
                ReferrerName = json.GetString("sv_recommended_peoplename"),

                AmountOfCredit = json.GetValue<double>("sv_mw_credit"),
                IntegralSum = json.GetValue<int>("sv_mw_sumpoint"),
                IntegralAvailable = json.GetValue<int>("sv_mw_availablepoint"),
                AmountOfShopping = json.GetValue<double>("sv_mw_sumamount"),
                Balance = json.GetValue<double>("sv_mw_availableamount"),
                LastCostDate = json.GetValue<DateTime>("sv_mw_lastcostdate"),
                Remarks = json.GetString("sv_mr_remark"),

                Mode = json.GetValue<int>("sv_mrr_type"),
                BalanceBefore = json.GetValue<double>("sv_mrr_amountbefore"),
                BalanceAfter = json.GetValue<double>("sv_mrr_amountafter"),
                RechargeDate = json.GetValue<DateTime?>("sv_mrr_date"),
                IsCancel = json.GetValue<bool>("sv_mrr_state"),
                RechargeId = json.GetValue<long>("recharge_id"),
                IntegralOfGive = json.GetValue<int>("sv_detail_value"),
            };

            // membertag holds JSON array text inside a string value, not a nested array. It is
            // therefore read with GetString and parsed a second time through
            // ParseJaStr<MemberTag>.
            var memberTags = json.GetString("membertag");
            if (!string.IsNullOrEmpty(memberTags))
                member.MemberTags = ParseJaStr<MemberTag>(memberTags);
            // MemberTagsJson is produced from whatever MemberTags holds after the previous step,
            // including when no tags were parsed.
            member.MemberTagsJson = JsonConvert.SerializeObject(member.MemberTags);

            // The memberTags variable is reused for two more string fields. The commission
            // employee id and the referrer id arrive as text and are set only when they parse as
            // long. For example, "1024" sets EmployeeId to 1024, while "" or "abc" leaves it
            // unassigned.
            memberTags = json.GetString("sv_commissionemployes");
            long num;
            if (!string.IsNullOrEmpty(memberTags) && long.TryParse(memberTags, out num))
                member.EmployeeId = num;
            memberTags = json.GetString("sv_recommended_peopleid");
            if (!string.IsNullOrEmpty(memberTags) && long.TryParse(memberTags, out num))
                member.ReferrerId = num;

            return member;
        }

        /// <summary>
        /// Writes the profile and wallet fields under the parser's keys. The recharge-record fields
        /// such as Mode, BalanceBefore, RechargeDate and RechargeId are read by the parser but not
        /// written here.
        /// </summary>
        private static JObject SerializeMember(Member member)
        {
            var jo = new JObject
            {
                { "member_id", member.OnlineId },
                { "shoppingGoodCount", member.CountOfShopping },
                { "shoppingCount", member.TimesOfShopping },
                { "sv_mr_cardno", member.CardNo },
                { "sv_mr_mobile", member.Phone },
                { "sv_mr_pwd", member.Password },
                { "sv_mr_name", member.Name },
                { "sv_mr_email", member.Email },
                { "sv_mr_wechat", member.WeChat },
                { "sv_mr_qq", member.QQ },
                { "sv_mr_favorite", member.Hobby },
                { "sv_mr_nick", member.Call },
                { "sv_mr_address", member.Address },
                { "sv_mr_creator", member.Creator },
                { "memberlevel_id", member.MemberLevelId },
                { "sv_ml_name", member.MemberLevelName },
                { "membergroup_id", member.MemberGroupId },
                { "sv_mg_name", member.MemberGroupName },
                { "sv_mr_birthday", member.Birthday },
                { "sv_mr_adddate", member.CreatedDate },
                { "user_id", member.UserId },
                { "userName", member.ShopName },
                { "sv_mr_deadline", member.ExpiredDate },
                { "sv_mr_headimg", member.Avatar },
                { "sv_mr_islocklevel", member.IsLockOfMemberLevel },
                { "sv_ml_commondiscount", member.Discount },
                { "sv_mr_status", member.Status },
                { "sv_isdelete", member.IsDeleted },
                { "sv_registration", member.RegisterWay },

                { "sv_mrr_money", member.AmountOfRecharge },
                { "sv_mrr_present", member.AmountOfGive },
                { "sv_mrr_payment", member.PaymentMethod },
                { "sv_user_givingtype", member.GivingType },
                { "sv_detail_value", member.AmountOfActivity },
                { "sv_recommended_peoplename", member.ReferrerName },

                { "sv_mw_credit", member.AmountOfCredit },
                { "sv_mw_sumpoint", member.IntegralSum },
                { "sv_mw_availablepoint", member.IntegralAvailable },
                { "sv_mw_sumamount", member.AmountOfShopping },
                { "sv_mw_availableamount", member.Balance },
                { "sv_mw_lastcostdate", member.LastCostDate },
                { "sv_mr_remark", member.Remarks }
            };
            // Tags are written as JSON text through SerializeList, matching the
            // string-inside-string form the parser expects. A null or empty tag list leaves the
            // key out.
            if (member.MemberTags != null && member.MemberTags.Count > 0)
                jo.Add("membertag", SerializeList(member.MemberTags));
            // The optional ids are written as strings, the form the parser reads back with
            // long.TryParse; an id without a value leaves its key out.
            if (member.EmployeeId.HasValue)
                jo.Add("sv_commissionemployes", member.EmployeeId.Value.ToString());
            if (member.ReferrerId.HasValue)
                jo.Add("sv_recommended_peopleid", member.ReferrerId.Value.ToString());
            return jo;
        }

        /// <summary>
        /// The tag keys are tab for the id, name for the name and clord for the color;
        /// SerializeMemberTag writes the same three keys.
        /// </summary>
        private static MemberTag ParseJsonOfMemberTag(JObject json)
        {
            var tag = new MemberTag
            {
                Id = json.GetValue<long>("tab"),
                Name = json.GetValue<string>("name"),
                Color = json.GetValue<string>("clord")
            };
            return tag;
        }

        private static JObject SerializeMemberTag(MemberTag tag)
        {
            return new JObject
            {
                { "tab", tag.Id },
                { "name", tag.Name },
                { "clord", tag.Color }
            };
        }

        /// <summary>
        /// Reads a printer and the print templates bound to it. The port arrives as a string and is
        /// converted through the ToObject extension.
        /// </summary>
        private static PrinterConfig ParseJsonOfPrinterConfig(JObject json)
        {
            var printerConfig = new PrinterConfig
            {
                OnlineId = json.GetValue<long>("sv_printer_id"),
                UserId = json.GetString("user_id"),
                CreatedDate = json.GetValue<DateTime>("sv_creation_date"),
                ModifyDate = json.GetValue<DateTime>("sv_modification_date"),
                IsEnabled = json.GetValue<bool>("sv_enabled"),
                Remarks = json.GetString("sv_remark"),
                IsDeleted = json.GetValue<bool>("sv_is_active"),
                Type = json.GetValue<int>("sv_print_type"),
                Mode = json.GetValue<int>("sv_print_model"),
                Name = json.GetString("sv_printer_name"),
                PrinterIp = json.GetString("sv_printer_ip"),
                Port = json.GetString("sv_printer_port").ToObject<int>(),
            };

            // 1、KP票,1*2,2、收银小票,1*1,3、结账清单,1*1,4、交班单,1*1,5、Excel调价单,1*1
            var templates = json.GetString("sv_binding_template");
            // Without a template string the printer is returned with Templates and TemplatesJson
            // untouched.
            if (string.IsNullOrEmpty(templates)) return printerConfig;
            var templateDic = new Dictionary<string, PrintTemplateInfo>();
            // The template string is split on commas into plain codes and code*copies pairs, the
            // shape SerializePrinterConfig writes. The first occurrence of a code creates the
            // entry with no copy count. A later occurrence with a numeric count replaces that
            // entry with one carrying the count. For example, "1,3,1*2,3*1" yields code 1 with 2
            // copies and code 3 with 1 copy.
            var templateArray = templates.Split(',');
            foreach (var temp in templateArray)
            {
                var arr = temp.Split('*');
                // Split always returns at least one element, so arr[0] exists; an empty segment,
                // such as the one after a trailing comma, is skipped.
                if (string.IsNullOrEmpty(arr[0])) continue;
                var t = new PrintTemplateInfo
                {
                    Code = arr[0],
                    IsSelected = true
                };
                // Enum.TryParse accepts a member name or a numeric string, and a numeric code
                // succeeds even when it matches no defined member; when parsing fails, Name stays
                // unassigned.
                PrinterTemplateType type;
                if (Enum.TryParse(arr[0], out type))
                    t.Name = type.GetName();
                // Only a repeated code with a parsable count changes an entry; a repeat without a
                // count keeps the first entry.
                if (templateDic.ContainsKey(t.Code))
                {
                    int count;
                    if (arr.Length > 1 && int.TryParse(arr[1], out count))
                    {
                        t.Copies = count;
                        templateDic[t.Code] = t;
                    }
                }
                else
                    templateDic.Add(t.Code, t);
            }

            printerConfig.Templates = templateDic.Values.ToList();
            // DefaultValueHandling.Ignore leaves out every template property that holds its type's
            // default value, so TemplatesJson carries only the set fields.
            printerConfig.TemplatesJson = JsonConvert.SerializeObject(printerConfig.Templates,
                new JsonSerializerSettings { DefaultValueHandling = DefaultValueHandling.Ignore });
            return printerConfig;
        }

        /// <summary>
        /// Writes the printer under the parser's keys, with the port turned back into a string and
        /// sv_print_count fixed at 1. Templates must not be null, because Where throws
        /// ArgumentNullException on a null source.
        /// </summary>
        private static JObject SerializePrinterConfig(PrinterConfig printer)
        {
            var jo = new JObject
            {
                { "sv_printer_id", printer.OnlineId },
                { "user_id", printer.UserId },
                { "sv_creation_date", printer.CreatedDate },
                { "sv_modification_date", printer.ModifyDate },
                { "sv_enabled", printer.IsEnabled },
                { "sv_remark", printer.Remarks },
                { "sv_is_active", printer.IsDeleted },
                { "sv_print_type", printer.Type },
                { "sv_print_model", printer.Mode },
                { "sv_printer_name", printer.Name },
                { "sv_printer_ip", printer.PrinterIp },
                { "sv_printer_port", printer.Port.ToString() },
                { "sv_print_count", 1 },
            };
            // 1、KP票,1*2,2、收银小票,1*1,3、结账清单,1*1,4、交班单,1*1,5、Excel调价单,1*1
            var sviewModel = printer.Templates.Where(q => q.IsSelected);
            // Builds the form the parser reads: the selected codes, then code*copies for each of
            // them. Codes 1 with 2 copies and 3 with 1 copy give "1,3,1*2,3*1". With nothing
            // selected the result is a lone comma, and the parser skips its empty segments. The
            // deferred Where query is enumerated twice, once for each Join.
            jo.Add("sv_binding_template", string.Format("{0},{1}",
                string.Join(",", sviewModel.Select(q => q.Code)),
                string.Join(",", sviewModel.Select(q => string.Format("{0}*{1}", q.Code, q.Copies)))));

            return jo;
        }

        /// <summary>
        /// Reads a binding between a printer and a set of product categories.
        /// </summary>
        public static PrinterAssociation ParseJsonOfPrinterAssociation(JObject json)
        {
            var binding = new PrinterAssociation
            {
                UserId = json.GetString("user_id"),
                ModifyDate = json.GetValue<DateTime>("add_date"),
                Modifier = json.GetString("modifier"),
                OnlineId = json.GetValue<long>("since_growth_id"),
                IsDeleted = json.GetValue<bool>("is_delete"),
                PrinterId = json.GetValue<int>("sv_printer_id"),
                CategoryIdStr = json.GetString("procut_category_id")
            };
            // The record carries a single date and a single person, so the created values are
            // copied from the modified ones.
            binding.CreatedDate = binding.ModifyDate;
            binding.Creator = binding.Modifier;
            if (string.IsNullOrEmpty(binding.CategoryIdStr)) return binding;

            // procut_category_id is a comma-separated list of ids. Entries that do not parse as
            // long, including empty ones, are dropped, so "4,,9,x" adds 4 and 9.
            foreach (var idStr in binding.CategoryIdStr.Split(','))
            {
                long cId;
                if (long.TryParse(idStr, out cId))
                    binding.CategoryIds.Add(cId);
            }
            return binding;
        }

        #region 临时台位区域相关

        /// <summary>
        /// UserId falls back to Global.Setting.User.UserId when GetValue yields null for
        /// sv_region_user_id.
        /// </summary>
        private static Region ParseJsonOfRegion(JObject json)
        {
            var category = new Region
            {
                OnlineId = json.GetValue<long>("sv_region_id"),
                Name = json.GetString("sv_region_name"),
                IsDeleted = json.GetValue<bool>("sv_is_active"),
                IsEnabled = json.GetValue<bool>("sv_enabled"),
                CreatedDate = json.GetValue<DateTime>("sv_creation_date"),
                ModifyDate = json.GetValue<DateTime>("sv_modification_date"),
                Remarks = json.GetString("sv_remark"),
                UserId = json.GetValue<string>("sv_region_user_id") ?? Global.Setting.User.UserId
            };
            return category;
        }

        /// <summary>
        /// Reads a table together with its live state and service fees; UserId uses the same
        /// Global.Setting fallback as regions.
        /// </summary>
        private static CateringTable ParseJsonOfCateringTable(JObject json)
        {
            var table = new CateringTable
            {
                OnlineId = json.GetValue<long>("sv_table_id"),
                Name = json.GetString("sv_table_name"),
                MaximumNumberOfPeople = json.GetValue<int>("sv_table_number"),
                Sort = json.GetValue<int>("sv_table_sort"),
                RegionId = json.GetValue<long>("sv_region_id"),
                CountOfWaitingOrder = json.GetValue<int>("without_list_count"),
                Amount = json.GetValue<double>("total_money"),
                Status = json.GetValue<int>("sv_table_using_state"),
                NumberOfPeople = json.GetValue<int>("sv_table_use_number"),
                IsDeleted = json.GetValue<bool>("sv_is_active"),
                IsEnabled = json.GetValue<bool>("sv_enabled"),
                CreatedDate = json.GetValue<DateTime>("sv_creation_date"),
                ModifyDate = json.GetValue<DateTime>("sv_modification_date"),
                Remarks = json.GetString("sv_table_remark"),
                UserId = json.GetValue<string>("sv_table_user_id") ?? Global.Setting.User.UserId,
                ServiceFeeJson = json.GetString("sv_service_fee_json")
            };
            // A date equal to DateTime.MinValue counts as no date, so BeginTime and OpenTime are
            // assigned only for other values.
            var dt = json.GetValue<DateTime?>("sv_table_begindate");
            if (dt.HasValue && dt.Value != DateTime.MinValue)
                table.BeginTime = dt;
            dt = json.GetValue<DateTime?>("sv_table_opendate");
            if (dt.HasValue && dt.Value != DateTime.MinValue)
                table.OpenTime = dt;

            // Status is rewritten to 4 when the table has waiting orders and is not in status 2.
            // Status 1 with 3 waiting orders becomes 4, status 2 with waiting orders stays 2, and
            // any status with 0 waiting orders is kept.
            if (table.Status != 2 && table.CountOfWaitingOrder > 0)
                table.Status = 4;

            // sv_service_fee_json holds array text, which ParseJaStr<ServiceFee> sends element by
            // element to ParseJsonOfServiceFee. When that text is missing or empty, Fees keeps its
            // initial value.
            if (string.IsNullOrEmpty(table.ServiceFeeJson)) return table;

            table.Fees = ParseJaStr<ServiceFee>(table.ServiceFeeJson);
            return table;
        }

        /// <summary>
        /// type, price and unit are read as strings and converted with the ToObject extension, so
        /// they can arrive as quoted numbers.
        /// </summary>
        private static ServiceFee ParseJsonOfServiceFee(JObject json)
        {
            var fee = new ServiceFee
            {
                Name = json.GetString("name"),
                Type = json.GetValue<string>("type").ToObject<int>(),
                Price = json.GetValue<string>("price").ToObject<double>(),
                Unit = json.GetValue<string>("unit").ToObject<double>()
            };
            return fee;
        }
        #endregion

        /// <summary>
        /// Fills the five permission groups of a new Permission from sections of the JSON named
        /// Member, FrontManage, Analytics, SystemManage and CommodityManage. Every flag is read
        /// with true passed to GetBool as the fallback argument.
        /// </summary>
        private static Permission ParseJsonOfPermission(JObject json)
        {
            // Each group object is taken from the new Permission and changed in place, so nothing
            // is assigned back to permission.
            var permission = new Permission();
            var member = permission.SalesclerkOfMember;
            var member2 = json["Member"];

            member.CanReadMemberList = member2.GetBool("MemberList", true);
            member.CanAddMember = member2.GetBool("AddMember", true);
            member.CanAddLable = member2.GetBool("LabelMember", true);
            member.CanSetPassword = member2.GetBool("SetPassword", true);
            member.CanDeleteMember = member2.GetBool("DeleteMember", true);
            member.CanReportLossMember = member2.GetBool("MemberReport", true);
            member.CanCancelReportLossMember = member2.GetBool("CancelMemberReport", true);
            member.CanModifyMember = member2.GetBool("UpdateMember", true);
            member.CanRecharge = member2.GetBool("MemberRecharge", true);
            member.CanChangeMemberCard = member2.GetBool("ChangingTheCard", true);
            member.CanShowMemberPhone = member2.GetBool("MobilePhoneShow", true);

            var manage = permission.SalesclerkOfFront;
            var manage2 = json["FrontManage"];

            manage.IsFrontManageOpened = manage2.GetBool("isActivate", true);
            manage.CanSettle = manage2.GetBool("Cashlebtn", true); //是否可以结账

            manage.CanChangeReceive = manage2.GetBool("Change_Receive", true); //是否可以修改实收
            manage.CanPlaceOrder = manage2.GetBool("guadaiclick", true); //是否可以点击挂单按钮
            // If key_num_catering is present, the catering key set is read; otherwise the generic
            // keys are used. CanAntiSettlement, CanAddTaste and CanOpenNewTable are assigned only
            // in the catering branch, so in the generic case they keep the values the new
            // Permission gave them.
            if (manage2.SelectToken("key_num_catering") != null)
            {
                manage.CanChangeProductNumber = manage2.GetBool("key_num_catering", true); //是否可以修改商品数量
                manage.CanSelectMember = manage2.GetBool("key_member_catering", true); //是否可以选择会员
                manage.CanChangeProductDiscount = manage2.GetBool("key_discount_catering", true); //是否可以修改商品折扣
                manage.CanChangeProductPrice = manage2.GetBool("key_change_price_catering", true); //是否可以修改商品价格
                manage.CanRechargeInFront = manage2.GetBool("key_recharge_catering", true); //是否可以前台充值
                manage.CanAntiSettlement = manage2.GetBool("antiSettlement_catering", true); //是否可以反结算 
                manage.CanAddTaste = manage2.GetBool("addCateringTaste_catering", true); //是否可以加料 
                manage.CanOpenNewTable = manage2.GetBool("openCateringTable_catering", true); //是否可以开新台
            }
            else
            {
                // The generic key set uses different key names for the same five rights the
                // catering branch sets first.
                manage.CanChangeProductNumber = manage2.GetBool("key_num", true); //是否可以修改商品数量
                manage.CanChangeProductDiscount = manage2.GetBool("key_discount", true); //是否可以修改商品折扣
                manage.CanChangeProductPrice = manage2.GetBool("key_change_price", true); //是否可以修改商品价格
                manage.CanSelectMember = manage2.GetBool("userbur", true); //是否可以选择会员
                manage.CanRechargeInFront = manage2.GetBool("chongji", true); //是否可以前台充值
            }

            var analytics = permission.SalesclerkOfAnalysis;
            var analytics2 = json["Analytics"];

            analytics.CanReadSalesAnalysis = analytics2.GetBool("SalesAnalysis", true);
            analytics.CanReadSalesReport = analytics2.GetBool("SalesReport", true);
            analytics.CanPrintSalesReport = analytics2.GetBool("AnalyticsPrint", true);
            analytics.CanExportSalesReport = analytics2.GetBool("SalesReportExport", true);
            analytics.CanReadDailyBill = analytics2.GetBool("DailyBill", true);
            analytics.CanPrintDailyBill = analytics2.GetBool("PrintTheBill", true);
            analytics.CanReadProductReport = analytics2.GetBool("ShopAnalysis", true); //商品销量查看权限
            analytics.CanExportProductReport = analytics2.GetBool("ShopAnalysisExport", true); //商品销量导出权限
            analytics.CanHandover = analytics2.GetBool("Changeshifts", true); //交班权限
            analytics.CanReadAntiSalesReport = analytics2.GetBool("Sales_rollback", true); //销量统计>>>反销售报表权限
            analytics.CanExportAntiSalesReport = analytics2.GetBool("ExportSales_rollback", true); //销量统计>>>反销售报表导出权限

            analytics.CanReadRechargeReport = analytics2.GetBool("RechargeReport", true); //充值报表查询
            analytics.CanExportRechargeReport = analytics2.GetBool("RechargeReportExport", true); //充值报表导出
            analytics.CanUndoRechargeRecord = analytics2.GetBool("RechargeReportRevoke", true); //充值报表撤销充值
            analytics.CanPrintRechargeRecord = analytics2.GetBool("RechargeReportPrint", true); //充值报表打印权限           

            // The system-management flags cover print settings, system settings, the rounding-off
            // operation and opening the cloud backstage.
            var create = permission.SalesclerkOfSystemManage;
            var create2 = json["SystemManage"];

            create.CanPrintSetting = create2.GetBool("PrintSet", true); //打印设置
            create.CanModifySystemSettings = create2.GetBool("SystemSettings", true); //修改系统设置权限
            create.CanMinqing = create2.GetBool("Clearing_Operation", true); //抹零操作
            create.CanOpenBackstage = create2.GetBool("Cloud_Backstage", true); //是否可以打开云后台

            var product = permission.SalesclerkOfCommodity;
            var product2 = json["CommodityManage"];

            product.CanAddProduct = product2.GetBool("AddCommodity", true);
            product.CanReadProductList = product2.GetBool("CommodityList", true);
            product.CanReadProductDetail = product2.GetBool("CommodityDetails", true);
            product.CanModifyProduct = product2.GetBool("UpdateCommodity", true);
            product.CanDeleteProduct = product2.GetBool("DeleteCommodity", true);
            product.CanAddCategory = product2.GetBool("AddCategory", true);
            product.CanModifyCategory = product2.GetBool("UpdateCategory", true);
            product.CanDeleteCategory = product2.GetBool("DeleteCategory", true);
            // The three price-edit rights are keyed by the price field names capitalized, such as
            // Sv_p_unitprice.
            product.CanModifyUnitPriceOfOriginal =product2.GetBool("Sv_p_unitprice", true);
            product.CanModifyDeliveryPrice =product2.GetBool("Sv_distributionprice", true);
            product.CanModifyPurchasePrice =product2.GetBool("Sv_purchaseprice", true);

            return permission;
        }
        /// <summary>
        /// Reads a per-category discount. Discountedvalue arrives as text and is divided by 10.0,
        /// so "8.5" becomes 0.85.
        /// </summary>
        private static CategoryDiscount ParseJsonOfCategoryDiscount(JObject json)
        {
            var discount = new CategoryDiscount
            {
                Discount = json.GetString("Discountedvalue").ToObject<double>() / 10.0
            };
            var ids = new List<long>();
            // The category ids are the property values of the bigDiscounted and Discounted
            // objects; their keys are ignored and the bigDiscounted ids come first. For example,
            // bigDiscounted {"a":12} and Discounted {"b":15,"c":16} give [12, 15, 16]. A missing,
            // empty or non-object token adds nothing, and each value must convert to long or
            // ToObject throws.
            var bigToken = json.GetValue<JToken>("bigDiscounted");
            if (bigToken != null && bigToken.HasValues && bigToken.Type == JTokenType.Object)
            {
                foreach (var keyValuePair in bigToken as JObject)
                {
                    ids.Add(keyValuePair.Value.ToObject<long>());
                }
            }
            var middle = json.GetValue<JObject>("Discounted");
            if (middle != null && middle.HasValues && middle.Type == JTokenType.Object)
            {
                foreach (var keyValuePair in middle)
                {
                    ids.Add(keyValuePair.Value.ToObject<long>());
                }
            }

            // With neither object present, CategoryIds is an empty array rather than null.
            discount.CategoryIds = ids.ToArray();
            return discount;
        }
    }
}
