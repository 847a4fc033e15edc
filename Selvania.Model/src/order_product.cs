using System;
using System.Collections.Generic;
using Selvania.Frame.Mvvm;

namespace Selvania.Model
{
    /// <summary>
    /// 订单详情模型
    /// </summary>
    public class order_product : sv_product
    {
        /// <summary>
        /// Only the taste list is created here, so a new line starts with an empty taste list
        /// rather than null. PackageProductList is not created and stays null until a caller
        /// assigns it.
        /// </summary>
        public order_product()
        {
            // Code that adds tastes or sums their prices can rely on this list existing for any
            // line built through this constructor. A deserializer may still overwrite it with
            // null.
            this.ProductTasteList = new List<OrderProductTasteModel>();
        }
        /// <summary>
        /// 是否条码
        /// </summary>
        public bool isBarCode { get; set; }
        /// <summary>
        /// 是否在线下单
        /// </summary>
        public bool new_add { get; set; }
        /// <summary>
        /// 售卖方式
        /// </summary>
        public bool? type { get; set; }
        /// <summary>
        /// 是否为套菜里的单品
        /// </summary>
        public bool sv_combo_item { get; set; }
        /// <summary>
        /// 主键ID
        /// </summary>
        public long id { get; set; }
        /// <summary>
        /// 称重条码
        /// </summary>
        public string wt_nober { get; set; }
        /// <summary>
        /// 订单号
        /// </summary>
        public string order_id { get; set; }
        /// <summary>
        /// 产品名称
        /// </summary>
        public string product_name { get; set; }
        /// <summary>
        /// 产品单价
        /// </summary>
        public double product_unitprice { get; set; }
        /// <summary>
        /// 老的产品单价，作为折扣计算
        /// </summary>
        public double old_product_unitprice { get; set; }
        /// <summary>
        /// 老的产品总计，作为折扣计算
        /// </summary>
        public double old_product_total { get; set; }
        /// <summary>
        /// 产品总折扣比例
        /// </summary>
        public double product_discount { get; set; }
        /// <summary>
        /// Holds a second discount ratio next to product_discount, with no comment of its own. Its
        /// relation to product_discount is not shown here, so keep the two apart when changing
        /// discount code.
        /// </summary>
        public double product_discount_new { set; get; }
        /// <summary>
        /// 产品原折扣比例
        /// </summary>
        public double product_orig_discount { get; set; }
        /// <summary>
        /// 产品总计
        /// </summary>
        public double product_total { get; set; }
        /// <summary>
        /// 规格的优惠后的价格
        /// </summary>
        public double sv_spec_price { get; set; }
        /// <summary>
        /// 产品编码
        /// </summary>
        public string product_nober { get; set; }
        /// <summary>
        /// 积分
        /// </summary>
        public int order_jifen { get; set; }
        /// <summary>
        /// 付款状态
        /// </summary>
        public int order_stutia { get; set; }
        /// <summary>
        /// Double-valued field with no description. Its meaning is not given in this file.
        /// </summary>
        public double product_pleased { get; set; }
        /// <summary>
        /// 是否是菜品或单位
        /// </summary>
        public int product_type { get; set; }
        /// <summary>
        /// 折扣类型名称
        /// </summary>
        public string discounttype { get; set; }
        /// <summary>
        /// 订单号
        /// </summary>
        public string order_number { get; set; }
        /// <summary>
        /// 提成人员工信息
        /// </summary>
        public string sv_commissionemployes { get; set; }
        /// <summary>
        /// 订单时间
        /// </summary>
        public DateTime order_datetime { get; set; }
        /// <summary>
        /// 总重量
        /// </summary>
        public double sv_p_weight { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string sv_remark { get; set; }
        /// <summary>
        /// Profit figures for the line, stored as doubles beside the price fields.
        /// </summary>
        public double sv_p_profit { get; set; }
        /// <summary>
        /// Amount counterpart of sv_p_profit. How it is derived is not shown in this model.
        /// </summary>
        public double sv_p_profitamount { get; set; }
        /// <summary>
        /// 系统订单号
        /// </summary>
        public string sv_sys_ordernumber { get; set; }
        /// <summary>
        /// 创建时间
        /// </summary>
        public DateTime sv_creation_date { get; set; }
        /// <summary>
        /// 创建人
        /// </summary>
        public int sv_created_by { get; set; }
        /// <summary>
        /// 无商品订单ID
        /// </summary>
        public long sv_without_product_id { get; set; }
        /// <summary>
        /// 菜品做法金额（可以不用）
        /// </summary>
        public double sv_product_tasteprice { get; set; }
        /// <summary>
        /// 菜品做法列表
        /// </summary>
        public List<OrderProductTasteModel> ProductTasteList { get; set; }
        /// <summary>
        /// Typed as object so that it can carry either a serialized string or a parsed structure
        /// for the taste list. Callers must check what is actually in it before casting.
        /// </summary>
        public object ProductTasteJson { get; set; }
        /// <summary>
        /// 附加佣金渠道转换成Json的值
        /// </summary>
        public object CateringChargingJson { get; set; }
        /// <summary>
        /// 明细表的ID(11,0 null)
        /// </summary>
        public long sv_without_list_id { get; set; }
        /// <summary>
        /// 商品做法金额
        /// </summary>
        public double sv_taste_total_money { get; set; }
        /// <summary>
        /// 商品做法的自定义备注及做法ID值，格式如：{"customTasteRemark":"这是备注","tasteIds":[18,19,20,21]}
        /// </summary>
        public string sv_taste_money_detail { get; set; }
        /// <summary>
        /// 订单菜品ID（一个没有用的ID值）
        /// </summary>
        public long sv_order_list_id { get; set; }
        /// <summary>
        /// 菜品做法金额
        /// </summary>
        public double ProductTasteTotalMoney { get; set; }
        /// <summary>
        /// 附加佣金金额
        /// </summary>
        public double ProductChargingTotalMoney { get; set; }
        /// <summary>
        /// 打包金额
        /// </summary>
        public double ProductPackTotalMoney { get; set; }
        /// <summary>
        /// 规格价格
        /// </summary>
        public double ProductSpecTotalMoney { get; set; }
        /// <summary>
        /// 是否属于餐饮赠送虚拟的添加商品
        /// </summary>
        public bool WhetherAsCatering
        {
            // Plain auto-property. Its value only marks the line as a virtual gift item and does
            // not change any price here.
            get; set;
        }
        /// <summary>
        /// 菜品属于哪张厨房打印机
        /// </summary>
        public string KitchenPrinter { get; set; }
        //PC端基本菜品的添加商品信息

        /// <summary>
        /// 商品是否要打包
        /// </summary>
        public bool sv_is_packing { get; set; }
        /// <summary>
        /// 打包单价
        /// </summary>
        public double sv_packing_unitprice { get; set; }
        /// <summary>
        /// 是否赠送商品
        /// </summary>
        public bool sv_product_is_give { get; set; }
        /// <summary>
        /// 是否是套菜（是否是套菜商品）
        /// </summary>
        public bool sv_product_is_package { get; set; }
        /// <summary>
        /// 套菜商品父商品
        /// </summary>
        public bool sv_product_is_package_main { get; set; }
        /// <summary>
        /// 单品关联套菜ID
        /// </summary>
        public long sv_product_package_id { get; set; }
        /// <summary>
        /// 单品关联套菜名称
        /// </summary>
        public string sv_product_packageInfo_json { get; set; }
        /// <summary>
        /// 套菜商品列表
        /// </summary>
        public List<order_product> PackageProductList { get; set; }
        /// <summary>
        /// 商品赞总数
        /// </summary>
        public int sv_is_rouse { get; set; }
        /// <summary>
        /// 是否是本店商品
        /// </summary>
        public bool sv_is_cross_food { get; set; }
        //PC端基本菜品的添加商品信息 end
        /// <summary>
        /// 主账号ID
        /// </summary>
        public int sv_shop_user_id { get; set; }
        /// <summary>
        /// 购物车状态(0有效 1失效)
        /// </summary>
        public EnumShopCartProductState sv_shop_cart_state { get; set; }
        /// <summary>
        /// 商品金额
        /// </summary>
        public double sv_product_unitprice { get; set; }
        /// <summary>
        /// 购物车 商品金额 = 商品金额 + 规格金额 + 属性金额总和+做法金额
        /// </summary>
        public double sv_product_total_money { get; set; }
        /// <summary>
        /// 商品是否有效
        /// </summary>
        public bool sv_shop_cart_is_active { get; set; }
        /// <summary>
        /// 购物车操作的类型
        /// </summary>
        public EnumOperateShopCardProductType OperateType { get; set; }
        /// <summary>
        /// 菜品做法单价
        /// </summary>
        public double sv_taste_single_money { get; set; }
        /// <summary>
        /// 菜品原价
        /// </summary>
        public double sv_original_product_price { get; set; }
        /// <summary>
        /// 菜品类型 （菜品|计重|打折卡|产品卡|充值卡|次数卡|有效期卡）
        /// </summary>
        public int sv_order_product_data_type { get; set; }
        /// <summary>
        /// 打印状态（0未打印 1已打印）
        /// </summary>
        public int sv_product_print_status { get; set; }

        /// <summary>
        /// 退单类型
        /// </summary>
        public int sv_return_status { get; set; }

        /// <summary>
        /// 旧的菜品数量
        /// </summary> 
        public double sv_product_old_num { get; set; }

        /// <summary>
        /// 物理串码
        /// </summary>
        public string sv_iemi_no_used { get; set; }

        /// <summary>
        /// 菜品数量
        /// </summary>
        public double? product_num { get; set; } = 0d;

        /// <summary>
        /// 菜品加价等级
        /// </summary>
        public string sv_catering_grade { get; set; }
        /// <summary>
        /// 产品总计备份
        /// </summary>
        public double product_total_bak { get; set; }
        /// <summary>
        /// 是否计算数量
        /// </summary>
        public bool iscalculate { get; set; }
        /// <summary>
        /// Int code for a service fee type. The valid values are not defined in this file.
        /// </summary>
        public int sv_service_fee_type { get; set; }
    }
    /// <summary>
    /// A returned line. It reuses every order_product field and adds the quantities before and
    /// after the return. Because it inherits from order_product, it also inherits the taste-list
    /// setup from that constructor.
    /// </summary>
    public class order_product_withproduct_return_log : order_product
    {
        /// <summary>
        /// 0 是商品退货  1 是订单退货
        /// </summary>
        public int sv_o_type { get; set; }

