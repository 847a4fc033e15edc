using System;
using System.Linq;
using System.Windows;
using System.Collections;
using System.Windows.Interop;
using System.Collections.Generic;

namespace Selvania.Model
{
    //智能报表数据模型

    //智能报表 总/分店
    public class inteligemetemyzd
    {
        public double GeneralIncome { get; set; }
        public double OrderNumber { get; set; }
        public double sxreceivable { get; set; }
        public double swreceivable { get; set; }
        public double syreceivable { get; set; }
        public double szreceivable { get; set; }

        public double swjzreceivable { get; set; }
        public double szjzreceivable { get; set; }

        public double smreceivable { get; set; }

        public double skreceivable { get; set; }

        public double ssreceivable { get; set; }
        public List<CustormPaymentData> FreeSalesCustormPayment { get; set; }


        public double zjzreceivable { get; set; }
        public double wjzreceivable { get; set; }
        public double xreceivable { get; set; }
        public double creceivable { get; set; }

        public double wreceivable { get; set; }
        public double yreceivable { get; set; }
        public double zreceivable { get; set; }

        public double mreceivable { get; set; }
        public double kreceivable { get; set; }
        public double sreceivable { get; set; }

        public double sszreceivable { get; set; }
        public List<CustormPaymentData> MemberSalesCustormPayment { get; set; }


        public double hy_receivable { get; set; }

        public List<CustormPaymentData> BulkguestRefund_list { get; set; }

        public double bulkguestrefund_Total { get; set; }

        public List<CustormPaymentData> Memberfund { get; set; }

        public double memberrefund_Total { get; set; }

        /// <summary>
        /// This is a public field, not a property, and is created per instance so it is never null
        /// unless reassigned.
        /// </summary>
        public Hashtable refundRecord = new Hashtable();


        public double xmoney { get; set; }
        public double wmoney { get; set; }
        public double wxjzmoney { get; set; }
        public double ymoney { get; set; }
        public double zmoney { get; set; }
        public double zjzmoney { get; set; }

        public List<CustormPaymentData> TopUpCustormPayment { get; set; }

        public double viptotal { get; set; }


        public double qxmoney { get; set; }
        public double qwxmoney { get; set; }
        public double qwxjzmoney { get; set; }
        public double qymoney { get; set; }
        public double qzmoney { get; set; }
        public double qzjzmoney { get; set; }

        public List<CustormPaymentData> ChargeCustormPayment { get; set; }

        public double qtotal { get; set; }


        public List<memberrechargerecordTimesCount> memberrechargerecordList { get; set; }

        /// <summary>
        /// This is a field initialized to an empty list, unlike the list properties above, which
        /// stay null until assigned.
        /// </summary>
        public List<ProductCategoryAnalysisModel> pCAModel = new List<ProductCategoryAnalysisModel>();

        /// <summary>
        /// This is a field initialized to an empty list, so callers can add to it without creating
        /// it first.
        /// </summary>
        public List<intelligUser> ProList = new List<intelligUser>();

        public int individual { get; set; }

        public int userindividual { get; set; }

        public double memberrefund { get; set; }

        public double memberStoredvalue { get; set; }

        public double sxreceivablebalance { get; set; }

        public double xk_receivable { get; set; }

        public int recharge_money_showrows { get; set; }
        public int recharge_time_showrows { get; set; }

        public int nonmember_expense_showrows { get; set; }

        public int member_expense_showrows { get; set; }

        public double ase_expenditure_money { get; set; }


        public double jici { get; set; }

        public List<Livemodel> live { get; set; }
        // 终端实收 钱箱收款
        public double deposit
        {
            // The setter discards its value. Deposit is always recomputed from the eight amounts
            // below, so a value assigned by a binder or deserializer has no effect.
            set
            { }
            get
            {
                // The cash-box total adds only these eight amounts. wxjzmoney, zjzmoney,
                // qwxjzmoney and qzjzmoney are left out, so a new payment field counts here only
                // if it is added to this sum.
                return (xmoney + wmoney + ymoney + zmoney + qxmoney + qwxmoney + qymoney + qzmoney);
            }
        }

        //主要2 字段替换为哪个终端产生的主要支付
        public double cashPay1 { get; set; }
        public double cashPay2 { get; set; }
        public double memberPay1 { get; set; }
        public double memberPay2 { get; set; }
        public double wechatPay1 { get; set; }
        public double wechatPay2 { get; set; }
        public double aliPay1 { get; set; }
        public double aliPay2 { get; set; }
        public double bankPay1 { get; set; }
        public double bankPay2 { get; set; }

        public double kmoneysum
        { set { } get { return (kxmoney + kwmoney + kymoney + kzmoney); } }

        public double kxmoney { get; set; }

        public double kwmoney { get; set; }

        public double kymoney { get; set; }

        public double kzmoney { get; set; }

        public string startTime { get; set; }

        public string endTime { get; set; }

        public double sv_coupon_amount { get; set; }

        public double profit { set; get; }

        public double profitrate { set; get; }


        public double order_aintegral { set; get; }

        /// <summary>
        /// 总免单金额 
        /// </summary>
        public double free_amount { set; get; }

        /// <summary>
        /// 总优惠金额  
        /// </summary>
        public double discount_amount { set; get; }

        /// <summary>
        ///总抹零金额。 
        /// </summary>
        public double round_amount { set; get; }

        /// <summary>
        ///总赠送金额。 
        /// </summary>
        public double presenter_amount { set; get; }

        /// <summary>
        /// 客户自愿给钱
        /// </summary>
        public double getFoodMoney { set; get; }

    }

    //智能报表 总店直接为取值对象
    public class Livemodel
    {
        public string name
        {
            set;
            get;
        }
        public int count
        {
            set;
            get;
        }
    }


    //智能报表  终端对象
    public class CustormPaymentData
    {
        public string Payment { get; set; }

        public double Amount { get; set; }
    }

    //分店销售统计 
    public class IntelligentSalesModel
    {
        /// <summary>
        /// Only OrderList is created here. ReportExportList stays null until it is assigned.
        /// </summary>
        public IntelligentSalesModel()
        {
            OrderList = new List<OrderModel>();
        }
        public int PageCount { get; set; }

        public int PageIndex { get; set; }

        public double RowCount { get; set; }

