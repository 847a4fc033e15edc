/*
 * Backs the member screen. BeginSearch runs Search on a new thread and replaces Members on the UI
 * thread. The new/edit/reissue dialog and the recharge dialog report back through Completed
 * callbacks, which refresh the list or re-select the member. Changing the member or the record
 * type calls OnMemberChanged, which empties the three record collections and swaps Records to the
 * page named by RecordName.
 */
using MelveLor.View.Member;
using MelveLor.View.Synchronize;
using Selvania.Common;
using Selvania.Common.Command;
using Selvania.Interfaces;
using Selvania.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Windows.Threading;
using Model = Selvania.Model;

namespace MelveLor.ViewModel.Member
{
    /// <summary>
    /// 会员界面控制器：会员列表与搜索（SyncMember），会员信息及充值、短信、消费记录
    /// </summary>
    public sealed class MemberInfoController : ViewModelBase<object>
    {
        /// <summary>
        /// 搜索命令
        /// </summary>
        public ICommand SearchCommand { get; private set; }
        /// <summary>
        /// 新增、修改、补卡命令（参数 0/1/2，同 NewMemberController.Mode）
        /// </summary>
        public ICommand NewMemberCommand { get; private set; }
        /// <summary>
        /// 充值命令
        /// </summary>
        public ICommand RechargeCommand { get; private set; }
        /// <summary>
        /// 记录命令（充值记录、短信记录、消费记录）
        /// </summary>
        public ICommand RecordCommand { get; private set; }
        /// <summary>
        /// 补打结账单命令（参数 OrderDisplay）
        /// </summary>
        public ICommand PrintCommand { get; private set; }

        protected override void InitCommand()
        {
            base.InitCommand();
            SearchCommand = new DelegateCommand(obj => BeginSearch());
            NewMemberCommand = new DelegateCommand(NewMemberExecute);
            RechargeCommand = new DelegateCommand(obj => RechargeExecute());
            RecordCommand = new DelegateCommand(RecordExecute);
            PrintCommand = new DelegateCommand(PrintExecute);
        }

        protected override void LoadedExecute(object obj)
        {
            base.LoadedExecute(obj);
            // Members stays null until a search succeeds, so reopening the screen keeps the last
            // list, and a failed first search is retried on the next load.
            if (Members == null)
                BeginSearch();
        }

        /// <summary>
        /// 按关键字（卡号、姓名、手机）搜索会员，结果写入 Global.Setting.Members
        /// </summary>
        public ResultInfo<Tuple<int, List<Model.Member>>> Search(string keyword)
        {
            // A blank keyword is passed as null, and other keywords are trimmed before the search.
            return new SyncMember().SearchAndSync(1, 300, string.IsNullOrWhiteSpace(keyword) ? null : keyword.Trim());
        }

        private void BeginSearch()
        {
            // The keyword is captured on the UI thread, so typing after the search starts does not
            // change this search.
            var keyword = Keyword;
            ThreadHelper.CreateThread(() =>
            {
                var result = Search(keyword);
                DispatcherHelper.BeginInvoke(r =>
                {
                    if (!r.IsSucc)
                    {
                        PromptHelper.Show(r.Msg);
                        return;
                    }
                    // Only Item2 is used; the collection is replaced, not filled, and the selected
                    // Member is not changed here.
                    Members = new ObservableCollection<Model.Member>(r.Data.Item2);
                }, result, DispatcherPriority.Normal);
            });
        }

        private void NewMemberExecute(object obj)
        {
            // A null parameter means mode 0 (new); otherwise Convert.ToInt32 turns the parameter
            // into the mode, so "1" becomes 1.
            var mode = obj == null ? 0 : Convert.ToInt32(obj);
            // Modes 1 and 2 work on the selected member, while mode 0 starts from a fresh Member.
            if (mode != 0 && Member == null)
            {
                PromptHelper.Show("请先选择会员");
                return;
            }
            var view = (NewMember)Global.Ioc<INewMember>();
            view.Load(mode, mode == 0 ? new Model.Member() : Member);
            view.Completed = member =>
            {
                // 新增的会员按其卡号查找：列表显示它，查找也不把它移出 Global.Setting.Members（修改时在其中查找）
                if (mode == 0)
                    Keyword = member.CardNo;
                BeginSearch();
                // The search runs on another thread, so Member is usually assigned before Members
                // is replaced.
                Member = member;
            };
            view.Show();
        }