        /// <summary>
        /// 退货数量
        /// </summary>
        public double product_num_log { get; set; }

        /// <summary>
        /// 退货前的数量
        /// </summary>
        public double product_num_before_log { get; set; }

        /// <summary>
        /// 商品退货单ID
        /// </summary>
        public long sv_without_product_return_log_id { get; set; }
        /// <summary>
        /// Chains to the base constructor, so ProductTasteList is already set when the return-log
        /// fields are filled.
        /// </summary>
        public order_product_withproduct_return_log()
             : base()
        {

        }

    }
    /// <summary>
    /// 菜品口味模型 用于data字段下面的list
    /// </summary>
    public class OrderProductTasteJsonModel
    {
        /// <summary>
        /// 菜品口味名称
        /// </summary>
        public string name { get; set; }

        /// <summary>
        /// 菜品口味金额
        /// </summary>
        public double price { get; set; }
    }

    /// <summary>
    /// 查询商品返回时用的模型
    /// </summary>
    public class FindOrderProductModel
    {
        ////记录系统的原价
        public double sv_p_originalprice { get; set; }

        /// <summary>
        /// 零售价
        /// </summary>
        public double sv_p_unitprice { get; set; }
        /// <summary>
        /// 移动售价价
        /// </summary>
        public double sv_move_p_unitprice { get; set; }