        /// <summary>
        /// 商品种类
        /// </summary>
        public double ProductCount { get; set; }


        /// <summary>
        /// 商品总数
        /// </summary>
        public double TotalAmount { get; set; }

        public List<OrderModel> OrderList { get; set; }

        public List<ReportExportModel> ReportExportList { get; set; }

    }

    public class OrderModel
    {
        /// <summary>
        /// 操作员名称
        /// </summary>
        public string memberuserName;

        /// <summary>
        /// 消费员名称
        /// </summary>
        public string consumeusername;

        /// <summary>
        /// The item list starts empty, so Numcount and other readers see an empty list rather than
        /// null unless prlist is later set to null.
        /// </summary>
        public OrderModel()
        {
            prlist = new List<SalesModel>();
        }

        #region
        public long sv_without_list_id { set; get; }

        public bool sv_is_active { set; get; }

        public int wt_state { set; get; }
        /// <summary>
        /// [sv_product_type]:商品类型   0实体商品，1充值卡，5活动，7储值卡
        /// </summary>
        public int sv_product_type { set; get; }

        /// <summary>
        /// 商品组合表序列化
        /// </summary>
        public string sv_combination_new { set; get; }

        /// <summary>
        /// 是否赠送商品
        /// </summary>
        public bool sv_product_is_give { set; get; }

        public string Numcount
        {
            get
            {
                // A null or empty item list yields "0" rather than throwing.
                if (prlist != null && prlist.Count > 0)
                {
                    // Each quantity is rounded to an int before summing. Convert.ToInt32 rounds
                    // halves to even, so 1.5 becomes 2 and 2.5 becomes 2. Fractional weighed
                    // quantities therefore do not add up exactly. A quantity outside the int
                    // range, or an int sum that overflows, throws OverflowException.
                    return prlist.Sum(m => Convert.ToInt32(m.product_num)).ToString();
                }
                else
                {
                    return 0.ToString();
                }

            }
            // The setter discards its value, so the count always reflects prlist at the time it is
            // read.
            set { }
        }

        /// <summary>
        /// 订单号
        /// </summary>

        public string order_serial_number { get; set; }

        public string order_running_id { get; set; }

        /// <summary>
        /// 收银员id
        /// </summary>
        public string user_id { get; set; }

        /// <summary>
        /// 单据时间时间
        /// </summary>
        public DateTime order_datetime { get; set; }

        /// <summary>
        /// 应收金额 (实际金额流水)
        /// </summary>
        public double order_receivable { get; set; }


        /// <summary>
        /// 支付类型1
        /// </summary>
        public string order_payment { get; set; }

        public string order_payment2 { get; set; }

        /// <summary>
        /// 支付金额1
        /// </summary>
        public double order_money { get; set; }


        /// <summary>
        /// 支付金额2
        /// </summary>
        public double order_money2 { get; set; }

        /// <summary>
        /// 实际找零
        /// </summary>
        public double order_change { get; set; }

        /// <summary>
        /// 积分
        /// </summary>
        public int order_integral { get; set; }
        /// <summary>
        /// 实发积分
        /// </summary>
        public int order_aintegral { get; set; }

        /// <summary>
        /// 会员Id
        /// </summary>
        public string user_cardno { get; set; }

        /// <summary>
        /// 审核员id
        /// </summary>

        public string order_operator { get; set; }

        public string order_id { get; set; }

        public long sv_order_list_id { set; get; }

        public string sv_mr_name { set; get; }

        public string sv_mr_mobile { set; get; }

        public int order_state { get; set; }
        /// <summary>
        /// 总优惠金额
        /// </summary>
        public double order_discount { get; set; }

        /// <summary>
        /// 会员卡号
        /// </summary>
        public string sv_mr_cardno { get; set; }

        /// <summary>
        /// 会员关系id
        /// </summary>
        public string memberuserid { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string sv_remarks { set; get; }


        public List<SalesModel> prlist { get; set; }
        #endregion

        #region
        /* 新增字段操作 20170303*/
        /// <summary>
        /// sv_member_discount  折扣金额
        /// </summary>
        public double sv_member_discount { get; set; }

        /// <summary>
        /// 折扣后总金额
        /// </summary>
        public double sv_member_total_money { get; set; }

        /// <summary>
        /// 应收总金额
        /// </summary>
        public double sv_order_total_money { get; set; }

        /// <summary>
        /// 税前数量
        /// </summary>
        public double sv_product_num { get; set; }

        /// <summary>
        /// 实收金额
        /// </summary>
        public double sv_give_change { get; set; }


        /// <summary>
        /// 餐饮档次id
        /// </summary>
        public string sv_catering_grade { get; set; }

        public double sv_coupon_amount { get; set; }

        public double sv_coupon_discount { get; set; }


        #region 口味价格

        public double order_taste_total_money { set; get; }

        public string order_taste_money_detail { get; set; }

        #endregion


        public int sv_person_num { get; set; }



        /// <summary>
        /// 商品口味加价
        /// </summary>
        public double product_taste_total_money { get; set; }

        /// <summary>
        /// 商品口味价格详情
        /// </summary>
        public string product_taste_money_detail { get; set; }

        public long id { get; set; }


        #endregion

    }

    public class OrderProductModel
    {
        #region
        /// <summary>
        /// [order_id]:订单号
        /// </summary>
        public string order_id { set; get; }

        /// <summary>
        /// [product_id]:商品Id
        /// </summary>
        public int product_id { set; get; }

        /// <summary>
        /// [product_name]:商品名称
        /// </summary>
        public string product_name { set; get; }

        /// <summary>
        /// [product_num]:商品数量
        /// </summary>
        public double product_num { set; get; }

        /// <summary>
        /// [product_unitprice]:商品原价单价（如果有折扣价，那么原价单价也为折扣价）
        /// </summary>
        public double product_unitprice { set; get; }

        /// <summary>
        /// [product_discount]:实际折扣
        /// </summary>
        public double product_discount { set; get; }

        /// <summary>
        /// [product_total]:小计  (实际小计 × 实际折扣)
        /// </summary>
        public double product_total { set; get; }

        /// <summary>
        /// [user_id]:收银员Id
        /// </summary>
        public string user_id { set; get; }

