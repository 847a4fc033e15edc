/*
 * Declares the record types for the database layer, all deriving from DBModelBase except
 * sqlite_sequence, which maps SQLite's own sequence table. Most are plain property bags. Several
 * pair a stored text column with a typed companion (OrdersJson/Orders, CategoryIdStr/CategoryIds,
 * TemplatesJson/Templates, LogsJson/Logs, PermissionJson/Permission), and these classes do not
 * fill the companion from the text. Logic lives in four places: EveryDaySerialNumber builds a
 * padded serial string, Shop joins its address parts, UserConfig parses its member JSON columns on
 * read through ParseJson unless a list was assigned, and UserModuleConfigOnline turns its Value
 * text into an upload detail model via ParseValue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Selvania.Frame.Mvvm;
using Selvania.Model.BaseModel;

namespace Selvania.Model
{
    /// <summary>
    /// 下载记录
    /// </summary>
    public class DownloadRecord : DBModelBase
    {
        public string Url { get; set; }
        public string Name { get; set; }
        public string FilePath { get; set; }
        /// <summary>
        /// 下载进度
        /// </summary>
        public double Schedule { get; set; }
        public long Size { get; set; }
        public int Status { get; set; }
        public string Hash { get; set; }
    }

    /// <summary>
    /// 员工
    /// </summary>
    public class Employee : DBModelBase
    {
        public string Name { get; set; }
        public DateTime? Birthday { get; set; }
        public string IdCard { get; set; }
        public string Avatar { get; set; }
        public string QQ { get; set; }
        public string Phone { get; set; }
        public string Address { get; set; }
        public string Education { get; set; }
        public double BasePay { get; set; }
        public DateTime? LeaveDate { get; set; }
        public DateTime? EntryDate { get; set; }
        /// <summary>
        /// 是否在职
        /// </summary>
        public bool IsAtWorke { get; set; }
        public string EmployeeNo { get; set; }
        public string CardNo { get; set; }
        public DateTime Adddate { get; set; }
        public int? AddPeople { get; set; }
        public int? PositionId { get; set; }
        public int Branch { get; set; }
        public string BranchName { get; set; }
        public string BranchID { get; set; }
        public int Age { get; set; }
        public int? GroupId { get; set; }
        public string GroupName { get; set; }
        public string GroupPrivilegeJson { get; set; }
    }

    /// <summary>
    /// 错误日志
    /// </summary>
    public class ErrorLog : DBModelBase
    {
        public string Title { get; set; }
        public string Msg { get; set; }
        public int HashCode { get; set; }
        public int Type { get; set; }
        public bool IsUpload { get; set; }
        public int Status { get; set; }
        public string Version { get; set; }
    }

    /// <summary>
    /// 每日流水号
    /// </summary>
    public class EveryDaySerialNumber : DBModelBase
    {
        /// <summary>
        /// Raw counter that BuildSerialNumber formats; this class never advances it.
        /// </summary>
        public int Number { get; set; }
        /// <summary>
        /// 流水号所属的日（DateTime.Day）
        /// </summary>
        public int Day { get; set; }
        /// <summary>
        /// 填充字符
        /// </summary>
        public string PaddingChar { get; set; }
        public int MinLength { get; set; }
        public int MaxLength { get; set; }
        /// <summary>
        /// 前缀
        /// </summary>
        public string Prefix { get; set; }

        /// <summary>
        /// 生成流水号：前缀 + 用填充字符左补到最小长度的序号
        /// </summary>
        public string BuildSerialNumber()
        {
            // Starts from the plain decimal text of Number, so 42 becomes "42".
            var number = this.Number.ToString();
            // A null or empty PaddingChar falls back to '0'; for a longer string only the first
            // character is used, so "*#" pads with '*'.
            var padding = string.IsNullOrEmpty(this.PaddingChar) ? '0' : this.PaddingChar[0];
            // A MinLength of zero or less skips padding; PadLeft never shortens, so Number 12345
            // with MinLength 3 stays "12345".
            if (this.MinLength > 0)
                number = number.PadLeft(this.MinLength, padding);
            // A null Prefix adds nothing. Traced: Number 42, PaddingChar null, MinLength 5 and
            // Prefix "D" go "42" → "00042" → "D00042".
            return (this.Prefix ?? string.Empty) + number;
        }
    }

    /// <summary>
    /// 文件缓存
    /// </summary>
    public class FileCache : DBModelBase
    {
        public string Code { get; set; }
        public string Text { get; set; }
        public byte[] Bytes { get; set; }
        public DateTime ExpireDate { get; set; }
        public int DataType { get; set; }
    }

    /// <summary>
    /// 快捷键
    /// </summary>
    public class HotKey : DBModelBase
    {
        public string Name { get; set; }
        public string Key { get; set; }
        public string ModifierKeys { get; set; }
        public int Sort { get; set; }
    }

    /// <summary>
    /// 待上传的离线请求
    /// </summary>
    public class HttpQueue : DBModelBase
    {
        public string Method { get; set; }
        public string ParamsJson { get; set; }
    }

    /// <summary>
    /// 登录历史
    /// </summary>
    public class LoginHistory : DBModelBase
    {
        public string Account { get; set; }
        public string Password { get; set; }
        public bool IsSave { get; set; }
        public bool IsAuto { get; set; }
        public string PasswordOfLockScreen { get; set; }
        public DateTime LastLoginTime { get; set; }
        public string Md5Password { get; set; }
    }

    /// <summary>
    /// 订单通知记录
    /// </summary>
    public class OrderNoticeRecord : DBModelBase
    {
        /// <summary>
        /// OrdersJson and the Orders list are separate properties; this class does not fill either
        /// one from the other.
        /// </summary>
        public string OrdersJson { get; set; }
        /// <summary>
        /// 由 OrdersJson 反序列化
        /// </summary>
        public List<SettleOfOrder> Orders { get; set; } = new List<SettleOfOrder>();
    }

    /// <summary>
    /// 打印机与商品分类的关联
    /// </summary>
    public class PrinterAssociation : DBModelBase
    {
        public long PrinterId { get; set; }
        /// <summary>
        /// 分类Id，逗号分隔
        /// </summary>
        public string CategoryIdStr { get; set; }
        /// <summary>
        /// Starts empty so readers need no null check; CategoryIdStr holds the comma-separated
        /// text, and this class does not keep the two in step.
        /// </summary>
        public List<long> CategoryIds { get; set; } = new List<long>();
    }

    /// <summary>
    /// 打印机配置
    /// </summary>
    public class PrinterConfig : DBModelBase
    {
        public int Type { get; set; }
        public int Mode { get; set; }
        public string Name { get; set; }
        public string PrinterIp { get; set; }
        public int Port { get; set; }
        public string TemplatesJson { get; set; }
        public List<PrintTemplateInfo> Templates { get; set; } = new List<PrintTemplateInfo>();
    }

    /// <summary>
    /// 打印记录
    /// </summary>
    public class PrintRecord : DBModelBase
    {
        public string Code { get; set; }
        public string Name { get; set; }
        public string PrintData { get; set; }
        public int DataType { get; set; }
        public int PrintMode { get; set; }
        public int PrinterType { get; set; }
        public int Copies { get; set; }
        public int Success { get; set; }
        public int Error { get; set; }
        public int PrintId { get; set; }
        public string PrinterIp { get; set; }
        public string PrinterPort { get; set; }
        /// <summary>
        /// 打印机名称（显示用）
        /// </summary>
        public string PrintName { get; set; }
    }

    /// <summary>
    /// 打印模板
    /// </summary>
    public class PrintTemplate : DBModelBase
    {
        public string Code { get; set; }
        public string Name { get; set; }
        public string Template { get; set; }
        public int PrintMode { get; set; }
        public string Version { get; set; }
    }

    /// <summary>
    /// 商品
    /// </summary>
    public class Product : DBModelBase
    {
        public string Name { get; set; }
        public string NameOfUnit { get; set; }
        public string ProductNo { get; set; }
        public string BarCode { get; set; }
        public string MnemonicCode { get; set; }
        public string Images { get; set; }
        public double UnitPriceOfOriginal { get; set; }
        public double PurchasePrice { get; set; }
        public double DeliveryPrice { get; set; }
        /// <summary>
        /// 打包费
        /// </summary>
        public double UnitPriceOfPack { get; set; }
        public int ProductType { get; set; }
        public double? UnitPriceOfMinimum { get; set; }
        public double? DiscountOfMinimum { get; set; }
        public double? UnitPriceOfMember { get; set; }
        public int CategoryType { get; set; }
        public double? ProductIntegral { get; set; }
        public int PricingMethod { get; set; }
        public long CategoryIdOfFirst { get; set; }
        public string CategoryNameOfFirst { get; set; }
        public long CategoryIdOfSecond { get; set; }
        public string CategoryNameOfSecond { get; set; }
        public double TotalWeightOfStock { get; set; }
        public double QuantityOfStock { get; set; }
        /// <summary>
        /// 是否沽清
        /// </summary>
        public bool IsMinqing { get; set; }
        public double QuantityOfMinqing { get; set; }
        public double TotalQuantityOfMinqing { get; set; }
        public string Specs { get; set; }
        public string PackageGroupJson { get; set; }
        public string PackageProductsJson { get; set; }
        public long PrinterId { get; set; }
        public string PrinterIp { get; set; }
        public string PrinterPort { get; set; }
        /// <summary>
        /// 是否可选规格
        /// </summary>
        public bool CanChooseSpec { get; set; }
    }

    /// <summary>
    /// 商品多条码
    /// </summary>
    public class ProductBarCode : DBModelBase
    {
        public long ProductId { get; set; }
        public string BarCode { get; set; }
    }

    /// <summary>
    /// 商品分类
    /// </summary>
    public class ProductCategory : DBModelBase
    {
        public string Name { get; set; }
        public int TypeId { get; set; }
        public string TypeName { get; set; }
        public int ParentId { get; set; }
        public int Sort { get; set; }
    }

    /// <summary>
    /// 区域
    /// </summary>
    public class Region : DBModelBase
    {
        public string Name { get; set; }
    }

    /// <summary>
    /// 店员（收银员）
    /// </summary>
    public class Salesclerk : DBModelBase
    {
        public string Account { get; set; }
        public string Name { get; set; }
        public string PermissionJson { get; set; }
        /// <summary>
        /// 权限：登录未带店员权限时（店主）保持默认的全部权限
        /// </summary>
        public Permission Permission { get; set; } = Permission.GrantAll();
    }

    /// <summary>
    /// 流水号
    /// </summary>
    public class SerialNumber : DBModelBase
    {
        public long Number { get; set; }
    }

    /// <summary>
    /// 店铺
    /// </summary>
    public class Shop : DBModelBase
    {
        public string Name { get; set; }
        public string Phone { get; set; }
        public string Province { get; set; }
        public string City { get; set; }
        public string District { get; set; }
        public string DetailAddress { get; set; }
        public string Avatar { get; set; }
        public string Logo { get; set; }
        public string IndustryName { get; set; }
        public string IndustryCall { get; set; }
        public string Email { get; set; }
        public int VersionId { get; set; }
        public string VersionName { get; set; }
        /// <summary>
        /// 版本到期时间
        /// </summary>
        public DateTime ExpirationTimeOfVersion { get; set; }
        public string OwnerName { get; set; }
        public DateTime RegDate { get; set; }
        public long AgentId { get; set; }

        /// <summary>
        /// 完整地址：省市区 + 详细地址
        /// </summary>
        [JsonIgnore]
        public string FullAddress
        {
            // string.Concat treats null parts as empty and adds no separators, so Province "A",
            // City null, District "C" and DetailAddress "D" give "ACD". JsonIgnore keeps this
            // computed value out of serialized JSON.
            get { return string.Concat(this.Province, this.City, this.District, this.DetailAddress); }
        }
    }

    /// <summary>
    /// sqlite 自增序列表
    /// </summary>
    public class sqlite_sequence
    {
        /// <summary>
        /// Not a DBModelBase entity. The lowercase name and seq match the columns of SQLite's
        /// internal sqlite_sequence table, which holds the last AUTOINCREMENT value for each table
        /// name.
        /// </summary>
        public string name { get; set; }
        public long seq { get; set; }
    }

    /// <summary>
    /// 同步记录
    /// </summary>
    public class SyncRecord : DBModelBase
    {
        public string TableName { get; set; }
        public int Millisecond { get; set; }
        public int Status { get; set; }
        public int Mode { get; set; }
        public int Sort { get; set; }
    }

    /// <summary>
    /// 口味/加料
    /// </summary>
    public class Taste : DBModelBase
    {
        public string Name { get; set; }
        public double Price { get; set; }
        public int Type { get; set; }
        public int PricingMethod { get; set; }
        public long ProductId { get; set; }
        public bool IsSelected { get; set; }
    }

    /// <summary>
    /// 更新记录
    /// </summary>
    public class UpdateRecord : DBModelBase
    {
        public string Version { get; set; }
        public DateTime UpdateTime { get; set; }
        public string LogsJson { get; set; }
        /// <summary>
        /// 是否忽略该版本
        /// </summary>
        public bool IsIgnore { get; set; }
        /// <summary>
        /// Has no initializer, so unlike the other typed lists here it is null until assigned.
        /// </summary>
        public List<UpdateLogs> Logs { get; set; }
    }

    /// <summary>
    /// 用户（机构）
    /// </summary>
    public class User : DBModelBase
    {
        public string Account { get; set; }
        public string CodeName { get; set; }
        public string Phone { get; set; }
        public DateTime LastLoginTime { get; set; }
        public string Md5Password { get; set; }
        public Shop Shop { get; set; }
        public UserConfig UserConfig { get; set; }
        public List<UserModuleConfigOnline> UserModuleConfigs { get; set; } = new List<UserModuleConfigOnline>();
    }

    /// <summary>
    /// 用户配置
    /// </summary>
    public class UserConfig : DBModelBase
    {
        public double CashToIntegralProportion { get; set; }
        /// <summary>
        /// 抹零方式
        /// </summary>
        public int WipeZeroMode { get; set; }
        public string MemberCallNamesJson { get; set; }
        public string MemberLevelsJson { get; set; }
        public string MemberGroupsJson { get; set; }
        public string MemberTagsJson { get; set; }
        public bool IntegralToCashIsEnabled { get; set; }
        public double IntegralToCashProportion { get; set; }
        public bool VerifyPasswordIsEnabled { get; set; }
        public bool PayByWeChatIsEnabled { get; set; }
        public bool PayByAlipayIsEnabled { get; set; }
        public string UnitsJson { get; set; }
        /// <summary>
        /// 流水号（不存库，单独存于 SerialNumber 表）
        /// </summary>
        public long SerialNumber { get; set; }

        /// <summary>
        /// 会员称呼，由 MemberCallNamesJson 解析
        /// </summary>
        [JsonIgnore]
        public List<string> MemberCallNames
        {
            // A list set by the reader (e.g. offline login) wins; otherwise it is parsed from the JSON.
            get { return this.memberCallNames ?? ParseJson<string>(this.MemberCallNamesJson); }
            // Assigning a list makes the getter return it unchanged; assigning null goes back to
            // parsing MemberCallNamesJson. Without an assigned list, every get parses again and
            // returns a fresh list, so items added to that result are lost on the next read.
            set { this.memberCallNames = value; }
        }
        /// <summary>
        /// Null means no list has been assigned; the parsed result is never cached here.
        /// </summary>
        private List<string> memberCallNames;
        /// <summary>
        /// 会员等级，由 MemberLevelsJson 解析
        /// </summary>
        [JsonIgnore]
        public List<sv_memberlevel> MemberLevels
        {
            // A list set by the reader (e.g. offline login) wins; otherwise it is parsed from the JSON.
            get { return this.memberLevels ?? ParseJson<sv_memberlevel>(this.MemberLevelsJson); }
            // Same rule as MemberCallNames: while this is null, each read parses MemberLevelsJson
            // again.
            set { this.memberLevels = value; }
        }
        private List<sv_memberlevel> memberLevels;
        /// <summary>
        /// 会员分组，由 MemberGroupsJson 解析
        /// </summary>
        [JsonIgnore]
        public List<sv_membergroup> MemberGroups
        {
            // A list set by the reader (e.g. offline login) wins; otherwise it is parsed from the JSON.
            get { return this.memberGroups ?? ParseJson<sv_membergroup>(this.MemberGroupsJson); }
            // Same fallback, applied to MemberGroupsJson.
            set { this.memberGroups = value; }
        }
        private List<sv_membergroup> memberGroups;
        /// <summary>
        /// 会员标签，由 MemberTagsJson 解析
        /// </summary>
        [JsonIgnore]
        public List<MemberTag> MemberTags
        {
            // A list set by the reader (e.g. offline login) wins; otherwise it is parsed from the JSON.
            get { return this.memberTags ?? ParseJson<MemberTag>(this.MemberTagsJson); }
            // Same fallback for MemberTagsJson; edits to a parsed result persist only if the list
            // is assigned back.
            set { this.memberTags = value; }
        }
        private List<MemberTag> memberTags;

        /// <summary>
        /// Shared by the four member getters; it never returns null, so callers can enumerate the
        /// result directly.
        /// </summary>
        private static List<T> ParseJson<T>(string json)
        {
            // Null, empty or whitespace-only text gives an empty list without calling the parser.
            if (string.IsNullOrWhiteSpace(json))
                return new List<T>();
            try
            {
                // The literal JSON null deserializes to null, which becomes an empty list here;
                // "[\"VIP\",\"Gold\"]" read as List<string> gives two items.
                return JsonConvert.DeserializeObject<List<T>>(json) ?? new List<T>();
            }
            catch (JsonException)
            {
                // Malformed text, or a shape that does not fit List<T> such as a JSON object,
                // raises a JsonException subtype and also gives an empty list, so bad stored data
                // reads as no entries.
                return new List<T>();
            }
        }
    }

    /// <summary>
    /// 本地功能配置
    /// </summary>
    public class UserModuleConfig : DBModelBase
    {
        public string GroupCode { get; set; }
        public string ConfigCode { get; set; }
        public string ValueString { get; set; }
    }

    /// <summary>
    /// 线上功能配置
    /// </summary>
    public class UserModuleConfigOnline : DBModelBase
    {
        public string GroupCode { get; set; }
        public string ConfigCode { get; set; }
        public string ValueString { get; set; }
        public long GroupId { get; set; }
        public long ConfigId { get; set; }
        /// <summary>
        /// 配置值（JSON 或文本）
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// 转成上传用的配置明细：Value 为 JSON 对象时按明细字段解析，
        /// 否则 Value 本身即 sv_detail_value
        /// </summary>
        public UserModuleConfigdetailModel ToUserModuleConfigdetailModel()
        {
            // Stays null unless Value holds a JSON object that carries an sv_detail_value key.
            UserModuleConfigdetailModel model = null;
            // ParseValue returns one of three things: a JSON null token, a parsed object or array,
            // or a string token.
            var value = ParseValue(this.Value);
            // An array or a string token gives null here and goes to the fallback below.
            var obj = value as Newtonsoft.Json.Linq.JObject;
            // The JObject indexer returns C# null only when the key is absent. A key present with
            // JSON null gives a null-typed token, which still passes this check and takes the
            // ToObject path.
            if (obj != null && obj["sv_detail_value"] != null)
                model = obj.ToObject<UserModuleConfigdetailModel>();
            // Fallback: the whole token becomes sv_detail_value, and the enable flag comes from
            // this record's IsEnabled. For example, Value "1" gives the string token "1", and
            // Value "{\"a\":1}" without sv_detail_value stores that entire object.
            if (model == null)
            {
                model = new UserModuleConfigdetailModel
                {
                    sv_detail_value = value,
                    sv_detail_is_enable = this.IsEnabled,
                };
            }
            // On both paths these identity and code fields come from this record, overwriting
            // whatever the parsed JSON held for them.
            model.sv_user_module_config_id = this.GroupId;
            model.sv_user_config_id = this.ConfigId;
            model.sv_user_module_code = this.GroupCode;
            model.sv_user_config_code = this.ConfigCode;
            model.sv_user_configdetail_id = this.OnlineId;
            model.sv_remark = this.Remarks;
            return model;
        }

        /// <summary>
        /// Only text that starts with { or [ after trimming is tried as JSON; numbers, true and
        /// quoted strings stay plain string tokens.
        /// </summary>
        private static Newtonsoft.Json.Linq.JToken ParseValue(string value)
        {
            // Null and empty map to a JSON null token instead of C# null, so the caller always
            // receives a token.
            if (string.IsNullOrEmpty(value))
                return Newtonsoft.Json.Linq.JValue.CreateNull();
            // The trimmed copy is used only for detection and parsing, so leading spaces do not
            // hide an object or array.
            var text = value.Trim();
            if (text.StartsWith("{") || text.StartsWith("["))
            {
                try
                {
                    // Accepts any valid JSON; a parse failure falls through to the string case
                    // below.
                    return Newtonsoft.Json.Linq.JToken.Parse(text);
                }
                catch (JsonException)
                {
                }
            }
            // Wraps the original untrimmed text, so "  {bad" keeps its leading spaces as a string
            // token.
            return new Newtonsoft.Json.Linq.JValue(value);
        }
    }
}
