using System;
using Selvania.Frame.Mvvm;

namespace Selvania.Model
{
    /// <summary>
    /// 外卖每个平台的配置数据
    /// </summary>
    public class TakeOutFoodConfigModel
    {
        /// <summary>
        /// 主键ID
        /// </summary>
        public int sv_config_id { get; set; }

        /// <summary>
        /// AppId
        /// </summary>
        public string sv_config_appid { get; set; }

        /// <summary>
        /// AppSecret
        /// </summary>
        public string sv_config_appsecret { get; set; }

        /// <summary>
        /// AppAuthToken
        /// </summary>
        public string sv_config_appauth_token { get; set; }

        /// <summary>
        /// 配置类型(0美团,1饿了么,2百度,3口碑)
        /// </summary>
        public EnumTakeOutFoodConfig sv_config_data_type { get; set; }

        /// <summary>
        /// 门店Id号
        /// </summary>
        public string user_id { get; set; }

        /// <summary>
        /// 创建时间
        /// </summary>
        public DateTime sv_creation_date { get; set; }

        /// <summary>
        /// 创建人
        /// </summary>
        public int sv_created_by { get; set; }

        /// <summary>
        /// 修改时间
        /// </summary>
        public DateTime? sv_modification_date { get; set; }

        /// <summary>
        /// 修改人
        /// </summary>
        public int sv_modified_by { get; set; }
  
        /// <summary>
        /// 是否可用
        /// </summary>
        public bool sv_enabled { get; set; }

        /// <summary>
        /// A second boolean flag next to sv_enabled. Both are kept.
        /// </summary>
        public bool sv_is_active { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string sv_remark { get; set; }

        /// <summary>
        /// 美团ePoid号
        /// </summary>
        public string sv_config_epoi_id { get; set; }
        /// <summary>
        /// 美团门店名称
        /// </summary>
        public string sv_meituan_shop_name { get; set; }

        /// <summary>
        /// 美团请求后返回的pos_id
        /// </summary>
        public string meituan_pos_id { get; set; }

        /// <summary>
        /// 饿了么回调授权的state值用于授权后回调值对应保存的授权门店
        /// </summary>
        public string eleme_callback_state{ get; set; }
        /// <summary>
        /// 当前授权的饿了么门店ID
        /// </summary>
        public long eleme_shop_id { get; set; }

        /// <summary>
        /// 饿了么，适用sv_config_appsecre，这个为加密串
        /// </summary>
        public string sv_config_key { get; set; }
        /// <summary>
        /// 饿了么刷新tokn值
        /// </summary>
        public string eleme_refresh_token { get; set; }
    }


    /// <summary>
    ///美团所有配置
    /// </summary>
    public class MeiTuanTokenCallbackModel
    {
        /// <summary>
        /// 美团平台下发的屏蔽 通知页面用户进行授权
        /// </summary>
        public string appAuthToken { get; set; }

        /// <summary>
        /// 	生产为 1 测试环境为 0 
        /// </summary>
        public int businessId { get; set; }

        /// <summary>
        /// 门店Id
        /// </summary> 
        public string ePoiId { get; set; }

        /// <summary>
        /// 13位时间戳 	当前时间戳（只用于快速判断是否和 服务器端时间差距过大）
        /// </summary>
        public string timestamp { get; set; }
    }
}
