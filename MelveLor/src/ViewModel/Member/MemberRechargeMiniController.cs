/*
 * Runs the recharge dialog. ConfirmExecute shows a loading window and calls Recharge on a new
 * thread. Back on the UI thread it reports the result, prints Ticket when PrintOfRecharge is on,
 * closes the view and passes Member to the view's Completed callback. Recharge validates the
 * amounts and builds Record. It then submits Record with the token, and on success builds Ticket
 * and adds the paid and given amounts to Member.Balance. Record and Ticket are kept on the
 * controller so the UI-thread step can use them.
 */
using MelveLor.View.Member;
using Selvania.Common;
using Selvania.Common.Command;
using Selvania.Common.Extension;
using Selvania.DAL;
using Selvania.Interfaces;
using Selvania.Model;
using System;
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Threading;
using Model = Selvania.Model;

namespace MelveLor.ViewModel.Member
{
    /// <summary>
    /// 会员充值控制器：现金、银行卡直接入账；微信、支付宝由 MemberService.Recharge 轮询到支付完成
    /// </summary>
    public sealed class MemberRechargeMiniController : ViewModelBase<object>
    {
        public ICommand ConfirmCommand { get; private set; }

        public ICommand CloseCommand { get; private set; }

        protected override void InitCommand()
        {
            base.InitCommand();
            ConfirmCommand = new DelegateCommand(obj => ConfirmExecute());
            CloseCommand = new DelegateCommand(obj => ((MemberRechargeMini)AssociatedObject).Close());
        }

        /// <summary>
        /// 验证并充值（阻塞至结果返回，钱包支付含轮询），成功后更新会员余额
        /// </summary>
        public ResultInfo<bool> Recharge()
        {
            var result = new ResultInfo<bool>();
            if (Member == null)
            {
                result.Msg = "请先选择会员";
                return result;
            }
            // Null amounts count as 0, and at least one amount must be positive: 100 with nothing
            // given passes, 0 and 0 is rejected, while -5 with 10 given gets past this check but
            // fails the next one.
            if ((Amount ?? 0) <= 0 && (AmountOfGive ?? 0) <= 0)
            {
                result.Msg = "请输入充值金额";
                return result;
            }
            if ((Amount ?? 0) < 0 || (AmountOfGive ?? 0) < 0)
            {
                result.Msg = "充值金额不正确";
                return result;
            }
            // Record is replaced before the call, so after a failed recharge it still holds the
            // attempt that was rejected.
            Record = new sv_memberrechargerecord
            {
                member_id = Member.OnlineId,
                memberuserName = Global.Setting.User.Shop.Name,
                sv_mrr_type = 0,
                sv_mrr_date = DateTime.Now,
                sv_mrr_money = Amount ?? 0,
                sv_mrr_present = AmountOfGive ?? 0,
                sv_mrr_payment = Payment,
                sv_mrr_desc = Remarks
            };
            result = MemberService.Recharge(Global.Setting.Token, Record);
            if (result.IsSucc)
            {
                // 小票按充值前的余额生成
                Ticket = Record.ToMemberTemplateData(Member);
                // Example: balance 50, Amount 100, AmountOfGive 20 gives 170. Member is the object
                // the caller assigned, so the caller sees the new balance.
                Member.Balance += Record.sv_mrr_money + Record.sv_mrr_present;
            }
            return result;
        }

        private void ConfirmExecute()
        {
            var view = (MemberRechargeMini)AssociatedObject;
            var loading = Global.Ioc<ILoading>();
            // Wallet payments wait for the customer inside Recharge, so they get a different
            // loading text.
            loading.Text = Payment == "微信" || Payment == "支付宝" ? "等待顾客支付..." : "正在充值...";
            loading.Show();
            ThreadHelper.CreateThread(() =>
            {
                var result = Recharge();
                DispatcherHelper.BeginInvoke(r =>
                {
                    loading.Close();
                    if (!r.IsSucc)
                    {
                        PromptHelper.Show(r.Msg);
                        return;
                    }
                    PromptHelper.Show("充值成功！");
                    if (Global.Setting.PrintOfRecharge)
                    {
                        var builder = Global.Ioc<IPrintBuilder>();
                        builder.MemberTemplateData = Ticket;
                        builder.PrinterTemplateType = PrinterTemplateType.PrintofMemberRecharge;
                        builder.Print();
                    }
                    view.Close();
                    // Completed is invoked after Close, and only on success.
                    view.Completed?.Invoke(Member);
                }, result, DispatcherPriority.Normal);
            });
        }

        /// <summary>
        /// 最近一次提交的充值记录
        /// </summary>
        public sv_memberrechargerecord Record { get; private set; }

        /// <summary>
        /// 最近一次充值成功的小票数据
        /// </summary>
        public MemberTemplateData Ticket { get; private set; }

        /// <summary>
        /// 支付方式
        /// </summary>
        public List<string> Payments { get; } = new List<string> { "现金", "银行卡", "微信", "支付宝" };

        private Model.Member member;
        public Model.Member Member
        {
            get { return member; }
            set { Set(ref member, value, () => Member); }
        }

        private double? amount;
        /// <summary>
        /// 充值金额
        /// </summary>
        public double? Amount
        {
            get { return amount; }
            set { Set(ref amount, value, () => Amount); }
        }

        private double? amountOfGive;
        /// <summary>
        /// 赠送金额
        /// </summary>
        public double? AmountOfGive
        {
            get { return amountOfGive; }
            set { Set(ref amountOfGive, value, () => AmountOfGive); }
        }

        /// <summary>
        /// Starts as cash, the first entry of Payments.
        /// </summary>
        private string payment = "现金";
        public string Payment
        {
            get { return payment; }
            set { Set(ref payment, value, () => Payment); }
        }

        private string remarks;
        public string Remarks
        {
            get { return remarks; }
            set { Set(ref remarks, value, () => Remarks); }
        }
    }
}
