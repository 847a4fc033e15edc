using System.Collections.Generic;

namespace Selvania.Model
{
    /// <summary>
    /// 美团 - 返回结果（外卖）
    /// </summary>
    public class MeiTuanAPIResultModel
    {
        /// <summary>
        /// 正确时返回的数据
        /// </summary>
        public object data { get; set; }
        /// <summary>
        /// 错误时返回的数据
        /// </summary>
        public MeiTuanErrorResultModel error { get; set; }
    }
    /// <summary>
    /// 美团错误返回信息
    /// </summary>
    public class MeiTuanErrorResultModel
    {
        /// <summary>
        /// 异常码
        /// </summary>
        public string code { get; set; }
        /// <summary>
        /// code的类型
        /// </summary>
        public string error_type { get; set; }
        /// <summary>
        /// 提示文案
        /// </summary>
        public string message { get; set; }
    }
    /// <summary>
    /// 美团订单配置
    /// </summary>
    public class MeiTuanOrderResultConfigModel
    {
        /// <summary>
        /// 订单的开发者ID
        /// </summary>
        public int developerId { get; set; }
        /// <summary>
        /// 商家ID
        /// </summary>
        public string ePoiId { get; set; }
        /// <summary>
        /// 签名, 用于校验push的合法性, 具体签名方法请参考鉴权文档
        /// </summary>
        public string sign { get; set; }
        /// <summary>
        /// 推送的url 
        /// </summary>
        public string order { get; set; }
        /// <summary>
        /// 骑手信息
        /// </summary>
        public string shippingStatus { get; set; }
        /// <summary>
        /// 取消订单的Url
        /// </summary>
        public string orderCancel { get; set; }
        /// <summary>
        /// 退款订单的Url
        /// </summary>
        public string orderRefund { get; set; }
    }
    /// <summary>
    /// 美团订单详情模型
    /// </summary>
    public class MeiTuanOrderInfoModel 
    {
        /// <summary>
        /// 外卖订单id
        /// </summary>
        public long orderId { get; set; }
        /// <summary>
        /// 订单每日展示id
        /// </summary>
        public long orderIdView { get; set; }
        /// <summary>
        /// 	用户对于配送的备注和说明
        /// </summary>
        public string caution { get; set; }
        /// <summary>
        /// 饭店所属城市的id
        /// </summary>
        public long cityId { get; set; }
        /// <summary>
        /// 下单时间，13位毫秒级时间戳
        /// </summary>
        public long ctime { get; set; }
        /// <summary>
        /// 更新时间，13位毫秒级时间戳
        /// </summary>
        public long utime { get; set; }
        /// <summary>
        /// 	单日流水号,每天从1开始计数
        /// </summary>
        public string daySeq { get; set; }
        /// <summary>
        /// 订单预计送达时间（13位毫秒时间戳，如1420883541606, 转为Date为2015-01-10 12:12:21. 606）
        /// </summary>
        public long deliveryTime { get; set; }
        /// <summary>
        /// 饭店id,以京东sku规则编码
        /// </summary>
        public string ePoiId { get; set; }
        /// <summary>
        /// 订单是否已开发票
        /// </summary>
        public int hasInvoiced { get; set; }
        /// <summary>
        /// 发票抬头（若hasInvoiced为false 则值为空）
        /// </summary>
        public string invoiceTitle { get; set; }
        /// <summary>
        /// 是否已经预约骑手
        /// </summary>
        public string isFavorites { get; set; }
        /// <summary>
        /// 是否是饭店的第一个订单
        /// </summary>
        public bool isPoiFirstOrder { get; set; }
        /// <summary>
        /// 是否是第三方配送，
        /// </summary>
        public int isThirdShipping { get; set; }
        /// <summary>
        /// 买家地址（纬度）
        /// </summary>
        public double latitude { get; set; }
        /// <summary>
        /// 买家地址（经度）
        /// </summary>
        public double longitude { get; set; }
        /// <summary>
        /// 	配送服务代码,4：美团专送，5：快消送，9：医药送，40：自行配送
        /// </summary>
        public int logisticsCode { get; set; }
        /// <summary>
        /// 原始总价
        /// </summary>
        public double originalPrice { get; set; }
        /// <summary>
        /// 支付方式（枚举值见订单支付方式）
        /// </summary>
        public int payType { get; set; }
        /// <summary>
        /// 门店地址
        /// </summary>
        public string poiAddress { get; set; }
        /// <summary>
        /// 门店名称
        /// </summary>
        public string poiName { get; set; }
        /// <summary>
        /// 门店电话
        /// </summary>
        public string poiPhone { get; set; }
        /// <summary>
        /// 配送地址
        /// </summary>
        public string recipientAddress { get; set; }
        /// <summary>
        /// 收货人姓名
        /// </summary>
        public string recipientName { get; set; }
        /// <summary>
        /// 收货人手机，送货上门电话，加密后的手机，使用loanData+解密
        /// </summary>
        public string recipientPhone { get; set; }
        /// <summary>
        /// 骑手电话，lodaData中，对推送的密文进行解密，得到骑手手机号
        /// </summary>
        public string shipperPhone { get; set; }
        /// <summary>
        /// 配送费用
        /// </summary>
        public double shippingFee { get; set; }
        /// <summary>
        /// 状态 （具体的状态看美团外卖错误码明细）
        /// </summary>
        public int status { get; set; }
        /// <summary>
        /// 最终总价
        /// </summary>
        public double total { get; set; }
        /// <summary>
        /// 商品列表
        /// </summary>
        public List<MeiTuanOrderProductModel> orderProductList { get; set; }
        /// <summary>
        /// 菜品分类Json字符串
        /// </summary>
        public string detail { get; set; }
        /// <summary>
        /// 派送状态
        /// </summary>
        public int logisticsStatus { get; set; }