        /// <summary>
        /// [order_stutia]:订单状态（1未送货0送货退货）
        /// </summary>
        public int order_stutia { set; get; }

        /// <summary>
        /// [order_jifen]:积分
        /// </summary>
        public int order_jifen { set; get; }

        /// <summary>
        /// [product_pleased]:
        /// </summary>
        public double product_pleased { set; get; }

        /// <summary>
        /// [product_type]:商品类型
        /// </summary>
        public int product_type { set; get; }

        /// <summary>
        /// [product_price]:
        /// </summary>
        public double product_price { set; get; }

        /// <summary>
        /// [order_number]:账单号（用户区分为第几单）
        /// </summary>
        public string order_number { set; get; }

        /// <summary>
        /// [product_orig_discount]:折扣（实际折扣点数*100）
        /// </summary>
        public double product_orig_discount { set; get; }

        /// <summary>
        /// [product_nober]:barcode商品条码
        /// </summary>
        public string product_nober { set; get; }

        /// <summary>
        /// [sv_commissionemployes]:用于计算提成的开单员工，多个时以逗号结尾（存储的是会员卡号）00001,000002
        /// </summary>
        public string sv_commissionemployes { set; get; }
        /// <summary>
        /// [order_datetime]:
        /// </summary>
        public DateTime order_datetime { set; get; }

        /// <summary>
        /// [sv_p_originalprice]:
        /// </summary>
        public double sv_p_originalprice { set; get; }

        /// <summary>
        /// [user_cardno]:作废表示
        /// </summary>
        public string user_cardno { set; get; }

        /// <summary>
        /// [sv_p_barcode]:条码
        /// </summary>
        public string sv_p_barcode { set; get; }

        public string order_payment { set; get; }

        public string order_payment2 { set; get; }

        /// <summary>
        /// [sv_mr_name]:消费人
        /// </summary>
        public string sv_mr_name { set; get; }

        /// <summary>
        /// [sv_mr_headimg]:消费人
        /// </summary>
        public string sv_mr_headimg { set; get; }

        /// <summary>
        /// [sv_p_discount]:
        /// </summary>
        public double sv_p_discount { set; get; }

        /// <summary>
        /// [sv_p_minunitprice]:
        /// </summary>
        public double sv_p_minunitprice { set; get; }

        /// <summary>
        /// [sv_p_mindiscount]:
        /// </summary>
        public double sv_p_mindiscount { set; get; }

        /// <summary>
        /// [sv_p_images]:
        /// </summary>
        public object sv_p_images { set; get; }


        #endregion

        public string memberuserid { get; set; }

        public double? sv_p_memberprice { get; set; }

        public string member_id { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string sv_remarks { set; get; }

        /// <summary>
        /// 称重商品重量
        /// </summary>
        public double sv_p_weight { set; get; }

        /// <summary>
        /// 称重商品计价方式
        /// </summary>
        public EnumPricingMethod sv_pricing_method
        { set; get; }

        /// <summary>
        /// 备注
        /// </summary>
        public string sv_remark { set; get; }

        public int order_state { set; get; }

        public double order_receivable { set; get; }
    }


    /// <summary>
    /// 商品详情
    /// </summary>
    public class SalesModel
    {
        public int sv_product_type { get; set; }
        /// <summary>
        /// 商品组合表序列化
        /// </summary>
        public string sv_combination_new { get; set; }

        /// <summary>
        /// 是否赠送商品
        /// </summary>
        public bool sv_product_is_give { get; set; }

        public string cateringchargingjson { get; set; }
        /// <summary>
        /// 每日流水号
        /// </summary>
        public string everyday_serialnumber { get; set; }

        /// <summary>
        /// 扫码支付用的 以前的第三方封装的不需要此参数
        /// </summary>
        public int return_type { set; get; }
        #region
        /// <summary>
        /// [moble]:会员手机号
        /// </summary>
        public string sv_mr_mobile { set; get; }

        /// <summary>
        /// 订单号
        /// </summary>

        public string order_running_id { set; get; }
        /// <summary>
        /// 订单总额
        /// </summary>
        public double order_receivable { get; set; }

        /// <summary>
        /// 应收金额 (实际金额流水)
        /// </summary>
        public double order_receivabley { get; set; }


        /// <summary>
        /// 支付类型1
        /// </summary>
        public string order_payment { get; set; }

        /// <summary>
        /// 支付金额
        /// </summary>
        public double order_money { get; set; }

        /// <summary>
        /// 支付类型2
        /// </summary>
        public string order_payment2 { get; set; }


        /// <summary>
        /// 支付金额2
        /// </summary>
        public double order_money2 { get; set; }

        /// <summary>
        /// 实际找零
        /// </summary>
        public double order_change { get; set; }

        /// <summary>
        /// 积分
        /// </summary>
        public int order_integral { get; set; }
        /// <summary>
        /// 实发积分
        /// </summary>
        public int order_aintegral { get; set; }

        /// <summary>
        /// 会员Id
        /// </summary>
        public string user_cardno { get; set; }

        /// <summary>
        /// 审核员id
        /// </summary>
        public string order_operator { get; set; }



        public List<order_product> prlist { set; get; }


        /// <summary>
        /// 总优惠金额
        /// </summary>
        public double order_discount { set; get; }

        /// <summary>
        /// 销售订单状态
        /// </summary>
        public int order_state { set; get; }

        /// <summary>
        /// 现金0 1 微信 3支付宝
        /// </summary>
        public string type { set; get; }

        /// <summary>
        /// 授权码
        /// </summary>
        public string authcode { get; set; }


        /// <summary>
        /// 门店id
        /// </summary>
        public int sv_shop_user_id { get; set; }