        /// <summary>
        /// 总库存
        /// </summary>
        public double sv_p_total_weight { get; set; }

        /// <summary>
        /// 售价方式(0计件 1计重)
        /// </summary>
        public EnumPricingMethod sv_pricing_method { get; set; }

        /// <summary>
        /// 单菜品的库存
        /// </summary>
        public double sv_p_storage { get; set; }

        /// <summary>
        /// 菜品类型ID
        /// </summary>
        public int producttype_id { get; set; }

        /// <summary>
        /// 菜品ID
        /// </summary>
        public int product_id { get; set; }
    }
    /// <summary>
    /// Header record of a dine-in or mobile order. It carries table, payment, delivery and total
    /// fields, and its line items are held in prlist.
    /// </summary>
    public class without_list
    {
        /// <summary>
        /// Property names without comments are kept exactly as they are, because they are bound by
        /// name to stored or serialized data.
        /// </summary>
        public int sv_without_list_id_offied { get; set; }
        public string wt_nober { get; set; }
        /// <summary>
        /// Held here as a string, while order_product.sv_order_list_id is a long. Convert between
        /// them explicitly.
        /// </summary>
        public string sv_order_list_id { get; set; }
        /// <summary>
        /// Store or user identifier, kept as a string.
        /// </summary>
        public string user_id { get; set; }
        public string wt_operator { get; set; }
        public DateTime wt_datetime { get; set; }
        /// <summary>
        /// Int state code with no listed values.
        /// </summary>
        public int wt_state { get; set; }

