using System;
using Selvania.Frame.Mvvm;

namespace Selvania.Model
{
    /// <summary>
    /// 订单菜品做法明细
    /// </summary>
    public class OrderProductTasteModel
    {
         
        /// <summary>
        /// 添加菜品口味类型 判断PC下手机下单使用 0 pc端新加服务费类型做法 1手机端新加
        /// </summary>
        public int new_cateringtaste { get; set; }
        /// <summary>
        /// 订单产品ID（[sv_order_product](sv_without_product).[id]）
        /// </summary> 
        public object sv_order_product_id { get; set; }
        /// <summary>
        /// 做法ID（[sv_taste].[sv_taste_id]）
        /// </summary> 
        public int sv_taste_id { get; set; }
        /// <summary>
        /// 做法名称
        /// </summary> 
        public string sv_taste_data_name { get; set; }
        /// <summary>
        /// 做法金额（加项必须大于0）
        /// </summary> 
        public double sv_taste_price { get; set; }
        /// <summary>
        /// 创建时间
        /// </summary> 
        public DateTime sv_creation_date { get; set; }
        /// <summary>
        /// 创建人
        /// </summary> 
        public int sv_created_by { get; set; }
        /// <summary>
        /// 是否可用
        /// </summary> 
        public bool sv_is_active { get; set; }
        /// <summary>
        /// 商品ID
        /// </summary> 
        public int product_id { get; set; }
        /// <summary>
        /// 商品做法ID（主桌做法为NULL）
        /// </summary> 
        public object sv_product_taste_id { get; set; }
        /// <summary>
        /// 做法所属类型 0加价项目，1菜品做法
        /// </summary> 
        public int sv_taste_data_type { get; set; }
        /// <summary>
        /// 无商品订单ID
        /// </summary> 
        public object sv_without_product_id { get; set; }

        /// <summary>
        /// Identifies where this taste line came from: a PC order, a temporary PC order, a mobile
        /// cart or a mobile order.
        /// </summary>
        public EnumOrderDataTypeModel sv_order_data_type { get; set; }

        /// <summary>
        /// Nullable, so a taste line that has never been modified carries no date.
        /// </summary>
        public DateTime? sv_modification_date { get; set; }
        public int sv_modified_by { get; set; }
        public bool sv_enabled { get; set; }
    }

    /// <summary>
    /// The values 0 to 3 are stored as ints. Do not renumber them.
    /// </summary>
    public enum EnumOrderDataTypeModel
    {
            /// <summary>
            /// A temporary PC order is kept distinct from a final PC order.
            /// </summary>
            PcOrder = 0, PcOrderTemp = 1, MobileShopCart = 2, MobileOrder = 3,
    }
}
