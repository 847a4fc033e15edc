/*
 * Backs a dialog that edits one hot key. The constructor keeps what Copy() returns and Init splits
 * its ModifierKeys text into two modifier slots. SaveCommand joins the slots back into
 * "+"-separated text, checks the result with Verify and then with the view's optional Verify
 * callback, closes the view and passes the hot key to Confirmed. CloseCommand only closes the
 * view, so the caller receives nothing.
 */
using MelveLor.View.More.Keyboard;
using Selvania.Common;
using Selvania.Common.Command;
using Selvania.Common.Extension;
using Selvania.Frame.Mvvm;
using Selvania.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace MelveLor.ViewModel.More.Keyboard
{
    internal sealed class HotKeyDetailController : ViewModelBase<HotKeyDetail>
    {
        private HotKey hotKey;
        private string modifierKeyA;
        private string modifierKeyB;

        public HotKeyDetailController(HotKey hotKey)
        {
            // Edits are made on what Copy() returns; the caller gets the edited object only
            // through Confirmed. Init needs HotKey to be set first.
            this.HotKey = hotKey.Copy();
            Init();
        }

        #region Commands

        public ICommand SaveCommand { get; private set; }

        public ICommand CloseCommand { get; private set; }

        protected override void InitCommand()
        {
            base.InitCommand();

            SaveCommand = new DelegateCommand(this.SaveExecute);
            CloseCommand = new DelegateCommand(this.CloseExecute);
        }

        private void SaveExecute(object obj)
        {
            if (!Verify()) return;
            // Joins only the non-empty slots. For example, A "Ctrl" and B "Shift" give
            // "Ctrl+Shift", A "Alt" and B "" give "Alt", and two empty slots give "", which the
            // next line turns into null.
            HotKey.ModifierKeys = String.Join("+", new List<String> { ModifierKeyA, ModifierKeyB }.Where(q => !String.IsNullOrEmpty(q)));
            if (String.IsNullOrEmpty(HotKey.ModifierKeys)) HotKey.ModifierKeys = null;
            if (AssociatedObject.Verify != null)
            {
                var result = AssociatedObject.Verify(HotKey);
                if (!result.IsSucc)
                {
                    PromptHelper.Show(result.Msg);
                    return;
                }
            }
            // The view is closed before Confirmed runs, so a handler sees the saved hot key after
            // the dialog is gone.
            AssociatedObject.Close();
            AssociatedObject.Confirmed?.Invoke(HotKey);
        }

        private void CloseExecute(object obj)
        {
            AssociatedObject.Close();
        }

        #endregion

        #region Private

        private void Init()
        {
            // The empty entry stands for no modifier in either slot.
            this.ModifierKeys = new List<string>() { "", "Alt", "Ctrl", "Shift", "Windows" };
            if (!String.IsNullOrEmpty(HotKey.ModifierKeys))
            {
                // Empty pieces are dropped. The first piece goes to slot A, and the second goes to
                // slot B only when there are exactly two, so text with three parts leaves B unset.
                var modifierKeys = HotKey.ModifierKeys.Split(new Char[] { '+' }, StringSplitOptions.RemoveEmptyEntries);
                ModifierKeyA = modifierKeys[0];
                if (modifierKeys.Count() == 2) ModifierKeyB = modifierKeys[1];
            }
        }

        private Boolean Verify()
        {
            if (String.IsNullOrEmpty(HotKey.Key))
            {
                PromptHelper.Show("请选择快捷键");
                return false;
            }
            // Rejects both slots holding the same non-null value, which includes both set to the
            // empty entry; two null slots pass.
            if (ModifierKeyA == ModifierKeyB && ModifierKeyA != null)
            {
                PromptHelper.Show("请输入最少一个修饰符");
                return false;
            }
            Key test;
            // A one-character key with no modifier is accepted as typed. Otherwise the key text
            // must parse as a System.Windows.Input.Key name, such as "F5" together with "Ctrl".
            if ((HotKey.Key.Length > 1 || !String.IsNullOrEmpty(ModifierKeyA) || !String.IsNullOrEmpty(ModifierKeyB))
                && !Enum.TryParse(HotKey.Key, out test))
            {
                PromptHelper.Show("快捷键有误");
                return false;
            }

            return true;
        }

        #endregion

        #region Properties

        public HotKey HotKey
        {
            get { return this.hotKey; }
            set { this.Set(ref this.hotKey, value, q => q.HotKey); }
        }

        public List<String> ModifierKeys { get; set; }

        public String ModifierKeyA
        {
            get { return this.modifierKeyA; }
            set { this.Set(ref this.modifierKeyA, value, q => q.ModifierKeyA); }
        }

        public String ModifierKeyB
        {
            get { return this.modifierKeyB; }
            set { this.Set(ref this.modifierKeyB, value, q => q.ModifierKeyB); }
        }

        #endregion
    }
}