        /// <summary>
        /// 明细列表
        /// </summary>
        public List<order_product> prlist { get; set; }
        /// <summary>
        /// Member identifier, kept as a string.
        /// </summary>
        public string member_id { get; set; }
        /// <summary>
        /// 付款类型（美团/现金/微信） 0现金 1微信 2美团 3.银行卡
        /// </summary> 
        public int sv_payment { get; set; }
        /// <summary>
        /// 是否收银
        /// </summary> 
        public int sv_order_state { get; set; }


        /// <summary>
        /// 是否可用
        /// </summary> 
        public bool sv_is_active { get; set; }
        /// <summary>
        /// 创建人
        /// </summary> 
        public string sv_created_by { get; set; }
        /// <summary>
        /// 修改日期
        /// </summary> 
        public DateTime sv_modification_date { get; set; }
        /// <summary>
        /// 修改人
        /// </summary> 
        public string sv_modified_by { get; set; }
        /// <summary>
        /// 上报人员类型 是员工(0)还是老板(1)
        /// </summary> 
        public int sv_operator_type { get; set; }
        /// <summary>
        /// 备注
        /// </summary> 
        public string sv_remark { get; set; }

        /// <summary>
        /// 订单明细ID（自增从10开始）
        /// </summary> 
        public long sv_without_list_id { get; set; }

        /// <summary>
        /// 系统订单号（C+时间+4随机数）C201612011337302752
        /// </summary> 
        public string sv_sys_ordernumber { get; set; }

        /// <summary>
        /// 订单主单ID
        /// </summary> 
        public long sv_order_nober_id { get; set; }

        /// <summary>
        /// 台位ID
        /// </summary>   
        public long sv_table_id { get; set; }

        /// <summary>
        /// 菜品加价等级
        /// </summary> 
        public string sv_catering_grade { get; set; }
        /// <summary>
        /// 就餐人数
        /// </summary> 
        public int sv_person_num { get; set; }
        /// <summary>
        /// 收银类型(线下0,线上1)
        /// </summary> 
        public int sv_order_source { get; set; }

        /// <summary>
        /// 新加商品后台设置给前台值   用于控制新加商品是否允许关台
        /// </summary>
        public bool sv_table_is_together { get; set; }