        /// <summary>
        /// 实际付款
        /// </summary>
        public double payMoney { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string sv_remarks { set; get; }

        /// <summary>
        /// 是否笔
        /// </summary>
        public bool sv_isthepen { set; get; }

        public string sv_mr_name { set; get; }

        /// <summary>
        /// 赠送完成功能     
        ///      赠送方式 1:以积分形式赠送,2:自动添加为会员，3:以充值形式赠送
        /// </summary>
        public int givingtype { set; get; }

        /// <summary>
        /// 赠送完成功能      
        /// 赠送金额, 
        /// 当givingtype =1时该值代表积分的数额, 
        /// 当givingtype =3时该值代表充值的金额, 
        /// 当givingtype =2时等于0 
        /// </summary>
        public int deserved { set; get; }

        /// <summary>
        /// 推荐人ID
        /// </summary>
        public string sv_recommended_peopleid { set; get; }
        /// <summary>
        /// 找零金额
        /// </summary>
        public double free_change { get; set; }
        #endregion

        #region
        /* 新增字段操作 20170303*/

        public string order_id { set; get; }
    
        /// <summary>
        /// [order_list_id]:订单商品Id
        /// </summary>
        public long order_list_id { set; get; }

        /// <summary>
        /// [product_name]:商品名称
        /// </summary>
        public string product_name { set; get; }

        /// <summary>
        /// [product_num]:商品数量
        /// </summary>
        public double product_num { set; get; }

        /// <summary>
        /// [product_unitprice]:商品原价单价（如果有折扣价，那么原价单价也为折扣价）
        /// </summary>
        public double product_unitprice { set; get; }

        /// <summary>
        /// [product_discount]:实际折扣
        /// </summary>
        public double product_discount { set; get; }

        /// <summary>
        /// [product_orig_discount]:折扣（实际折扣点数*100）
        /// </summary>
        public double product_orig_discount { set; get; }
        /// <summary>
        /// [product_total]:小计  (实际小计 × 实际折扣)
        /// </summary>
        public double product_total { set; get; }

        /// <summary>
        /// [product_nober]:barcode商品条码
        /// </summary>
        public string product_nober { set; get; }

        /// <summary>
        /// [order_jifen]:积分
        /// </summary>
        public int order_jifen { set; get; }

        /// <summary>
        /// [order_stutia]:订单状态（1未送货0送货退货）
        /// </summary>
        public int order_stutia { set; get; }

        /// <summary>
        /// [product_pleased]:
        /// </summary>
        public double product_pleased { set; get; }

        /// <summary>
        /// [product_type]:商品类型
        /// </summary>
        public int product_type { set; get; }

        public string discounttype { get; set; }
        /// <summary>
        /// [order_number]:账单号（用户区分为第几单）
        /// </summary>
        public string order_number { set; get; }

        /// <summary>
        /// [sv_commissionemployes]:用于计算提成的开单员工，多个时以逗号结尾（存储的是会员卡号）00001,000002
        /// </summary>
        public string sv_commissionemployes { set; get; }

        /// <summary>
        /// [order_datetime]:
        /// </summary>
        public DateTime order_datetime { set; get; }

        /// <summary>
        /// [sv_p_weight]:称重商品重量
        /// </summary>
        public double sv_p_weight { set; get; }

        /// <summary>
        /// [sv_remark]:备注
        /// </summary>
        public string sv_remark { set; get; }

        /// <summary>
        /// This private backing store is read and written only through sv_p_imagesList.
        /// </summary>
        private List<ProductImages> _images_list { set; get; }

        /// <summary>
        /// [product_id]:商品Id
        /// </summary>
        public long product_id { set; get; }
        #endregion

        #region 


        public string sv_p_barcode { set; get; }
 
        /// <summary>
        /// [producttype_id]:商品类型Id
        /// </summary>
        public int producttype_id { set; get; }

        /// <summary>
        /// [sv_p_name]:商品名称
        /// </summary>
        public string sv_p_name { set; get; }

        /// <summary>
        /// [productcategory_id]:商品类别
        /// </summary>
        public int productcategory_id { set; get; }

        /// <summary>
        /// [sv_p_unitprice]:商品单价
        /// </summary>
        public double sv_p_unitprice { set; get; }

        /// <summary>
        /// [sv_p_originalprice]:商品进价
        /// </summary>
        public double sv_p_originalprice { set; get; }

        /// <summary>
        /// [sv_p_storage]:库存
        /// </summary>
        public double sv_p_storage { set; get; }

        /// <summary>
        /// [sv_p_specs]:商品规格
        /// </summary>
        public string sv_p_specs { set; get; }

        /// <summary>
        /// [sv_p_adddate]:
        /// </summary>
        public DateTime sv_p_adddate { set; get; }

        /// <summary>
        /// [sv_p_remark]:
        /// </summary>
        public string sv_p_remark { set; get; }

        /// <summary>
        /// [sv_p_images]:
        /// </summary>
        public string sv_p_images { set; get; }

        /// <summary>
        /// [sv_p_discount]:
        /// </summary>
        public double? sv_p_discount { set; get; }

        /// <summary>
        /// [user_id]:
        /// </summary>
        public string user_id { get; set; }

        public string consumeusername { get; set; }

        public string memberuserid { get; set; }

        public string memberuserName { get; set; }


        /// <summary>
        /// [productsubcategory_id]:商品子类别
        /// </summary>
        public int productsubcategory_id { set; get; }

        /// <summary>
        /// [sv_p_isonlypoint]:是否只做积分商品（0否1是）
        /// </summary>
        public bool sv_p_isonlypoint { set; get; }

        /// <summary>
        /// [sv_p_status:商品状态
        /// </summary>
        public int sv_p_status { set; get; }

        /// <summary>
        /// [sv_p_unit]:商品单位
        /// </summary>
        public string sv_p_unit { set; get; }

        /// <summary>
        /// [sv_pc_name]:商品类型
        /// </summary>
        public string sv_pc_name { set; get; }

        /// <summary>
        /// [sv_p_minunitprice]:兼容历史数据，商品单价
        /// </summary>
        public double? sv_p_minunitprice { set; get; }

        /// <summary>
        /// [sv_p_mindiscount]:兼容历史数据，商品折扣
        /// </summary>
        public double? sv_p_mindiscount { set; get; }

        /// <summary>
        /// [sv_p_memberprice]:会员价
        /// </summary>
        public double? sv_p_memberprice { set; get; }

        public int? sv_cheprod_datenum { set; get; }

        public DateTime sv_cheprod_datetime { set; get; }
        /// <summary>
        /// 轮播图
        /// </summary>
        public List<ProductImages> sv_p_imagesList
        {
            // The getter returns the stored list itself, so changes made through it affect this
            // object.
            get { return _images_list; }
            set { _images_list = value; }
        }

        /// <summary>
        /// [sv_whether_show]:是否最近
        /// </summary>
        public bool sv_whether_show { set; get; }

        /// <summary>
        /// [sv_is_recommend]:是否推荐
        /// </summary>
        public bool sv_is_recommend { set; get; }

        /// <summary>
        /// [sv_move_p_name]:外部商品名称
        /// </summary>
        public string sv_move_p_name { set; get; }

        /// <summary>
        /// [sv_move_p_unitprice]:外部商品售价
        /// </summary>
        public double sv_move_p_unitprice { set; get; }

        /// <summary>
        /// [sv_move_freight]:外部商品运费
        /// </summary>
        public double sv_move_freight { set; get; }

        /// <summary>
        /// [sv_move_p_details]:外部商品详情
        /// </summary>
        public string sv_move_p_details { set; get; }


        public double product_price { set; get; }

        public string sv_pt_name { set; get; }

        public string sv_psc_name { set; get; }

        public DateTime? sv_p_expirationdate { set; get; }

        /// <summary>
        /// 自定义属性
        /// </summary>
        public List<CustomFieldRelationModel> CustomFieldList { get; set; }
        /// <summary>
        /// 属性类型
        /// </summary>
        public string attributedetail_id { set; get; }
        /// <summary>
        /// 详情样式
        /// </summary>
        public List<Product_AttributeDetail_RelationModel> productMoreSpecs { set; get; }
        /// <summary>
        /// 判断商品是定制还是普通
        /// </summary>
        public bool sv_is_morespecs { set; get; }
        /// <summary>
        /// 删除定制信息
        /// </summary>
        public String deleteRelation_id { set; get; }
        /// <summary>
        /// 单品定制属性列表
        /// </summary>
        public List<sv_product> productCustomdDetailList { get; set; }
        /// <summary>
        /// 修改日期
        /// </summary>
        public DateTime sv_modification_date { set; get; }
        /// <summary>
        /// 修改人
        /// </summary>
        public string sv_modified_by { set; get; }
        /// <summary>
        /// 称重商品总重量
        /// </summary>
        public double sv_p_total_weight { set; get; }
        /// <summary>
        /// 称重商品计价方式
        /// </summary>
        public EnumPricingMethod sv_pricing_method
        { set; get; }

        /// <summary>
        /// sv_member_discount  折扣金额
        /// </summary>
        public double sv_member_discount { get; set; }

        /// <summary>
        /// 折扣后总金额
        /// </summary>
        public double sv_member_total_money { get; set; }

        /// <summary>
        /// 应收总金额
        /// </summary>
        public double sv_order_total_money { get; set; }

        /// <summary>
        /// 税前数量
        /// </summary>
        public double sv_product_num { get; set; }

        /// <summary>
        /// 实收金额
        /// </summary>
        public double sv_give_change { get; set; }

        /// <summary>
        /// 餐饮档次id
        /// </summary>
        public string sv_catering_grade { get; set; }

        public double sv_coupon_amount { get; set; }

        public double sv_coupon_discount { get; set; }

        #region 口味价格

        public double order_taste_total_money { set; get; }

        public string order_taste_money_detail { get; set; }

        #endregion

        public int sv_person_num { get; set; }

        /// <summary>
        /// 商品口味加价
        /// </summary>
        public double product_taste_total_money { get; set; }

        /// <summary>
        /// 商品口味价格详情
        /// </summary>
        public string product_taste_money_detail { get; set; }

        public long id { get; set; }


        public string return_cause { get; set; }

        public string member_card_no { get; set; }

        public string return_remark { get; set; }

        /// <summary>
        /// 商品门店关系表防止改变的称重值失败
        /// </summary>
        public double sv_p_weight_bak
        { set; get; }

        public int product_num_bak { get; set; }
        #endregion
    }

