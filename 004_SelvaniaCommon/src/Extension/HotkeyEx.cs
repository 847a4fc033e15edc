using Selvania.Model;
using System;
using System.Windows.Input;

namespace Selvania.Common.Extension{
    public static class HotKeyEx {
        /// <summary>
        /// Fails with a message and no Data if the key or any modifier name does not parse.
        /// </summary>
        public static ResultInfo<KeyBinding> ToKeyBinding(this HotKey hotKey, ICommand command, object commandParameter = null) {
            var result = new ResultInfo<KeyBinding>();
            Key realKey;
            // This TryParse overload is case-sensitive and also accepts numeric strings.
            if (!Enum.TryParse<Key>(hotKey.Key, out realKey)) {
                result.Msg = "键解析失败";
                return result;
            }
      
            ModifierKeys realModifierKeys = ModifierKeys.None;
            if (!string.IsNullOrEmpty(hotKey.ModifierKeys)) {
                // Modifiers are '+'-separated, e.g. "Ctrl+Shift" gives Control | Shift. Empty
                // segments such as in "Ctrl++Alt" are skipped.
                var modifierArr = hotKey.ModifierKeys.Split(new char[] { '+' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var item in modifierArr) {
                    ModifierKeys realItem;
                    // Only "Ctrl" is aliased. Every other name must match a ModifierKeys name
                    // exactly.
                    if (!Enum.TryParse<ModifierKeys>((item == "Ctrl" ? "Control" : item), out realItem)) {
                        result.Msg = "修改键解析失败";
                        return result;
                    }
                    realModifierKeys = realModifierKeys | realItem;
                }
            }
       
            result.Data = new KeyBinding(command, realKey, realModifierKeys) { CommandParameter = commandParameter };
            result.IsSucc = true;
            return result;
        }
    }
}
