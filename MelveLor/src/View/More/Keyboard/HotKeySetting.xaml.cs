/*
 * Lists Global.Setting.HotKeys and opens a HotKeyDetail for the row whose button was clicked,
 * wiring HotKeyEx.Verify and Save into it. Save stamps ModifyDate and updates the row in the
 * database. It then replaces the entry with the same Name in a new list, which it assigns back to
 * the setting.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Selvania.Common;
using Selvania.Common.Extension;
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
            // The clicked button's DataContext is the row's HotKey; a click whose DataContext is
            // anything else does nothing.
            var hotKey = (sender as FrameworkElement)?.DataContext as HotKey;
            if (hotKey == null)
                return;
            new HotKeyDetail(hotKey)
            {
                Verify = HotKeyEx.Verify,
                Confirmed = Save
            }.Show();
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
                // Binding to the new list makes the grid show the saved entry.
                list.ItemsSource = Global.Setting.HotKeys;
                PromptHelper.Show();
            }
            catch (Exception ex)
            {
                // If the database update throws, the setting list is left unchanged.
                AppLogger.Error(ex.Message, ex, true);
                PromptHelper.Show("保存快捷键期间，应用程序发生异常！");
            }
        }
    }
}