    /// <summary>
    /// 销售报表 导出
    /// </summary>
    public class ReportExportModel
    {
        #region			
        /// <summary>
        /// [user_cardno]:会员卡号
        /// </summary>
        public string user_cardno { set; get; }

        /// <summary>
        /// [user_id]:收银员Id
        /// </summary>
        public string user_id { set; get; }

        /// <summary>
        /// [product_name]:商品名称
        /// </summary>
        public string product_name { set; get; }

        /// <summary>
        /// [order_running_id]:订单
        /// </summary>
        public string order_running_id { set; get; }

        /// <summary>
        /// [sv_mr_name]:姓名
        /// </summary>
        public string sv_mr_name { set; get; }

        /// <summary>
        /// [product_price]:
        /// </summary>
        public double product_price { set; get; }

        /// <summary>
        /// [discounttype]:折扣方式（会员折扣，会员价，独立折扣)
        /// </summary>
        public string discounttype { set; get; }

        /// <summary>
        /// [product_num]:商品数量
        /// </summary>
        public double product_num { set; get; }

        /// <summary>
        /// [order_receivable]:收银应收
        /// </summary>
        public double order_receivable { set; get; }

        /// <summary>
        /// [order_payment]:支付方式1
        /// </summary>
        public string order_payment { set; get; }

        /// <summary>
        /// [order_money]:支付方式1 金额
        /// </summary>
        public double order_money { set; get; }

        /// <summary>
        /// [order_money2]:支付方式2 金额
        /// </summary>
        public double order_money2 { set; get; }

        /// <summary>
        /// [order_payment2]:支付方式2
        /// </summary>
        public string order_payment2 { set; get; }

        /// <summary>
        /// [consumeusername]:消费员姓名
        /// </summary>
        public string consumeusername { set; get; }

        /// <summary>
        /// [memberuserName]:操作员姓名
        /// </summary>
        public string memberuserName { set; get; }

        /// <summary>
        /// [order_datetime]:创建时间
        /// </summary>
        public DateTime order_datetime { set; get; }

        /// <summary>
        /// [sv_remarks]:备注
        /// </summary>
        public string sv_remarks { set; get; }

        /// <summary>
        /// [order_operator_name]:外部收银员姓名
        /// </summary>
        public string order_operator_name { set; get; }

        /// <summary>
        /// [memberuserid]:操作员Id
        /// </summary>
        public string memberuserid { set; get; }

        /// <summary>
        /// [order_operator]:外部收银员Id
        /// </summary>
        public string order_operator { set; get; }

        /// <summary>
        /// [sv_p_barcode]:条码
        /// </summary>
        public string sv_p_barcode { set; get; }