        /// <summary>
        /// Identifies the store that owns this platform order, kept as a string.
        /// </summary>
        public string user_id { get; set; }

        /// <summary>
        /// 额外费用列表
        /// </summary>
        public string extras { get; set; }

        /// <summary>
        /// Raw text of the reduced-fee information, kept as it arrives.
        /// </summary>
        public string reduce_fee_info { get; set; }
        /// <summary>
        /// 额外费用列表模型用于解析extras
        /// </summary>
        public List<MeiTuanOrderExtras> Extraslist { get; set; }
        /// <summary>
        /// 退款描述
        /// </summary>
        public string refund_description { get; set; }
    }

    /// <summary>
    /// 美团订单详情模型(商品集合)
    /// </summary>
    public class MeiTuanOrderProductModel
    {
        /// <summary>
        /// 订单里商品的商品id
        /// </summary>
        public int product_id { get; set; }
        /// <summary>
        /// APP方菜品ID
        /// </summary>
        public string app_food_code { get; set; }
        /// <summary>
        /// 包装盒, 你配置的菜品是带包装费的菜品，下单里会体现包装费数量
        /// </summary>
        public int box_num { get; set; }
        /// <summary>
        /// 包装盒费用
        /// </summary>
        public double box_price { get; set; }
        /// <summary>
        /// 菜品名称
        /// </summary>
        public string food_name { get; set; }
        /// <summary>
        /// 菜品原价
        /// </summary>
        public double price { get; set; }
        /// <summary>
        /// SKU ID
        /// </summary>
        public string sku_id { get; set; }
        /// <summary>
        /// 菜品数量
        /// </summary>
        public double quantity { get; set; }
        /// <summary>
        /// 菜品单位
        /// </summary>
        public string unit { get; set; }
        /// <summary>
        /// 	菜品折扣后的价格e
        /// </summary>
        public double food_discount { get; set; }
        /// <summary>
        /// 规格（多规格菜品的规格信息）
        /// </summary>
        public string food_property { get; set; }
        /// <summary>
        /// 商品在购物车的唯一ID（同一种菜品在用户的多个订单，对应的唯一ID是不同的）
        /// </summary>
        public int cart_id { get; set; }
    }

    /// <summary>
    /// 美团菜品信息
    /// </summary>
    public class MeiTuanFoodInfoModel
    {
        /// <summary>
        /// 美团侧包装盒属性 POI维度
        /// </summary>
        public int boxNum { get; set; }
        /// <summary>
        /// 美团侧单菜品包装盒属性
        /// </summary>
        public int boxPrice { get; set; }
        /// <summary>
        /// 菜品分类名
        /// </summary>
        public string categoryName { get; set; }
        /// <summary>
        /// 菜品描述
        /// </summary>
        public string description { get; set; }
        /// <summary>
        /// 美团菜品ID
        /// </summary>
        public int dishId { get; set; }
        /// <summary>
        /// 菜品名
        /// </summary>
        public string dishName { get; set; }
        /// <summary>
        /// 美团SKU ID
        /// </summary>
        public int dishSkuId { get; set; }
        /// <summary>
        /// ERP菜品ID列表
        /// </summary>
        public List<string> eDishCode { get; set; }
        /// <summary>
        /// ERP菜品规格
        /// </summary>
        public List<string> eDishSkuCode { get; set; }
        /// <summary>
        /// 0，售卖中；1，未售卖，2，售罄
        /// </summary>
        public int isSoldOut { get; set; }
        /// <summary>
        /// 菜品最小起售数量
        /// </summary>
        public int minOrderCount { get; set; }
        /// <summary>
        /// 菜品图片url
        /// </summary>
        public string picture { get; set; }
        /// <summary>
        /// 菜品价格
        /// </summary>
        public double price { get; set; }
        /// <summary>
        /// 菜品规格
        /// </summary>
        public string spec { get; set; }
        /// <summary>
        /// 库存
        /// </summary>
        public int stock { get; set; }
        /// <summary>
        /// 菜品价格单元
        /// </summary>
        public string unit { get; set; }
    }