        private void RechargeExecute()
        {
            if (Member == null)
            {
                PromptHelper.Show("请先选择会员");
                return;
            }
            var view = (MemberRechargeMini)Global.Ioc<IMemberRecharge>();
            view.Member = Member;
            view.Completed = member =>
            {
                // Assigning null and then the same object makes both assignments count as changes,
                // so OnMemberChanged rebuilds the record page for the member whose balance the
                // dialog has just raised.
                var old = Member;
                Member = null;
                Member = old;
            };
            view.Show();
        }

        private void RecordExecute(object obj)
        {
            // A non-string parameter gives null, which selects the recharge records.
            // OnMemberChanged is called directly, so choosing the record type already shown still
            // reloads it.
            RecordName = obj as string;
            OnMemberChanged();
        }

        private void PrintExecute(object obj)
        {
            var display = obj as OrderDisplay;
            // An order without template data is skipped without a message.
            if (display == null || display.PrinterTemplateData == null)
                return;
            var builder = Global.Ioc<IPrintBuilder>();
            builder.PrinterTemplateData = display.PrinterTemplateData;
            builder.PrinterTemplateType = PrinterTemplateType.CheckOutTicket;
            builder.Print();
        }

        /// <summary>
        /// 会员或记录类型变化时重建记录页，记录页加载时读取当前会员
        /// </summary>
        private void OnMemberChanged()
        {
            // The collections are emptied before the null check, so records of the previous member
            // are never shown with another one or with none.
            RecordsOfIntegral = new ObservableCollection<intellitop_up>();
            RecordsOfSMS = new ObservableCollection<sms_smslist>();
            RecordsOfShopping = new ObservableCollection<OrderDisplay>();
            if (Member == null)
            {
                Records = null;
                return;
            }
            // Any other name, including "充值记录" and null, shows the recharge record page.
            switch (RecordName)
            {
                case "短信记录":
                    Records = new RecordOfMemberSMS();
                    break;
                case "消费记录":
                    Records = new RecordOfMemberShopping();
                    break;
                default:
                    Records = new RecordOfMemberIntegral();
                    break;
            }
        }

        private string keyword;
        /// <summary>
        /// 搜索关键字
        /// </summary>
        public string Keyword
        {
            get { return keyword; }
            set { Set(ref keyword, value, () => Keyword); }
        }

        private ObservableCollection<Model.Member> members;
        /// <summary>
        /// 会员列表
        /// </summary>
        public ObservableCollection<Model.Member> Members
        {
            get { return members; }
            set { Set(ref members, value, () => Members); }
        }

        private Model.Member member;
        /// <summary>
        /// 当前会员
        /// </summary>
        public Model.Member Member
        {
            get { return member; }
            set
            {
                if (Set(ref member, value, () => Member))
                    OnMemberChanged();
            }
        }

        /// <summary>
        /// The default value falls to the default branch of OnMemberChanged, so recharge records
        /// show first.
        /// </summary>
        private string recordName = "充值记录";
        /// <summary>
        /// 显示的记录类型
        /// </summary>
        public string RecordName
        {
            get { return recordName; }
            set { Set(ref recordName, value, () => RecordName); }
        }

        private object records;
        /// <summary>
        /// 显示的记录页
        /// </summary>
        public object Records
        {
            get { return records; }
            set { Set(ref records, value, () => Records); }
        }

        private ObservableCollection<intellitop_up> recordsOfIntegral = new ObservableCollection<intellitop_up>();
        /// <summary>
        /// 充值记录
        /// </summary>
        public ObservableCollection<intellitop_up> RecordsOfIntegral
        {
            get { return recordsOfIntegral; }
            set { Set(ref recordsOfIntegral, value, () => RecordsOfIntegral); }
        }

        private ObservableCollection<sms_smslist> recordsOfSMS = new ObservableCollection<sms_smslist>();
        /// <summary>
        /// 短信记录
        /// </summary>
        public ObservableCollection<sms_smslist> RecordsOfSMS
        {
            get { return recordsOfSMS; }
            set { Set(ref recordsOfSMS, value, () => RecordsOfSMS); }
        }

        private ObservableCollection<OrderDisplay> recordsOfShopping = new ObservableCollection<OrderDisplay>();
        /// <summary>
        /// 消费记录
        /// </summary>
        public ObservableCollection<OrderDisplay> RecordsOfShopping
        {
            get { return recordsOfShopping; }
            set { Set(ref recordsOfShopping, value, () => RecordsOfShopping); }
        }
    }
}
