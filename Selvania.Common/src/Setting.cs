/*
 * Holds the application's shared settings and cached lookup data in one object that the UI can
 * observe. The flag and reference properties with backing fields store values through the base
 * class Set, which is given the property as an expression. Auto-properties such as Token,
 * HasSecondaryScreen and the lists in the middle do not go through Set. The HotKeys setter also
 * drives HotKeysDisplay: when Set returns true, OnHotKeysChanged formats each enabled hot key into
 * display text keyed by its name.
 */
using Selvania.Frame.Mvvm;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using system = System;

namespace Selvania.Common
{
    /// <summary>
    /// 系统设置
    /// </summary>
    public sealed class Setting : PropertyChangedBase
    {
        /// <summary>
        /// 充值时是否需要打印小票
        /// </summary>
        private bool _printOfRecharge = false;
        public bool PrintOfRecharge
        {
            get
            {
                return this._printOfRecharge;
            }
            set
            {
                this.Set(ref _printOfRecharge, value, q => q.PrintOfRecharge);
            }
        }

        /// <summary>
        /// 是否忽视最低售价
        /// </summary>
        private bool _ignoreMinimumPrice = false;
        public bool IgnoreMinimumPrice
        {
            get
            {
                return this._ignoreMinimumPrice;
            }
            set
            {
                this.Set(ref _ignoreMinimumPrice, value, q => q.IgnoreMinimumPrice);
            }
        }

        /// <summary>
        /// 无图模式开关状态
        /// </summary>
        private bool _switchOfWithoutImage;
        public bool SwitchOfWithoutImage
        {
            get
            {
                return this._switchOfWithoutImage;
            }
            set
            {
                this.Set(ref _switchOfWithoutImage, value, q => q.SwitchOfWithoutImage);
            }
        }

        /// <summary>
        /// 进销存是否库存为空则不允许销售
        /// </summary>
        private bool _ignoreStock;
        public bool IgnoreStock
        {
            get
            {
                return this._ignoreStock;
            }
            set
            {
                this.Set(ref _ignoreStock, value, q => q.IgnoreStock);
            }
        }

        /// <summary>
        /// 是否有副屏幕
        /// </summary>
        public bool HasSecondaryScreen
        {
            // Plain auto-property: assigning it does not go through Set, unlike the flags above.
            get;set;
        }

        /// <summary>
        /// 是否启用配餐自动拆赠品功能
        /// </summary>
        private bool _isAutoUnbox;
        public bool IsAutoUnbox
        {
            get
            {
                return this._isAutoUnbox;
            }
            set
            {
                this.Set(ref _isAutoUnbox, value, q => q.IsAutoUnbox);
            }
        }

        /// <summary>
        /// POS连接混合模式服务的token
        /// </summary>
        public string Token
        {
            // Also a plain auto-property, so a new token is not announced through Set.
            get;set;
        }

        private Model.LoginHistory login = new Model.LoginHistory();
        /// <summary>
        /// 登录历史
        /// </summary>
        public Model.LoginHistory Login
        {
            get
            {
                return login;
            }
            set
            {
                this.Set(ref login, value, q => q.Login);
            }
        }
        /// <summary>
        /// 用户
        /// </summary>
        private Model.User user = new Model.User();
        public Model.User User
        {
            get
            {
                return user;
            }
            set
            {
                this.Set(ref user, value, q => q.User, false);
            }
        }
        /// <summary>
        /// 营业员
        /// </summary>
        public Model.Salesclerk Salesclerk { get; set; } = new Model.Salesclerk();

        /// <summary>
        /// 打印机配置
        /// </summary>
        public List<Model.PrinterConfig> PrinterConfigs { get; set; } = new List<Model.PrinterConfig>();
        /// <summary>
        /// 点菜单类别
        /// </summary>
        public List<Model.ProductCategory> ProductCategories { get; set; } = new List<Model.ProductCategory>();
        /// <summary>
        /// 商品
        /// </summary>
        private List<Model.Product> products = new List<Model.Product>();
        /// <summary>
        /// 购物车
        /// </summary>
        public ObservableCollection<KeyValuePair<long, double>> ProductsOfShopping { get; } = new ObservableCollection<KeyValuePair<long, double>>();
        /// <summary>
        /// 员工
        /// </summary>
        public List<Model.Employee> Employees { get; set; } = new List<Model.Employee>();
        /// <summary>
        /// 分单打印关联
        /// </summary>
        public List<Model.PrinterAssociation> PrinterAssociations { get; set; } = new List<Model.PrinterAssociation>();
        /// <summary>
        /// 口味
        /// </summary>
        public Dictionary<long,List<Model.Taste>> Tastes { get; set; } = new Dictionary<long, List<Model.Taste>>();
        /// <summary>
        /// 会员
        /// </summary>
        private List<Model.Member> members = new List<Model.Member>();
        /// <summary>
        /// 工作菜单
        /// </summary>
        public List<Model.UserModuleConfig> UserModuleConfigs { get; set; } = new List<Model.UserModuleConfig>();