    /// <summary>
    /// POS菜品数据结果类（美团菜品数据源配置）
    /// </summary>
    public class LanralorResultFoodModel
    {
        /// <summary>
        /// 美团包装盒属性 POI维度
        /// </summary>
        public int boxNum { get; set; }
        /// <summary>
        /// Private auto-property with no public accessor. It is not read or written anywhere in
        /// this class.
        /// </summary>
        private List<ProductImages> _images_list { get; set; }

        /// <summary>
        /// 美团侧单菜品包装盒属性
        /// </summary>
        public int boxPrice { get; set; }
        /// <summary>
        /// These four fields have no comments of their own. They mirror the matching fields of
        /// MeiTuanSubmitFoodModel.
        /// </summary>
        public string categoryName { get; set; }
        public string description { get; set; }
        public string dishName { get; set; }
        /// <summary>
        /// Held here as a single string, while MeiTuanFoodInfoModel.eDishCode is a list of strings.
        /// </summary>
        public string eDishCode { get; set; }
        /// <summary>
        /// eCode
        /// </summary>
        public string epoiId { get; set; }
        /// <summary>
        /// 0，售卖中；1，未售卖，2，售罄
        /// </summary>
        public int isSoldOut { get; set; }
        /// <summary>
        /// 最小起送份数
        /// </summary>
        public int minOrderCount { get; set; }
        /// <summary>
        /// 菜品价格
        /// </summary>
        public int price { get; set; }
        /// <summary>
        /// 菜品排序
        /// </summary>
        public int sequence { get; set; }
        /// <summary>
        /// 菜品价格单位
        /// </summary>
        public string unit { get; set; }
        /// <summary>
        /// 图片
        /// </summary>
        public string sv_p_images { get; set; }
    }
    /// <summary>
    /// 编辑美团菜品信息API参数实体类
    /// </summary>
    public class MeiTuanSubmitFoodModel
    {
        /// <summary>
        /// 美团侧包装盒属性 POI维度
        /// </summary>
        public int boxNum { get; set; }
        /// <summary>
        /// 美团侧单菜品包装盒属性
        /// </summary>
        public int boxPrice { get; set; }
        /// <summary>
        /// 菜品所属分类名，有则创建，没有则拉取美团侧分类
        /// </summary>
        public string categoryName { get; set; }
        /// <summary>
        /// 菜品描述
        /// </summary>
        public string description { get; set; }
        /// <summary>
        /// 	菜品名称，带规格的菜，SKU名展示为 “菜品名称 + 规格名称”，为了保证展示效果，菜品名称不要过长
        /// </summary>
        public string dishName { get; set; }
        /// <summary>
        /// ERP菜品ID
        /// </summary>
        public string eDishCode { get; set; }
        /// <summary>
        /// ePOIId
        /// </summary>
        public string epoiId { get; set; }
        /// <summary>
        /// 菜品状态，为1时，表示售卖；为2时，表示不售卖；为0时，注释掉
        /// </summary>
        public int isSoldOut { get; set; }
        /// <summary>
        /// 菜品最小起送数量
        /// </summary>
        public int minOrderCount { get; set; }
        /// <summary>
        /// 菜品图片Url前部（scm服务端会进行判断，将大图和小图分别填充到指定栏位）
        /// </summary>
        public string picture { get; set; }
        /// <summary>
        /// 菜品价格
        /// </summary>
        public int price { get; set; }
        /// <summary>
        /// 菜品排序
        /// </summary>
        public int sequence { get; set; }
        /// <summary>
        /// 菜品价格单位
        /// </summary>
        public string unit { get; set; }
        /// <summary>
        /// 菜品规格SKU列表
        /// </summary>
        public string skus { get; set; }
    }

