/*
 * Checks user-defined hotkeys that are stored as text. ToKeyBinding parses a key name and a
 * '+'-joined modifier string into a WPF KeyBinding for a command. Verify checks that no other
 * enabled hotkey in Global.Setting.HotKeys already uses the same combination. Both report problems
 * as ResultInfo messages, with IsSucc left false.
 */
using Selvania.Model;
using System;
using System.Linq;
using System.Windows.Input;

namespace Selvania.Common.Extension{
    public static class HotKeyEx {
        /// <summary>
        /// Fails with a message and no Data if the key or any modifier name does not parse, or the
        /// two make no valid key gesture.
        /// </summary>
        public static ResultInfo<KeyBinding> ToKeyBinding(this HotKey hotKey, ICommand command, object commandParameter = null) {
            var result = new ResultInfo<KeyBinding>();
            Key realKey;
            // Key names parse case-sensitively, so "F5" works but "f5" fails.
            if (!Enum.TryParse<Key>(hotKey.Key, out realKey)) {
                result.Msg = "键解析失败";
                return result;
            }
      
            ModifierKeys realModifierKeys = ModifierKeys.None;
            if (!string.IsNullOrEmpty(hotKey.ModifierKeys)) {
                // Empty pieces are dropped, so "Ctrl++Shift" reads as Ctrl and Shift.
                var modifierArr = hotKey.ModifierKeys.Split(new char[] { '+' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var item in modifierArr) {
                    ModifierKeys realItem;
                    // "Ctrl" is the only alias and becomes the enum name Control. Every other
                    // modifier must be written exactly as its ModifierKeys name.
                    if (!Enum.TryParse<ModifierKeys>((item == "Ctrl" ? "Control" : item), out realItem)) {
                        result.Msg = "修改键解析失败";
                        return result;
                    }
                    // Flags are OR-ed together, so a repeated modifier changes nothing.
                    realModifierKeys = realModifierKeys | realItem;
                }
            }
       
            // A letter or digit key with no modifier is no valid key gesture.
            try {
                result.Data = new KeyBinding(command, realKey, realModifierKeys) { CommandParameter = commandParameter };
            } catch (NotSupportedException) {
                result.Msg = "组合键不支持";
                return result;
            }
            result.IsSucc = true;
            return result;
        }

        /// <summary>
        /// 同一组合键只能分配给一个启用的快捷键：键相同、修饰键相同（不论先后，Ctrl+Alt 即 Alt+Ctrl）即为同一组合键
        /// </summary>
        public static ResultInfo<bool> Verify(this HotKey hotKey) {
            var result = new ResultInfo<bool>();
            // Normalizes modifiers by sorting their names, so "Ctrl+Alt" and "Alt+Ctrl" both
            // become "Alt+Ctrl". A null string becomes empty.
            Func<HotKey, string> modifiers = q => string.Join("+", (q.ModifierKeys ?? "").Split(new char[] { '+' }, StringSplitOptions.RemoveEmptyEntries).OrderBy(m => m));
            // Key names are compared ignoring case, but modifier names are not. Entries with the
            // same Name as this hotkey are skipped, so it never conflicts with itself.
            var used = Global.Setting.HotKeys.FirstOrDefault(q => q.IsEnabled && q.Name != hotKey.Name
                && string.Equals(q.Key, hotKey.Key, StringComparison.OrdinalIgnoreCase) && modifiers(q) == modifiers(hotKey));
            if (used != null) {
                result.Msg = $"该快捷键已被【{used.Name}】使用";
                return result;
            }
            result.IsSucc = result.Data = true;
            return result;
        }
    }
}