        /// <summary>
        /// [sv_mr_mobile]:手机号
        /// </summary>
        public string sv_mr_mobile { set; get; }
        #region
        /* 新增字段操作 20170303
         * */

        /// <summary>
        /// [sv_p_minunitprice]:兼容历史数据，商品单价
        /// </summary>
        public double sv_p_minunitprice { set; get; }

        public string member_id { get; set; }

        /// <summary>
        /// [product_orig_discount]:折扣（实际折扣点数*100）
        /// </summary>
        public double product_orig_discount { set; get; }

        /// <summary>
        /// [sv_p_mindiscount]:兼容历史数据，商品折扣
        /// </summary>
        public double sv_p_mindiscount { set; get; }

        /// <summary>
        /// [sv_p_memberprice]:会员价
        /// </summary>
        public double sv_p_memberprice { set; get; }

        /// <summary>
        /// [product_discount]:实际折扣
        /// </summary>
        public double product_discount { set; get; }

        /// <summary>
        /// [order_discount]:实际订单折扣
        /// </summary>
        public double order_discount { set; get; }

        /// <summary>
        /// [sv_p_weight]:称重商品重量
        /// </summary>
        public double sv_p_weight { set; get; }


        public int sv_pricing_method { set; get; }


        public double product_unitprice { set; get; }

        /// <summary>
        /// [product_total]:小计  (实际小计 × 实际折扣)
        /// </summary>
        public double product_total { set; get; }

        /// <summary>
        /// [order_state]:订单状态
        /// </summary>
        public int order_state { set; get; }

        /// <summary>
        /// [return_cause]:退货原因
        /// </summary>
        public string return_cause { set; get; }

        /// <summary>
        /// [return_remark]:退货原因
        /// </summary>
        public string return_remark { set; get; }

        #endregion
        #endregion
    }

    public class intelligUser
    {
        #region
        /// <summary>
        /// [user_id]:收银员Id
        /// </summary>
        public string user_id { set; get; }


        /// <summary>
        /// [sv_mr_name]:会员 姓名
        /// </summary>
        public string sv_mr_name { set; get; }

        /// <summary>
        /// 销售单数
        /// </summary>
        public double count { set; get; }

        /// <summary>
        /// 销售金额 应收
        /// </summary>
        public double order_receivable { set; get; }
        /// <summary>
        /// 进价合计
        /// </summary>
        public double sv_p_originalprice { set; get; }
        /// <summary>
        /// 毛利润率 毛利润/销售收入*100%=毛利率用（销售总额-销售单数进价）/销售总额得出毛利润假设为a 用a/收银应收 * 100 得出的就是毛利润率
        /// </summary>
        public double maolili
        {
            // The setter discards its value, so the rate is always derived from maolili3 and
            // order_receivable.
            set { }
            get
            {
                // The margin is guarded on a positive receivable. A zero total would divide by
                // zero, and a zero or negative total returns 0 instead of a percentage.
                if (order_receivable > 0)
                {
                    // The rate is maolili3 divided by the receivable, times 100, giving a
                    // percentage rather than a fraction. For example, 30 / 120 * 100 = 25.
                    // maolili2 is not used here.
                    return maolili3 / order_receivable * 100;
                }
                else
                {
                    return 0;
                }
            }
        }



        /// <summary>
        /// 毛利润(销售总额-销售单数进价) 数据库返回
        /// </summary>
        public double maolili2
        {
            set;
            get;
        }


        /// <summary>
        /// 毛利润(销售总额-销售单数进价) 数据库返回
        /// </summary>
        public double maolili3
        {
            set;
            get;
        }


        /// <summary>
        /// 会员卡号
        /// </summary>
        public string sv_mr_cardno { set; get; }

        /// <summary>
        /// 是否删除
        /// </summary>
        public bool sv_isdelete { set; get; }

        /// <summary>
        /// 开单员
        /// </summary>
        public string memberuserName { get; set; }

        /// <summary>
        /// 消费员
        /// </summary>
        public string consumeusername { get; set; }

        /// <summary>
        /// 消费员id
        /// </summary>
        public string consumeuserid { get; set; }

        /// <summary>
        /// 时间
        /// </summary>
        public DateTime order_datetime { get; set; }

        /// <summary>
        /// 销售单数
        /// </summary>
        public int orderciunt { set; get; }

        public int productcategory_id { get; set; }

        #endregion
    }

    /// <summary>
    /// 智能报表用的 
    /// </summary>
    public class intellitop_up : sv_memberrechargerecord
    {
        #region
        /// <summary>
        /// [sv_mr_cardno]:会员卡号
        /// </summary>
        public string sv_mr_cardno { set; get; }
        /// <summary>
        /// 会员手机号
        /// </summary>
        public string sv_mr_mobile { set; get; }

        /// <summary>
        /// [sv_mr_name]:会员名称
        /// </summary>
        public string sv_mr_name { set; get; }

        /// <summary>
        /// [sv_employee_name]:操作员
        /// </summary>
        public string sv_employee_name { set; get; }
        #endregion
    }


    /// <summary>
    /// 门店商品销售分析
    /// </summary>
    public class ProductAnalysisModel
    {
        /// <summary>
        /// 总页数
        /// </summary>
        public int TotalPage { get; set; }

        /// <summary>
        /// 当前页
        /// </summary>
        public int Page { get; set; }

        /// <summary>
        /// 当前展示条数
        /// </summary>
        public int PageSize { get; set; }
        /// <summary>
        /// 门店商品销售分析
        /// </summary>
        public List<intelligUser> ProList { get; set; }

        /// <summary>
        /// 销售单数
        /// </summary>
        public int Orderciunt { get; set; }

        /// <summary>
        /// 销售金额 应收
        /// </summary>
        public double order_receivable { set; get; }

        /// <summary>
        /// 进价合计
        /// </summary>
        public double sv_p_originalprice { set; get; }

        /// <summary>
        /// 毛利润
        /// </summary>
        public double maolili { set; get; }

        public List<string> SalesTop3 { get; set; }
    }

    /// <summary>
    /// 商品分类统计
    /// </summary>
    public class ProductCategoryAnalysisModel
    {
        public int productcategory_id { get; set; }
        public string sv_pc_name { get; set; }
        public double category_num { get; set; }
        public double category_total { get; set; }
        public double total_amount { get; set; }
        public double percent { get; set; }
    }