        /// <summary>
        /// 新加商品打印后是否继续新加  此为前端值 非为数据库字段
        /// </summary>
        public bool ContinueToAddFood { get; set; }

        /// <summary>
        /// 预点菜付款类型（前台收款，微信支付，会员卡支付）
        /// </summary>
        public EnumWithOrderPaymentType sv_payment_type { get; set; }

        /// <summary>
        /// 移动端是否被接收（待接收，已接受，已拒绝，已取消）
        /// </summary>
        public EnumMobileOrderIsAccept sv_mobile_order_is_accept { get; set; }

        /// <summary>
        /// 收银订单类别
        /// </summary> 
        public int sv_order_data_type { get; set; }

        /// <summary>
        /// 移动订单是否该删除
        /// </summary> 
        public bool sv_shop_order_is_active { get; set; }

        /// <summary>
        /// 移动订单支付状态
        /// </summary> 
        public EnumShopPaymentStatus sv_shop_payment_status { get; set; }

        /// <summary>
        /// 商家ID
        /// </summary> 
        public int sv_shop_user_id { get; set; }

        /// <summary>
        /// 收货人ID
        /// </summary> 
        public int sv_receipt_id { get; set; }

        /// <summary>
        /// 移动端订单失败原因
        /// </summary> 
        public int sv_shop_order_failure { get; set; }

        /// <summary>
        /// 移动端送货方式
        /// </summary> 
        public int sv_shipping_methods { get; set; }

        /// <summary>
        /// 移动端送货状态
        /// </summary> 
        public int sv_delivery_status { get; set; }

        /// <summary>
        /// 会员折扣
        /// </summary> 
        public double sv_member_discount { get; set; }

        /// <summary>
        /// 订单折扣
        /// </summary> 
        public double sv_order_discount { get; set; }

        /// <summary>
        /// 优惠券ID
        /// </summary> 
        public int sv_coupon_id { get; set; }

        /// <summary>
        /// 订单产品数量
        /// </summary> 
        public double sv_product_num { get; set; }

        /// <summary>
        /// 订单应收金额
        /// </summary> 
        public double sv_order_receivable { get; set; }

        /// <summary>
        /// 订单实收金额
        /// </summary> 
        public double sv_order_actual_money { get; set; }

        /// <summary>
        /// 储值模型的储值卡卡号
        /// </summary> 
        public int sv_record_id { get; set; }

        /// <summary>
        /// 商品是否打印(0 未打印, 1 已打印)
        /// </summary>
        public int sv_order_print_status { get; set; }

        /// <summary>
        /// 点选购物车菜品json
        /// </summary>
        public string order_product_json_str { get; set; }

        /// <summary>
        /// 用于预点菜美团返回的店铺名称
        /// </summary>
        public string ThisShopName { get; set; }

        /// <summary>
        /// 用于预点菜美团返回的菜品list的json格式
        /// </summary>
        public string order_product_list_json { get; set; }

        /// <summary>
        /// 收货人名称
        /// </summary>
        public string sv_receipt_name { get; set; }

        /// <summary>
        /// 收货人手机号
        /// </summary>
        public string sv_receipt_phone { get; set; }

        /// <summary>
        /// 收货地址
        /// </summary>
        public string sv_receipt_address { get; set; }

        /// <summary>
        /// 配送时间
        /// </summary>
        public DateTime? sv_deliver_goods_time { get; set; }

        /// <summary>
        /// 确认收货时间
        /// </summary>
        public DateTime? sv_confirm_receipt_time { get; set; }

        /// <summary>
        /// [Computed]
        /// 区域名称
        /// </summary>
        public string sv_region_name { get; set; }

        /// <summary>
        /// [Computed]
        /// 台位名称
        /// </summary>
        public string sv_table_name { get; set; }

        /// <summary>
        /// 明细开台日期
        /// </summary>
        public DateTime? sv_table_opendate { get; set; }

        /// <summary>
        /// 是否预点模式
        /// </summary>
        public bool sv_isbeforehand { get; set; }

    }

