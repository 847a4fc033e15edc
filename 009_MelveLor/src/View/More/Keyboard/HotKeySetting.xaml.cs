using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Selvania.Common;
using Selvania.Interfaces;
using Selvania.Model;
using Selvania.Model.Map;

namespace MelveLor.View.More.Keyboard
{
    /// <summary>
    /// HotKeySetting.xaml 的交互逻辑：快捷键列表，编辑后保存到本地并立即生效
    /// </summary>
    public sealed partial class HotKeySetting : UserControl, IHotKeyModule
    {
        public HotKeySetting()
        {
            InitializeComponent();
            this.Loaded += (sender, e) => list.ItemsSource = Global.Setting.HotKeys;
        }

        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            var hotKey = (sender as FrameworkElement)?.DataContext as HotKey;
            if (hotKey == null)
                return;
            new HotKeyDetail(hotKey)
            {
                Verify = Verify,
                Confirmed = Save
            }.Show();
        }

        /// <summary>
        /// 同一组合键只能分配给一个启用的快捷键
        /// </summary>
        private static ResultInfo<bool> Verify(HotKey hotKey)
        {
            var result = new ResultInfo<bool>();
            var used = Global.Setting.HotKeys.FirstOrDefault(q => q.IsEnabled && q.Name != hotKey.Name
                && string.Equals(q.Key, hotKey.Key, StringComparison.OrdinalIgnoreCase) && q.ModifierKeys == hotKey.ModifierKeys);
            if (used != null)
            {
                result.Msg = $"该快捷键已被【{used.Name}】使用";
                return result;
            }
            result.IsSucc = result.Data = true;
            return result;
        }

        private void Save(HotKey hotKey)
        {
            try
            {
                hotKey.ModifyDate = DateTime.Now;
                using (var db = new Database())
                {
                    db.Update(hotKey);
                }
                // A new list, so Setting re-registers the keys.
                Global.Setting.HotKeys = Global.Setting.HotKeys.Select(q => q.Name == hotKey.Name ? hotKey : q).ToList();
                list.ItemsSource = Global.Setting.HotKeys;
                PromptHelper.Show();
            }
            catch (Exception ex)
            {
                AppLogger.Error(ex.Message, ex, true);
                PromptHelper.Show("保存快捷键期间，应用程序发生异常！");
            }
        }
    }
}