    /// <summary>
    /// 会员短信
    /// </summary>
    public class sms_smslist
    {
        public int sms_smslist_id { get; set; }
        public string user_id { get; set; }
        public string member_id { get; set; }
        public string sms_smslist_text { get; set; }
        public string sms_smslistmoble { get; set; }
        public string member_name { get; set; }
        public int member_sate { get; set; }

        //短信回执单摘需要添加的字段()
        public string msgid { get; set; }
        public String openid_old { get; set; }
        public String openid_new { get; set; }

        public int sv_shop_user_id { get; set; }

        public DateTime sms_smslistdate { get; set; }

        public int apptype { get; set; }

        /// <summary>
        /// IP
        /// </summary>
        public string sv_user_ip { set; get; }
        /// <summary>
        /// 城市
        /// </summary>
        public string sv_user_cityname { set; get; }
        /// <summary>
        /// 人工短信验证码
        /// </summary>
        public string sv_code { set; get; }

        public string begindate { get; set; }
        public string note { get; set; }
    }

    public class OrderListExtendModel
    {
        #region
        /// <summary>
        /// [order_list_extend_id]:Id
        /// </summary>
        public long order_list_extend_id { set; get; }

        /// <summary>
        /// [everyday_serialnumber]:每日流水号
        /// </summary>
        public string everyday_serialnumber { set; get; }

        /// <summary>
        /// [order_id]:订单Id
        /// </summary>
        public long order_id { set; get; }

        /// <summary>
        /// [meituan_orderid_view]:  
        /// </summary>
        public string meituan_orderid_view { set; get; }

        /// <summary>
        /// [meituan_epoi_id]:  
        /// </summary>
        public string meituan_epoi_id { set; get; }

        /// <summary>
        /// [meituan_pay_type]:1：在线付款 2：货到付款
        /// </summary>
        public int meituan_pay_type { set; get; }

        /// <summary>
        /// [recipient_address]:收货地址  
        /// </summary>
        public string recipient_address { set; get; }

        /// <summary>
        /// [recipient_name]:收货人  
        /// </summary>
        public string recipient_name { set; get; }

        /// <summary>
        /// [recipient_phone]:收货人手机号  
        /// </summary>
        public string recipient_phone { set; get; }

        /// <summary>
        /// [meituan_status]:
        /// </summary>
        public int meituan_status { set; get; }

        /// <summary>
        /// [sv_creation_date]:
        /// </summary>
        public DateTime sv_creation_date { set; get; }

        /// <summary>
        /// [sv_created_by]:
        /// </summary>
        public int sv_created_by { set; get; }

        /// <summary>
        /// [sv_modification_date]:
        /// </summary>
        public DateTime sv_modification_date { set; get; }

        /// <summary>
        /// [sv_modified_by]:
        /// </summary>
        public int sv_modified_by { set; get; }

        /// <summary>
        /// [sv_is_active]:
        /// </summary>
        public bool sv_is_active { set; get; }

        /// <summary>
        /// [sv_enabled]:
        /// </summary>
        public bool sv_enabled { set; get; }

        /// <summary>
        /// [sv_remark]:
        /// </summary>
        public string sv_remark { set; get; }

        /// <summary>
        /// [shipping_fee]:配送费用。  
        /// </summary>
        public double shipping_fee { set; get; }

        /// <summary>
        /// [sv_order_source]:订单来源0普通门店1美团外卖2蜂鸟
        /// </summary>
        public int sv_order_source { set; get; }


        /// <summary>
        /// [user_id]:会员Id
        /// </summary>
        public string user_id { set; get; }

        /// <summary>
        /// [meituan_order_id]:美团唯一码  
        /// </summary>
        public long meituan_order_id { set; get; }

        /// <summary>
        /// [logistics_code]:物流状态  
        /// </summary>
        public int logistics_code { set; get; }

        /// <summary>
        /// [logistics_status]:物流状态  
        /// </summary>
        public int logistics_status { set; get; }

        /// <summary>
        /// [notify_type]:推送类型  1 - 订单推送  2 - 状态推送  3 - 商品推送  4 - 订单确认推送
        /// </summary>
        public EnumNotifyType notify_type { set; get; }
        #endregion

        /// <summary>
        /// 分账详情
        /// </summary>
        public double reduce_fee { set; get; }

        /// <summary>
        /// 商家活动补贴
        /// </summary>
        public string reduce_fee_info { set; get; }

        /// <summary>
        /// 退款原因
        /// </summary>
        public string refund_description { set; get; }

        public int meituan_reserve_state { set; get; }

        public int order_print_num { set; get; }

        /// <summary>
        /// 美团 0单  直接导入订单 不做其他处理,  饿了么  取'total'这个比较全 0单不回调
        /// </summary>
        public double order_receivable { set; get; }

        public double sv_product_num { set; get; }

        // 订单详情 餐饮的 最后编辑菜品之类的会记录 供没有合并的二维码点菜查看 2019-5-30
        public string detail { get; set; }

        //第三方肯定是0 不赋值 其他都为 酒等 1 奶茶点单 0普通门店 
        /// <summary>
        /// 订单来源平台
        /// </summary>
        public int sv_order_platform { get; set; }
    }

    public class order_list : order_product
    {

        /// <summary>
        /// 配送方式
        /// </summary>
        public int sv_shipping_methods { get; set; }

        /// <summary>
        /// 为True时不反回桌位状态
        /// </summary>
        public bool NotClearTable { get; set; }


        public int sv_without_list_id_offied { set; get; }
        #region
        /* 新增字段操作 20170303*/

        /// <summary>
        /// 商品详情
        /// </summary>
        private List<order_product> productList;

        /// <summary>
        /// This list is stored separately from prlist, and setting one does not fill the other.
        /// </summary>
        public List<order_product> ProductList
        {
            get
            {
                return productList;
            }

            set
            {
                productList = value;
            }
        }
        #endregion

        /// <summary>
        /// 实发数量 = 商品总和数量
        /// </summary>
        public int integral { get; set; }

        /// <summary>
        /// [order_running_id]:销售订单号
        /// </summary>
        public string order_running_id { get; set; }