    /// <summary>
    /// 美团配送状态接口
    /// </summary>
    public class MeiTuanShippingStatusModel
    {
        /// <summary>
        /// 骑手手机号
        /// </summary>
        public string dispatcherMobile { get; set; }
        /// <summary>
        /// 骑手姓名
        /// </summary>
        public string dispatcherName { get; set; }
        /// <summary>
        /// [必填]外卖订单id
        /// </summary>
        public long orderId { get; set; }
        /// <summary>
        /// [必填]配送状态 20：骑手接单 30：骑手到店 40：配送中 50：已送达 -1：未知
        /// </summary>
        public int shippingStatus { get; set; }
        /// <summary>
        /// [必填]13位毫秒级时间戳
        /// </summary>
        public long time { get; set; }
    }
    /// <summary>
    /// 美团方法 cancelOrder的参数类
    /// </summary>
    public class MeiTuanOrderCancelModel
    {
        /// <summary>
        /// 操作的外卖订单的ID
        /// </summary>
        public long orderId { get; set; }
        /// <summary>
        /// 取消原因
        /// </summary>
        public string reason { get; set; }
        /// <summary>
        /// 取消说明码 1123 餐厅订单太多超出打包能力，无法出餐1124 骑手原因，配送超时等 1125 配送范围不合理，超出配送距离 1126 缺少餐具、纸巾套 1127 用户取消/电话联系不上 1128 变更订单 1129 商家发起申请，大评价拒单 1130 未联系到用户 1131 食材原料短缺或用完 1132 食材原料变质或有问题 1133 超出配送范围 1134 餐厅打烊/未营业 1135 人工操作失误 1136 商品售空 1137 库存不足 1138 餐厅订单太多超出打包能力，无法出餐 1139 联系不上用户，无法配送 1140 商家太忙，暂时无法接收订单 1141 信息填写错误，商品和价格不符（包括订单打印的时候丢菜，客户发现后申请） 1993 已经接单30s
        /// </summary>
        public string reasonCode { get; set; }
    }


    /// <summary>
    /// 餐饮美团菜品翻译code配置,appid为门店In_Poi_Id
    /// </summary>
    public class MeiTuanFoodDishMappingModel
    {
        /// <summary>
        /// 开发者授权token
        /// </summary>
        public string appAuthToken { get; set; }
        /// <summary>
        /// 编码
        /// </summary>
        public string charset { get; set; }
        /// <summary>
        /// 时间戳
        /// </summary>
        public long timestamp { get; set; }
        /// <summary>
        /// 签名
        /// </summary>
        public string sign { get; set; }
        /// <summary>
        /// 门店ID
        /// </summary>
        public string ePoiId { get; set; }
        /// <summary>
        /// [dishMappings]美团外卖与ERP菜品、SKU编码对照关系
        /// </summary>
        public List<FoodDishMappingsModel> dishMappings { get; set; }
    }

    /// <summary>
    /// Links one platform dish ID to an ERP dish code, together with its SKU mapping.
    /// </summary>
    public class FoodDishMappingsModel
    {
        /// <summary>
        /// [必填]美团菜品编码
        /// </summary>
        public long dishId { get; set; }
        /// <summary>
        /// [必填]ERP系统的菜品编码
        /// </summary>
        public string eDishCode { get; set; }
        /// <summary>
        ///美团外卖与 ERP 规格 SKU 的编码关系 
        /// </summary>
        public MeiTuanWaiMaiDishSkuMappingsModel waiMaiDishSkuMappings { get; set; }
    }

    /// <summary>
    /// Links a platform SKU to an ERP SKU. The value -1 is used when the dish has no specification.
    /// </summary>
    public class MeiTuanWaiMaiDishSkuMappingsModel
    {
        /// <summary>
        /// [必填]客户系统 SKU 编码。如果没有规格信息，值：-1
        /// </summary> 
        public string eDishSkuCode { get; set; }
        /// <summary>
        /// [必填]美团外卖 SKU 编码（SKU编码生成规则建议：菜品编码+规格编码，确保唯一性）
        /// </summary>
        public string dishSkuId { get; set; }
    }

    /// <summary>
    /// 退款订单配置
    /// </summary>
    public class MeiTuanOrderRefundModel
    {
        /// <summary>
        /// 订单退款时的消息类型
        /// </summary>
        public EnumNotifyType notifyType { get; set; }
        /// <summary>
        /// 订单ID
        /// </summary>
        public long orderId { get; set; }
        /// <summary>
        /// 退款理由
        /// </summary>
        public string reason { get; set; }
    }

    /// <summary>
    /// 额外费用模型
    /// </summary>
    public class MeiTuanOrderExtras
    {
        /// <summary>
        /// 美团平台补贴-速食类额外的费用结构
        /// </summary>
        public double mt_charge { get; set; }
        /// <summary>
        /// 商家补贴
        /// </summary>
        public double poi_charge { get; set; }
        /// <summary>
        /// 美团等平台优惠（速食类），会在订单中减去的费用
        /// </summary>
        public double reduce_fee { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string remark { get; set; }
        /// <summary>
        /// 类型：合单订单0，我点了(打包盒)费1(订单中的价格明细用此费用打印) ， 商家承担配送费用20（不用）
        /// </summary>
        public int type { get; set; }
    }
}