    /// <summary>
    /// Order counts grouped by payment state. Although they are counts, they are typed as double.
    /// </summary>
    public class CateringWithoutListOrderCountModel
    {
        /// <summary>
        /// 待付款订单数
        /// </summary>
        public double PendingPaymentCount { get; set; }

        /// <summary>
        /// 已付款订单数
        /// </summary>
        public double PaidCount { get; set; }
    }

    /// <summary>
    /// Links a custom field to a record. The int and string ID types look swapped compared with
    /// their names, so keep them as declared to match the bound data.
    /// </summary>
    public class CustomFieldRelationModel
    {
        public int sv_relation_id { get; set; }
        public int sv_field_id { get; set; }
        public string sv_relation_int_id { get; set; }
        public int sv_relation_string_id { get; set; }
        public string sv_field_value { get; set; }
        public DateTime sv_creation_date { get; set; }
        public string sv_created_by { get; set; }
        public DateTime sv_modification_date { get; set; }
        public string sv_modified_by { get; set; }
        public bool sv_is_active { get; set; }
        public string sv_remark { get; set; }
    }


    /// <summary>
    /// 收银台口味信息
    /// </summary>
    public class CashierTasteInfoModel
    {
        /// <summary>
        /// ID
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// 口味做法名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 口味做法价格
        /// </summary>
        public double Price { get; set; }
        /// <summary>
        /// 口味做法所属类型：0加价项目，1口味做法
        /// </summary>
        public int sv_taste_data_type { get; set; }
    }

    /// <summary>
    /// 收银台区域台位信息
    /// </summary>
    public class CashierRegionTableInfoModel
    {
        /// <summary>
        /// 区域表
        /// </summary>
        public List<CateringRegionModel> CateringRegionList { get; set; }
        /// <summary>
        /// 台位表
        /// </summary>
        public List<CateringTableModel> CateringTablePageList { get; set; }
        /// <summary>
        /// 台位不同状态数量
        /// </summary>
        public CateringTableCountModel CateringTableCount { get; set; }
        /// <summary>
        /// 台位总数
        /// </summary>
        public int CateringTableTotal { get; set; }
    }

    /// <summary>
    /// 台位不同状态数量
    /// </summary>
    public class CateringTableCountModel
    {
        /// <summary>
        /// 空闲台位数量
        /// </summary>
        public int FreeStateCount { get; set; }

        /// <summary>
        /// 待清台位数量
        /// </summary> 
        public int WaitForStateCount { get; set; }

        /// <summary>
        /// 使用中台位数量
        /// </summary>
        public int InUseStateCount { get; set; }

        /// <summary>
        /// 台位总数量
        /// </summary> 
        public int CateringTableAllCount { get; set; }
        /// <summary>
        /// 预点台总数
        /// </summary>
        public int IsBeforeHandCount { get; set; }
        /// <summary>
        /// 待处理订单台总数
        /// </summary>
        public int WaitingOrderCount { get; set; }
    }