        /// <summary>
        /// 快捷键
        /// </summary>
        public List<Model.HotKey> hotKeys = new List<Model.HotKey>();
        /// <summary>
        /// 快捷键显示
        /// </summary>
        private Dictionary<string, string> hotKeysDisplay = new Dictionary<string, string>();
        /// <summary>
        /// 分类折扣率
        /// </summary>
        public List<Model.CategoryDiscount> CategoryDiscounts { get; set; } = new List<Model.CategoryDiscount>();
        /// <summary>
        /// 单位
        /// </summary>
        public List<String> Units = new List<string>();
        /// <summary>
        /// 商品条形码相关信息
        /// </summary>
        public List<Model.ProductBarCode> ProductBarCodes { get; set; } = new List<Model.ProductBarCode>();


        /// <summary>
        /// 是否餐饮
        /// </summary>
        public bool IsCatering { get; set; }
        /// <summary>
        /// 是否晚餐
        /// </summary>
        public bool IsDinner { get; set; }
        /// <summary>
        /// 是否快餐
        /// </summary>
        public bool IsEasy { get; set; }
        /// <summary>
        /// 是否OEM
        /// </summary>
        public bool IsOEM { get; set; }

        #region Properties
        /// <summary>
        /// Reassigning Products goes through Set, but adding to or removing from the existing List
        /// is not observed by anything here.
        /// </summary>
        public List<Model.Product> Products
        {
            get
            {
                return products;
            }
            set
            {
                this.Set(ref products, value, q => q.Products);
            }
        }

        /// <summary>
        /// Same pattern as Products: only reassigning the whole list goes through Set.
        /// </summary>
        public List<Model.Member> Members
        {
            get
            {
                return members;
            }
            set
            {
                this.Set(ref members, value, q => q.Members);
            }
        }

        /// <summary>
        /// The public field hotKeys is the same list; assigning through that field or editing the
        /// list in place skips the HotKeysDisplay rebuild done by this setter.
        /// </summary>
        public List<Model.HotKey> HotKeys
        {
            get
            {
                return hotKeys;
            }
            set
            {
                // The display map is rebuilt only when Set returns true.
                if (this.Set(ref hotKeys, value, q => q.HotKeys))
                    this.OnHotKeysChanged(value);
            }
        }

        /// <summary>
        /// Assigned by OnHotKeysChanged through this setter, so the rebuilt map also goes through
        /// Set.
        /// </summary>
        public Dictionary<string, string> HotKeysDisplay
        {
            get
            {
                return hotKeysDisplay;
            }
            set
            {
                this.Set(ref hotKeysDisplay, value, q => q.HotKeysDisplay);
            }
        }

        /// <summary>
        /// Builds a name-to-text map for showing hot keys, leaving out disabled entries.
        /// </summary>
        void OnHotKeysChanged(List<Model.HotKey> list)
        {
            // A null list clears the map through the field, so Set is not involved in that case.
            if (list == null)
                hotKeysDisplay = null;
            else
            {
                Dictionary<string, string> dic = new Dictionary<string, string>();
                foreach (var hotKey in list)
                {
                    if (!hotKey.IsEnabled)
                        continue;
                    string key = hotKey.Key;
                    // Only a single lower-case letter is upper-cased, so 's' shows as 'S' while
                    // keys such as 'F5' or 'Enter' stay unchanged.
                    if (Regex.IsMatch(key, @"^[a-z]$"))
                        key = key.ToUpper();
                    // Joins modifier and key with '+', dropping empty parts: ModifierKeys 'Ctrl'
                    // with key 's' gives 'Ctrl+S', and an empty ModifierKeys with key 'F2' gives
                    // just 'F2'.
                    var hotKeyDisplay = string.Join("+", new List<string>() { hotKey.ModifierKeys, key }.Where(q => !string.IsNullOrEmpty(q)));
                    // Dictionary.Add throws on a duplicate or null key, so each enabled hot key
                    // needs a distinct, non-null Name.
                    dic.Add(hotKey.Name, hotKeyDisplay);
                }
                // Goes through the property rather than the field, so the new map passes through
                // Set.
                HotKeysDisplay = dic;
            }
        }
        #endregion
    }
}
