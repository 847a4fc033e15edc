/*
 * Data shapes for the server API: the shared reply wrapper, the login request and reply, paged
 * results, coupons, the shop user and its settings, members, products, delivery orders, statistics
 * and module setting details. Newtonsoft fills these objects from JSON and writes them back to
 * JSON. Only sv_userinfo.ToUser and sv_userconfig.ToUserConfig contain logic. ToUser builds the
 * local User with its Shop and its module settings, and calls ToUserConfig for the settings. Along
 * the way, a missing user id is filled in from user_id and a null list becomes an empty one, so
 * none of these parts end up null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Selvania.Model
{
    /// <summary>
    /// 接口返回的统一结构
    /// </summary>
    public class CheckResult
    {
        public bool succeed { get; set; }
        /// <summary>
        /// 错误信息（文本或错误码）
        /// </summary>
        public object errmsg { get; set; }
        /// <summary>
        /// 返回数据（JObject / JArray / 文本）
        /// </summary>
        public dynamic values { get; set; }
        public object Result { get; set; }
        /// <summary>
        /// 登录时返回的用户信息
        /// </summary>
        public sv_userinfo userInfo { get; set; }
    }

    /// <summary>
    /// 登录返回的令牌和店员信息
    /// </summary>
    public class Check
    {
        public string access_token { get; set; }
        /// <summary>
        /// Typed as JToken so that either a JSON number or a JSON string from the server
        /// deserializes without a conversion error. A reader has to convert it to the type it
        /// needs.
        /// </summary>
        public JToken salesclerk_id { get; set; }
        public string sp_salesclerk_privilege { get; set; }
        public string sv_employee_name { get; set; }
        public string user_id { get; set; }
    }

    /// <summary>
    /// 登录请求
    /// </summary>
    public class L_LoginBasis
    {
        public string userName { get; set; }
        public string md5PassWord { get; set; }
        public string nonce { get; set; }
        public string timestamp { get; set; }
        public string signature { get; set; }
        public string operatingPlatform { get; set; }
        public string systemName { get; set; }
    }

    /// <summary>
    /// 分页结果
    /// </summary>
    public class CommonResultModel<T>
    {
        /// <summary>
        /// Holds one page of items. Total is filled separately from DataList, so it need not equal
        /// DataList.Count.
        /// </summary>
        public List<T> DataList { get; set; }
        public int Total { get; set; }
    }

    /// <summary>
    /// 查询条件基类
    /// </summary>
    public class CommonQueryModel
    {
    }

    /// <summary>
    /// 优惠券
    /// </summary>
    public class CouponModel
    {
        /// <summary>
        /// 会员领券记录Id（结账时作为订单的 CouponId）
        /// </summary>
        public int sv_record_id { get; set; }
        public string sv_coupon_name { get; set; }
        public string sv_coupon_code { get; set; }
        /// <summary>
        /// 类型：0 代金券（减 sv_coupon_money），1 折扣券（乘 sv_coupon_discount，如 0.8）
        /// </summary>
        public int sv_coupon_type { get; set; }
        /// <summary>
        /// Used when sv_coupon_type is 0, as described above. For example, 10 taken off a 100 order
        /// leaves 90.
        /// </summary>
        public double sv_coupon_money { get; set; }
        /// <summary>
        /// Used when sv_coupon_type is 1. For example, 0.8 on a 100 order gives 80.
        /// </summary>
        public double sv_coupon_discount { get; set; }
        /// <summary>
        /// 使用条件：满多少元可用
        /// </summary>
        public double sv_coupon_use_conditions { get; set; }
        /// <summary>
        /// Nullable, so a coupon whose reply carries no end date reads as null rather than
        /// DateTime.MinValue.
        /// </summary>
        public DateTime? sv_coupon_enddate { get; set; }
    }

    /// <summary>
    /// 服务端用户（机构）信息
    /// </summary>
    public class sv_userinfo
    {
        public string user_id { get; set; }
        /// <summary>
        /// 登录账号
        /// </summary>
        public string sv_ul_account { get; set; }
        /// <summary>
        /// 店铺名称
        /// </summary>
        public string sv_us_name { get; set; }
        /// <summary>
        /// 店铺简称
        /// </summary>
        public string sv_us_shortname { get; set; }
        public string sv_us_phone { get; set; }
        public string sv_us_email { get; set; }
        public string sv_us_logo { get; set; }
        public string sv_us_avatar { get; set; }
        public string sv_us_province { get; set; }
        public string sv_us_city { get; set; }
        public string sv_us_district { get; set; }
        /// <summary>
        /// 详细地址
        /// </summary>
        public string address { get; set; }
        public string sv_us_industryname { get; set; }
        public string sv_us_industrycall { get; set; }
        public string sv_us_owner { get; set; }
        public DateTime sv_us_regdate { get; set; }
        public int sv_versionid { get; set; }
        public string sv_versionname { get; set; }
        public DateTime sv_versionexpiration { get; set; }
        public long sv_agent_id { get; set; }
        /// <summary>
        /// 用户配置
        /// </summary>
        public sv_userconfig userconfig { get; set; }
        /// <summary>
        /// 功能配置
        /// </summary>
        public List<UserModuleConfigOnline> UserModuleConfigs { get; set; }

        /// <summary>
        /// 转成本地用户（含店铺、配置和功能配置）
        /// </summary>
        public User ToUser()
        {
            // Read once, so LastLoginTime and the created and modified dates of both the user and
            // the shop carry the same instant. ToUserConfig reads the clock on its own, so the
            // config's dates can differ slightly.
            var now = DateTime.Now;
            var user = new User
            {
                UserId = this.user_id,
                Account = this.sv_ul_account,
                CodeName = this.sv_us_shortname,
                Phone = this.sv_us_phone,
                LastLoginTime = now,
                CreatedDate = now,
                ModifyDate = now,
                IsEnabled = true,
            };
            // A user_id that is null or not a whole number leaves User.OnlineId at whatever User
            // starts with. "1024" gives 1024.
            long onlineId;
            if (long.TryParse(this.user_id, out onlineId))
                user.OnlineId = onlineId;

            // Built after the parse above because Shop.OnlineId copies user.OnlineId at this
            // point. If the parse moved below this block, the shop would keep the unparsed
            // default.
            user.Shop = new Shop
            {
                OnlineId = user.OnlineId,
                UserId = this.user_id,
                Name = this.sv_us_name,
                Phone = this.sv_us_phone,
                Email = this.sv_us_email,
                Logo = this.sv_us_logo,
                Avatar = this.sv_us_avatar,
                Province = this.sv_us_province,
                City = this.sv_us_city,
                District = this.sv_us_district,
                DetailAddress = this.address,
                IndustryName = this.sv_us_industryname,
                IndustryCall = this.sv_us_industrycall,
                OwnerName = this.sv_us_owner,
                RegDate = this.sv_us_regdate,
                VersionId = this.sv_versionid,
                VersionName = this.sv_versionname,
                ExpirationTimeOfVersion = this.sv_versionexpiration,
                AgentId = this.sv_agent_id,
                CreatedDate = now,
                ModifyDate = now,
                IsEnabled = true,
            };

            // A missing config is replaced by an empty sv_userconfig, so UserConfig is never null.
            // In that case its UserId comes out null, and the next two lines fill it from user_id.
            // The same happens when the server's config simply leaves user_id empty.
            user.UserConfig = (this.userconfig ?? new sv_userconfig()).ToUserConfig();
            if (string.IsNullOrEmpty(user.UserConfig.UserId))
                user.UserConfig.UserId = this.user_id;

            // The list is assigned, not copied, when the server sent one. Filling item.UserId
            // below therefore also changes the objects inside this.UserModuleConfigs.
            user.UserModuleConfigs = this.UserModuleConfigs ?? new List<UserModuleConfigOnline>();
            foreach (var item in user.UserModuleConfigs)
            {
                // Only null or empty ids are filled. An id the server did send stays as it is,
                // even if it differs from user_id.
                if (string.IsNullOrEmpty(item.UserId))
                    item.UserId = this.user_id;
            }
            // The returned user always has a Shop, a UserConfig and a UserModuleConfigs list, even
            // when the reply omitted the config parts.
            return user;
        }
    }

    /// <summary>
    /// 服务端用户配置
    /// </summary>
    public class sv_userconfig
    {
        public string user_id { get; set; }
        /// <summary>
        /// 当前流水号
        /// </summary>
        public long sv_uc_serialnumber { get; set; }
        /// <summary>
        /// 消费多少元积1分
        /// </summary>
        public double sv_uc_cashtointegral { get; set; }
        /// <summary>
        /// 抹零方式
        /// </summary>
        public int sv_uc_wipezero { get; set; }
        /// <summary>
        /// Turns on the points-to-cash exchange. The rate is in sv_uc_integraltocash below.
        /// </summary>
        public bool sv_uc_integraltocash_enable { get; set; }
        /// <summary>
        /// 多少积分抵1元
        /// </summary>
        public double sv_uc_integraltocash { get; set; }
        public bool sv_uc_verifypassword { get; set; }
        public bool sv_uc_wechatpay { get; set; }
        public bool sv_uc_alipay { get; set; }
        /// <summary>
        /// This list and the three below are stored locally as JSON text by ToUserConfig, not as
        /// tables.
        /// </summary>
        public List<string> sv_uc_membercallnames { get; set; }
        public List<string> sv_uc_units { get; set; }
        public List<sv_memberlevel> memberlevel { get; set; }
        public List<sv_membergroup> membergroup { get; set; }
        public List<sv_membertag> membertag { get; set; }

        /// <summary>
        /// 转成本地用户配置，列表存为 JSON 列
        /// </summary>
        public UserConfig ToUserConfig()
        {
            // Read separately from ToUser's clock, so CreatedDate and ModifyDate here may be a
            // moment later than the user's.
            var now = DateTime.Now;
            // Tags are mapped to MemberTag before serialization, unlike levels and groups, which
            // are serialized in their server shape. MemberTagsJson therefore uses MemberTag's
            // names (Id, Name, Color) rather than membertag_id and the like. A null list becomes
            // an empty one, which serializes to "[]".
            var tags = (this.membertag ?? new List<sv_membertag>())
                .Select(q => new MemberTag { Id = q.membertag_id, Name = q.sv_mt_name, Color = q.sv_mt_color })
                .ToList();
            // Every list is given an empty default before JsonConvert.SerializeObject, so each
            // *Json column holds an array and never the text "null". Scalar values are copied one
            // to one with no checks. A missing number arrives as 0 and a missing flag as false.
            return new UserConfig
            {
                UserId = this.user_id,
                SerialNumber = this.sv_uc_serialnumber,
                CashToIntegralProportion = this.sv_uc_cashtointegral,
                WipeZeroMode = this.sv_uc_wipezero,
                IntegralToCashIsEnabled = this.sv_uc_integraltocash_enable,
                IntegralToCashProportion = this.sv_uc_integraltocash,
                VerifyPasswordIsEnabled = this.sv_uc_verifypassword,
                PayByWeChatIsEnabled = this.sv_uc_wechatpay,
                PayByAlipayIsEnabled = this.sv_uc_alipay,
                MemberCallNamesJson = JsonConvert.SerializeObject(this.sv_uc_membercallnames ?? new List<string>()),
                UnitsJson = JsonConvert.SerializeObject(this.sv_uc_units ?? new List<string>()),
                MemberLevelsJson = JsonConvert.SerializeObject(this.memberlevel ?? new List<sv_memberlevel>()),
                MemberGroupsJson = JsonConvert.SerializeObject(this.membergroup ?? new List<sv_membergroup>()),
                MemberTagsJson = JsonConvert.SerializeObject(tags),
                CreatedDate = now,
                ModifyDate = now,
                IsEnabled = true,
            };
        }
    }

    /// <summary>
    /// 会员等级
    /// </summary>
    public class sv_memberlevel
    {
        public long memberlevel_id { get; set; }
        public string sv_ml_name { get; set; }
        /// <summary>
        /// 分类折扣配置（JSON）
        /// </summary>
        public string sv_discount_config { get; set; }
    }

    /// <summary>
    /// 会员分组
    /// </summary>
    public class sv_membergroup
    {
        public long membergroup_id { get; set; }
        public string sv_mg_name { get; set; }
    }

    /// <summary>
    /// 会员标签
    /// </summary>
    public class sv_membertag
    {
        public long membertag_id { get; set; }
        public string sv_mt_name { get; set; }
        public string sv_mt_color { get; set; }
    }

    /// <summary>
    /// 会员充值记录
    /// </summary>
    public class sv_memberrechargerecord
    {
        /// <summary>
        /// 充值的会员Id
        /// </summary>
        public long member_id { get; set; }
        public string memberuserName { get; set; }
        public double sv_detail_value { get; set; }
        public DateTime sv_mrr_date { get; set; }
        public string sv_mrr_desc { get; set; }
        public double sv_mrr_money { get; set; }
        public string sv_mrr_payment { get; set; }
        public double sv_mrr_present { get; set; }
        public int sv_mrr_type { get; set; }
    }

    /// <summary>
    /// 会员充值次数统计
    /// </summary>
    public class memberrechargerecordTimesCount
    {
    }

    /// <summary>
    /// 商品（接口模型）
    /// </summary>
    public class sv_product
    {
        public string user_id { get; set; }
        public int product_id { get; set; }
        public string sv_p_name { get; set; }
        public double sv_p_total_weight { get; set; }
        public double sv_p_storage { get; set; }
        public string sv_p_artno { get; set; }
        public string sv_p_barcode { get; set; }
        public double sv_p_unitprice { get; set; }
        public int productcategory_id { get; set; }
        public string sv_pc_name { get; set; }
        public int productsubcategory_id { get; set; }
        public string sv_psc_name { get; set; }
        public string sv_p_specs { get; set; }
        public int sv_product_type { get; set; }
        /// <summary>
        /// This and the next two prices are nullable, so a value the server left out stays null
        /// instead of becoming 0 and being taken for a real price.
        /// </summary>
        public double? sv_p_minunitprice { get; set; }
        public double? sv_p_mindiscount { get; set; }
        public double? sv_p_memberprice { get; set; }
        public long sv_printer_id { get; set; }
        public string sv_printer_ip { get; set; }
        /// <summary>
        /// The port arrives as a string, while IPrintBuilder.Test takes an int port. A caller must
        /// convert it first.
        /// </summary>
        public string sv_printer_port { get; set; }
        public double? sv_product_integral { get; set; }
        public EnumPricingMethod sv_pricing_method { get; set; }
        /// <summary>
        /// 打包费
        /// </summary>
        public double sv_packing_charges { get; set; }
        /// <summary>
        /// 是否沽清
        /// </summary>
        public bool sv_is_select { get; set; }
        /// <summary>
        /// The remaining quantity that goes with sv_is_select above.
        /// </summary>
        public double sv_select_remaining { get; set; }
        public string sv_p_unit { get; set; }
        public int producttype_id { get; set; }
        public string sv_p_images { get; set; }
        /// <summary>
        /// 套餐分组（JSON）
        /// </summary>
        public string sv_groupjson { get; set; }
        /// <summary>
        /// 套餐商品（JSON）
        /// </summary>
        public string combination_new { get; set; }
        public double product_price { get; set; }
        public double product_single_untprice { get; set; }
        public double sv_distributionprice { get; set; }
        public double sv_purchaseprice { get; set; }
        public int sv_new_Cateringtastetype { get; set; }
        public string consumeusername { get; set; }
    }

    /// <summary>
    /// 外卖订单详情（平台接口）
    /// </summary>
    public class TakeOutFoodOrderInfoAPIModel
    {
        /// <summary>
        /// A long id, while sv_product ids are int, so ids from the two models should not be mixed
        /// without widening.
        /// </summary>
        public long order_id { get; set; }
        public string detail { get; set; }
        public int dinnersNumber { get; set; }
        public int logisticsStatus { get; set; }
        public string orderSendTime { get; set; }
        public int payType { get; set; }
        public string poiAddress { get; set; }
        public string poiName { get; set; }
        public string poiPhone { get; set; }
        public string recipientAddress { get; set; }
        public string recipientName { get; set; }
        public string recipientPhone { get; set; }
        /// <summary>
        /// The shipping fee is a separate field next to total. Nothing here adds or checks the two
        /// against each other.
        /// </summary>
        public double shippingFee { get; set; }
        public int sv_order_source { get; set; }
        public string sv_remark { get; set; }
        public double total { get; set; }
    }

    /// <summary>
    /// 会员注册信息
    /// </summary>
    public class MemberRegisterModel
    {
        public string sv_ml_name { get; set; }
        public string sv_mr_cardno { get; set; }
        public string sv_mr_name { get; set; }
        /// <summary>
        /// The available balance of a newly registered member, as a double. The point total below
        /// is an int.
        /// </summary>
        public double sv_mw_availableamount { get; set; }
        public int sv_mw_sumpoint { get; set; }
    }

    /// <summary>
    /// 会员统计
    /// </summary>
    public class MemberStatistics
    {
        public int AmountOfConsumeDaily { get; set; }
        public int CountOfBirthOnMonth { get; set; }
        public int CountOfBirthOnToday { get; set; }
        public int CountOfConsume { get; set; }
        public int CountOfMember { get; set; }
        public double CountOfNewDaily { get; set; }
        public double TotalAmountOfConsume { get; set; }
        public double TotalAmountOfMember { get; set; }
        /// <summary>
        /// The three members listed on the summary come as full Member objects. The counts and
        /// amounts above are separate fields and are not worked out from this list.
        /// </summary>
        public List<Member> Top3 { get; set; }
    }

    /// <summary>
    /// 充值统计
    /// </summary>
    public class RechargeStatistics
    {
        public double TotalOfBalance { get; set; }
        public double TotalOfCancel { get; set; }
        public double TotalOfConsum { get; set; }
        public double TotalOfGift { get; set; }
        public double TotalOfRecharge { get; set; }
        /// <summary>
        /// The totals are separate doubles. Nothing here checks that balance, recharge, gift,
        /// consumption and cancellation add up.
        /// </summary>
        public List<Member> Top3 { get; set; }
    }

    /// <summary>
    /// 功能配置明细（上传用）
    /// </summary>
    public class UserModuleConfigdetailModel
    {
        public long sv_user_configdetail_id { get; set; }
        public long sv_user_module_config_id { get; set; }
        public string sv_user_module_code { get; set; }
        public long sv_user_config_id { get; set; }
        public string sv_user_config_code { get; set; }
        /// <summary>
        /// 配置值
        /// </summary>
        public JToken sv_detail_value { get; set; }
        /// <summary>
        /// Whether this detail is switched on. It is sent next to the value, so a detail can carry
        /// a value and still be disabled.
        /// </summary>
        public bool sv_detail_is_enable { get; set; }
        /// <summary>
        /// 会员等级Id
        /// </summary>
        public long sv_user_leveltype_id { get; set; }
        /// <summary>
        /// 满足条件的金额
        /// </summary>
        public double sv_detali_proportionalue { get; set; }
        /// <summary>
        /// 0 固定值，1 按比例
        /// </summary>
        public int sv_p_commissiontype { get; set; }
        /// <summary>
        /// 0 赠送金额，1 赠送积分
        /// </summary>
        public int sv_user_givingtype { get; set; }
        public string sv_remark { get; set; }
    }
}