    /// <summary>
    /// Request to assign a printer to dishes, either one dish at a time or a whole category at
    /// once, depending on OperateType.
    /// </summary>
    public class RapidSetProcutModel
    {
        public string user_id { get; set; }
        public long sv_printer_id { get; set; }
        public List<RapidSetProcutCategoryModel> ProcutCategoryList { get; set; }
        /// <summary>
        /// 0单个菜品修改 1一类菜数据修改
        /// </summary>
        public int OperateType { get; set; }
    }
    /// <summary>
    /// A single category entry within a rapid printer assignment.
    /// </summary>
    public class RapidSetProcutCategoryModel
    {
        public long ProcutCategoryId { get; set; }
        public string user_id { get; set; }
        public long sv_printer_id { get; set; }
    }
    /// <summary>
    /// A dining area. without_list_count holds the number of orders attached to it.
    /// </summary>
    public class CateringRegionModel
    {
        public int sv_region_id { get; set; }
        public string sv_region_name { get; set; }
        public int without_list_count { get; set; }
        public bool sv_is_active { get; set; }
        public bool sv_enabled { get; set; }
        public DateTime sv_creation_date { get; set; }
        public int sv_created_by { get; set; }
        public DateTime sv_modification_date { get; set; }
        public int sv_modified_by { get; set; }
        public string sv_region_user_id { get; set; }
        public string sv_remark { get; set; }

    }
    /// <summary>
    /// A dining table. It carries merge links, usage state and the running total money.
    /// </summary>
    public class CateringTableModel
    {
        public int sv_table_id { get; set; }
        public string sv_table_name { get; set; }
        public double total_money { get; set; }
        public int sv_table_number { get; set; }
        public int without_list_count { get; set; }
        public int sv_table_sort { get; set; }
        public int sv_region_id { get; set; }
        public string sv_store_user_id { get; set; }
        public EnumTableUsingState sv_table_using_state { get; set; }
        public int sv_table_use_number { get; set; }
        public int sv_table_surplus_number { get; set; }
        public DateTime sv_table_begindate { get; set; }
        public bool sv_table_is_together { get; set; }
        public string sv_table_remark { get; set; }
        public bool sv_table_is_merge { get; set; }
        public int sv_table_merge_parentid { get; set; }
        public bool sv_table_merge_source { get; set; }
        public string sv_table_user_id { get; set; }
        public bool sv_is_active { get; set; }
        public bool sv_enabled { get; set; }
        public DateTime sv_creation_date { get; set; }
        public int sv_created_by { get; set; }
        public string sv_operation_user_id { get; set; }
        public string sv_table_use_user_id { get; set; }
        public DateTime sv_modification_date { get; set; }
        public int sv_modified_by { get; set; }

        /// <summary>
        /// 主账户下分号背景店铺名称
        /// </summary>
        public string sv_store_name { get; set; }

        /// <summary>
        /// 区域名称
        /// </summary>

        public string sv_region_name { get; set; }
        /// <summary>
        /// 是否批量添加台位（增加前端状态字段）
        /// </summary>
        public bool isBatchAddTable { get; set; }
        /// <summary>
        /// 批量添加数量
        /// </summary>
        public int sv_batch_add_number { get; set; }
        /// <summary>
        /// 开台日期
        /// </summary>
        public DateTime? sv_table_opendate { get; set; }
        /// <summary>
        /// 操作台位菜品时的原明细ID
        /// </summary>
        public long OperateWithoutListId
        {
            get;set;
        }
        /// <summary>
        /// 是否是点餐
        /// </summary>
        public bool orderDishes { get; set; }

        /// <summary>
        /// 是否是预点模式
        /// </summary>
        public bool sv_isbeforehand { get; set; }

        /// <summary>
        /// 台位服务费合集；json字符串保存；
        /// </summary>
        public string sv_service_fee_json { set; get; }
        /// <summary>
        /// Marked Computed, so this property is filled in for display and is not stored with the
        /// table row.
        /// </summary>
        [Computed]
        public without_list without_list { get; set; }
    }
    /// <summary>
    /// A taste or method option. sv_taste_type sets whether it applies to a whole menu, a category,
    /// one dish or packing.
    /// </summary>
    public class CateringTasteModel
    {
        public int sv_taste_id { get; set; }
        public string sv_taste_name { get; set; }
        public double sv_taste_price { get; set; }
        public int sv_taste_sort { get; set; }
        public string sv_taste_user_id { get; set; }
        public bool sv_is_active { get; set; }
        public DateTime? sv_creation_date { get; set; }
        public int sv_created_by { get; set; }
        public DateTime sv_modification_date { get; set; }
        public int sv_modified_by { get; set; }
        public bool sv_enabled { get; set; }
        public string sv_remark { get; set; }
        public bool sv_taste_for_all { get; set; }
        public EnumTasteRelationTypeModel sv_taste_type { get; set; }
    
    }
}