        /// <summary>
        /// 标志是否反结算
        /// </summary>
        public bool IsAntiSettlement { get; set; }

        /// <summary>
        /// [everyday_serialnumber]:每日流水号
        /// </summary>
        public string everyday_serialnumber { get; set; }

        /// <summary>
        /// 会员等级分组 
        /// </summary>
        public bool MembershipGradeGroupingIsON { get; set; }
        /// <summary>
        /// 等级降价开关
        /// </summary>
        public bool rankDemotion { set; get; }
        /// <summary>
        /// 可用积分开关
        /// </summary>
        public bool availableIntegralSwitch { set; get; }

        /// <summary>
        /// 等级升级开关
        /// </summary>
        public bool rankPromotionIsON { set; get; }
        /// <summary>
        /// 应收总额
        /// </summary>
        public double order_receivable { get; set; }

        /// <summary>
        /// 应收总和
        /// </summary>
        public double order_receivabley { get; set; }

        /// <summary>
        /// 支付类型1
        /// </summary>
        public string order_payment { get; set; }

        /// <summary>
        /// 支付类型1 金额 实收
        /// </summary>
        public double order_money { get; set; }

        /// <summary>
        /// 支付类型2
        /// </summary>
        public string order_payment2 { get; set; }

        /// <summary>
        /// 支付类型2 金额 实收
        /// </summary>
        public double order_money2 { get; set; }

        /// <summary>
        /// 实际找零
        /// </summary>
        public double order_change { get; set; }

        /// <summary>
        /// 积分
        /// </summary>
        public int order_integral { get; set; }

        /// <summary>
        /// 兑换积分数
        /// </summary>
        public int order_aintegral { get; set; }

        /// <summary>
        /// 会员Id
        /// </summary>
        public string user_cardno { get; set; }

        /// <summary>
        /// 操作员(收款人)
        /// </summary>
        public string order_operator { get; set; }

        /// <summary>
        /// 订单商品详情
        /// </summary>
        public List<order_product> prlist { get; set; }

        /// <summary>
        /// 总折扣金额
        /// </summary>
        public double order_discount { get; set; }

        /// <summary>
        /// 交易折扣金额
        /// </summary>
        public double order_discount_new { get; set; }
        /// <summary>
        /// 销售订单状态
        /// </summary>
        public int order_state { get; set; }

        /// <summary>
        /// 授权码
        /// </summary>
        public string authcode { get; set; }

        /// <summary>
        /// 实际支付
        /// </summary>
        public double payMoney { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string sv_remarks { set; get; }

        /// <summary>
        /// 是否笔
        /// </summary>
        public bool sv_isthepen { set; get; }
        #region
        /* 新增字段操作 20170501*/

        /// <summary>
        /// 订单中的会员姓名
        /// </summary>
        public string sv_mr_name { set; get; }
        /// <summary>
        /// 赠送完成功能     
        ///      赠送方式 1:以积分形式赠送,2:自动添加为会员，3:以充值形式赠送
        /// </summary>
        public int givingtype { set; get; }

        /// <summary>
        /// 赠送完成功能      
        /// 赠送金额, 当givingtype =1时该值代表积分的数额, 当givingtype =3时该值代表充值的金额, 当givingtype =2时等于0 
        /// </summary>
        public int deserved { set; get; }

        /// <summary>
        /// 推荐人ID
        /// </summary>
        public string sv_recommended_peopleid { set; get; }
        /// <summary>
        /// 找零金额
        /// </summary>
        public double free_change { get; set; }

        /* 新增字段操作 20170303*/

        /// <summary>
        /// sv_member_discount  折扣金额
        /// </summary>
        public double sv_member_discount { get; set; }

        /// <summary>
        /// 折扣后总金额
        /// </summary>
        public double sv_member_total_money { get; set; }

        /// <summary>
        /// 应收总金额
        /// </summary>
        public double sv_order_total_money { get; set; }

        /// <summary>
        /// 税前数量
        /// </summary>
        public double sv_product_num { get; set; }

        /// <summary>
        /// 实收金额
        /// </summary>
        public double sv_give_change { get; set; }

        /// <summary>
        /// 桌位id
        /// </summary>
        public long sv_table_id { get; set; }

        /// <summary>
        /// 优惠券金额
        /// </summary>
        public double sv_coupon_amount { get; set; }

        /// <summary>
        /// 优惠券折扣额
        /// </summary>
        public double sv_coupon_discount { get; set; }

        /// <summary>
        /// 桌座真实人数
        /// </summary>
        public int sv_person_num { get; set; }

        /// <summary>
        /// 餐饮实战中的当前订单利润金额。。。 
        /// </summary>
        public double sv_o_profitamount { get; set; }

        /// <summary>
        /// 记录操作记录 用来做草稿箱
        /// 触屏版收银的时候把最近的用这个记录下
        /// </summary>
        public int sv_record_id { get; set; }
        #endregion

        /// <summary>
        /// 订单来源（详情看枚举，0普通门店 1微信外卖）
        /// </summary>
        public int sv_order_source { get; set; }
        /// <summary>
        /// 收货地址
        /// </summary>
        public string recipient_address { get; set; }

        /// <summary>
        /// 收货人
        /// </summary>
        public string recipient_name { get; set; }

        /// <summary>
        /// 收货人手机号
        /// </summary>
        public string recipient_phone { get; set; }
        /// <summary>
        /// 配送费
        /// </summary>
        public double shipping_fee { get; set; }

        /// <summary>
        /// 订单类型 0正常订单,1反结算订单。
        /// </summary>
        public int sv_order_type { get; set; }
    }

    public class QueryCashierOrderInfoModel : CommonQueryModel
    {
        /// <summary>
        /// 查询类型
        /// </summary>
        public EnumQueryCashierType QueryType { get; set; }
        /// <summary>
        /// 获取订单详情ID
        /// </summary>
        public long order_id { get; set; }

    }

    public class QueryCashierOrderResultInfoModel
    {
        /// <summary>
        /// 订单数据
        /// </summary>
        public List<order_list> OrderList { get; set; }

        /// <summary>
        /// 总订单数
        /// </summary>
        public long OrderListTotal { get; set; }

        /// <summary>
        /// 订单商品数据
        /// </summary>
        public List<order_product> OrderProductList { get; set; }
    }
}
