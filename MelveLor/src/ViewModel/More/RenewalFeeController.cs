/*
 * Drives the renewal window. The user picks a version type (3, 4 or 5), a date unit (0 for years,
 * 1 for months), a count and a payment method through commands. Each change flows through the
 * property setters into change handlers that reset dependent choices and schedule CalcuteAmount in
 * the background, which derives Amount and, for versions 3 and 4, the ExpiredDate that extending
 * the shop's current expiration would give. ConfirmExecute checks that date and shows a summary
 * dialog. On confirmation, Confirmed posts the order off the UI thread and opens a QR payment
 * window; when that window completes, it closes this one and raises its Completed callback.
 */
using MelveLor.View.Controls;
using MelveLor.View.More;
using Selvania.Common;
using Selvania.Common.Command;
using Selvania.Common.Extension;
using Selvania.DAL;
using Selvania.Frame.Mvvm;
using Selvania.Interfaces;
using Selvania.Model;
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace MelveLor.ViewModel.More
{
    /// <summary>
    /// 续费界面的控制器
    /// </summary>
    sealed class RenewalFeeController : ViewModelBase<RenewalFee>
    {
        /// <summary>
        /// A fresh guid per instance names this controller's background amount calculations.
        /// Setting VersionType from the shop's version runs OnVersionTypeChanged whenever that
        /// version differs from the default 0, so the billing tip and a first amount are prepared
        /// as the window opens.
        /// </summary>
        public RenewalFeeController()
        {
            guid = Guid.NewGuid().ToString();
            VersionType = Setting.User.Shop.VersionId;
        }

        /// <summary>
        /// 关闭命令
        /// </summary>
        public ICommand CloseCommand { private set; get; }

        /// <summary>
        /// 确认命令
        /// </summary>
        public ICommand ConfirmCommand { private set; get; }

        /// <summary>
        /// 版本类型命令
        /// </summary>
        public ICommand VersionTypeCommand { private set; get; }

        /// <summary>
        /// 日期类型命令
        /// </summary>
        public ICommand DateTypeCommand { private set; get; }

        /// <summary>
        /// 日期命令
        /// </summary>
        public ICommand DateCommand { private set; get; }

        /// <summary>
        /// 支付方式命令
        /// </summary>
        public ICommand PaymentMethodCommand { private set; get; }

        /// <summary>
        /// 初始化命令
        /// </summary>
        protected override void InitCommand()
        {
            base.InitCommand();
            CloseCommand = new DelegateCommand(CloseExecute);
            ConfirmCommand = new DelegateCommand(ConfirmExecute);
            VersionTypeCommand = new DelegateCommand(VersionTypeExecute);
            DateTypeCommand = new DelegateCommand(DateTypeExecute);
            DateCommand = new DelegateCommand(DateExecute);
            PaymentMethodCommand = new DelegateCommand(PaymentMethodExecute);
        }

        private void CloseExecute(object obj)
        {
            AssociatedObject.Close();
        }

        private void VersionTypeExecute(object obj)
        {
            // The parameter is converted to int through ToObject; a different value cascades into
            // OnVersionTypeChanged.
            VersionType = obj.ToObject<int>();
        }

        private void DateTypeExecute(object obj)
        {
            DateType = obj.ToObject<int>();
        }

        private void DateExecute(object obj)
        {
            // The chosen count goes to Years when DateType is 0 and to Months when it is 1; any
            // other DateType drops the value.
            var value = obj.ToObject<int>();
            switch (DateType)
            {
                case 0:
                    Years = value;
                    break;
                case 1:
                    Months = value;
                    break;
            }
        }

        private void PaymentMethodExecute(object obj)
        {
            // A non-string parameter sets PaymentMethod to null.
            PaymentMethod = obj as string;
        }

        private void ConfirmExecute(object obj)
        {
            var infos = new List<string>();
            // Versions 3 and 4 refuse to continue while the extended ExpiredDate still lies in the
            // past, and the prompt shows the days between now and the shop's current expiration.
            // For example, a shop that expired 400 days ago and buys 1 year gets an ExpiredDate
            // about 35 days ago, so it is rejected with 400 days shown.
            switch (VersionType)
            {
                case 3:
                    if (ExpiredDate < DateTime.Now)
                    {
                        PromptHelper.Show($"您已逾期{(DateTime.Now - Setting.User.Shop.ExpirationTimeOfVersion).Days.ToString("f0")}天，请重新选择时限！", 1000);
                        return;
                    }
                    infos.Add("选择版本：连锁版");
                    infos.Add($"购买时间：{Years}年");
                    break;
                case 4:
                    if (ExpiredDate < DateTime.Now)
                    {
                        PromptHelper.Show($"您已逾期{(DateTime.Now - Setting.User.Shop.ExpirationTimeOfVersion).Days.ToString("f0")}天，请重新选择时限！", 1000);
                        return;
                    }
                    infos.Add("选择版本：高级版");
                    // Version 4 summarises years or months depending on DateType, whereas version
                    // 3 always shows Years.
                    switch (DateType)
                    {
                        case 0:
                            infos.Add($"购买时间：{Years}年");
                            break;
                        case 1:
                            infos.Add($"购买时间：{Months}月");
                            break;
                    }
                    break;
                // Version 5 is a one-off purchase and skips the expiry check.
                case 5:
                    infos.Add("选择版本：至尊版");
                    infos.Add("购买时间：永久");
                    break;
                // Any other version, including the default 0, stops here with an error prompt.
                default:
                    PromptHelper.Show("版本异常，请重试！", 1000);
                    return;
            }
            // The ￥0.## format drops trailing zeros: 596 shows as ￥596 and 49.5 as ￥49.5.
            infos.Add("费用总计：" + Amount.ToString("￥0.##"));
            infos.Add("支付方式：" + PaymentMethod);
            var confirm = Global.Ioc<IConfirm>();
            confirm.Title = "续费确认";
            confirm.Text = string.Join(Environment.NewLine, infos);
            confirm.ConfirmText = "确定支付";
            // Confirmed runs only if the user accepts the dialog; nothing is sent before that.
            confirm.Confirmed = Confirmed;
            confirm.Show();
        }

        /// <summary>
        /// Updates the billing tip for the three known versions, and any other version keeps the
        /// previous tip. It then resets the unit to years. If DateType was 1, that reset runs
        /// OnDateTypeChanged, which sets Years to 1 and schedules a calculation; another
        /// calculation is scheduled here in either case.
        /// </summary>
        private void OnVersionTypeChanged(int type)
        {
            switch (type)
            {
                case 3:
                    TipsOfBilling = "按年购买¥298/店/年";
                    break;
                case 4:
                    TipsOfBilling = "按年购买￥298/店/年，按月购买50/店/月";
                    break;
                case 5:
                    TipsOfBilling = "按店购买¥1098/店/永久";
                    break;
            }
            DateType = 0;
            BeginCalcuteAmount();
        }

        /// <summary>
        /// Switching unit resets the count for the new unit to 1, while the other count keeps its
        /// last value; setting Years to 1 triggers OnDateChanged only if Years held something else.
        /// </summary>
        private void OnDateTypeChanged(int type)
        {
            switch (type)
            {
                case 0:
                    Years = 1;
                    break;
                case 1:
                    Months = 1;
                    break;
            }
            BeginCalcuteAmount();
        }

        private void OnDateChanged()
        {
            BeginCalcuteAmount();
        }

        /// <summary>
        /// Schedules CalcuteAmount through DispatcherHelper.RunInBackground under this instance's
        /// guid, so Amount and ExpiredDate update asynchronously after each change.
        /// </summary>
        private void BeginCalcuteAmount()
        {
            DispatcherHelper.RunInBackground(new DelegateInfo
            {
                Name = guid,
                Task = new Action(CalcuteAmount)
            }, true);
        }

        /// <summary>
        /// Version 3 charges 298 per year, version 4 charges 298 per year or 50 per month, and
        /// version 5 costs a flat 1098. For example, version 4 with DateType 1 and Months 3 gives
        /// 150 and an ExpiredDate three months past the current expiration. Version 5 leaves
        /// ExpiredDate at its previous value, and unknown versions give 0.
        /// </summary>
        private void CalcuteAmount()
        {
            double amount = 0;
            switch (VersionType)
            {
                case 3:
                    amount = 298 * Years;
                    ExpiredDate = Setting.User.Shop.ExpirationTimeOfVersion.AddYears(Years);
                    break;
                case 4:
                    switch (DateType)
                    {
                        case 0:
                            amount = 298 * Years;
                            ExpiredDate = Setting.User.Shop.ExpirationTimeOfVersion.AddYears(Years);
                            break;
                        case 1:
                            amount = 50 * Months;
                            ExpiredDate = Setting.User.Shop.ExpirationTimeOfVersion.AddMonths(Months);
                            break;
                    }
                    break;
                case 5:
                    amount = 1098;
                    break;
            }
            Amount = amount;
        }

        private void Confirmed()
        {
            // Builds an ampersand-joined key=value string. For version 4, DateType 1, Months 3 and
            // the default payment method it ends with
            // order_count=3&sv_versionunit=月&sv_paytype=微信支付&targetversionid=4&shopNumber=1, after
            // storeId set to the shop's UserId. Any other DateType leaves out both count fields.
            var datas = new List<string>();
            datas.Add($"storeId={Setting.User.Shop.UserId}");
            switch (DateType)
            {
                case 0:
                    datas.Add($"order_count={Years}");
                    datas.Add("sv_versionunit=年");
                    break;
                case 1:
                    datas.Add($"order_count={Months}");
                    datas.Add("sv_versionunit=月");
                    break;
            }
            datas.Add($"sv_paytype={PaymentMethod}");
            datas.Add($"targetversionid={VersionType}");
            datas.Add($"shopNumber={1}");
            var data = string.Join("&", datas);

            // The request runs on a worker thread with data as its state; the result is marshalled
            // back to the UI thread, where the loading indicator is closed before the outcome is
            // handled.
            var loading = Global.Ioc<ILoading>();
            loading.Show();
            ThreadHelper.CreateThread(state =>
            {
                var result = LoginService.AppDecOrderUpdatePre(state);
                DispatcherHelper.Invoke(r =>
                {
                    loading.Close();
                    if (!r.IsSucc)
                    {
                        // A failure message is suppressed when the user has cancelled the loading
                        // indicator.
                        if(!loading.IsCanceled)
                            PromptHelper.Show(r.Msg, 1000);
                    }
                    else
                    {
                        var ctrl = new ScanCodeByApp();
                        // PayType is 1 for WeChat Pay and 2 for Alipay; any other method leaves
                        // PayType unset here.
                        switch (PaymentMethod)
                        {
                            case "微信支付":
                                ctrl.PayType = 1;
                                break;
                            case "支付宝支付":
                                ctrl.PayType = 2;
                                break;
                        }
                        // The service's Data becomes the QR code and Countdown is set to 60;
                        // Completed is wired so that a finished payment closes this window.
                        ctrl.QrCode = r.Data;
                        ctrl.Countdown = 60;
                        ctrl.Completed = Completed;
                        ctrl.Show();
                    }
                }, result);
            }, data);
        }

        /// <summary>
        /// Closes this window first, then raises the window's own Completed callback if one is
        /// attached.
        /// </summary>
        private void Completed()
        {
            AssociatedObject.Close();
            AssociatedObject.Completed?.Invoke();
        }

        /// <summary>
        /// Changing the version through the setter recalculates via OnVersionTypeChanged; assigning
        /// the current value does not.
        /// </summary>
        private int versionType;

        /// <summary>
        /// 版本类型
        /// </summary>
        public int VersionType
        {
            set
            {
                if (Set(ref versionType, value, () => VersionType))
                    OnVersionTypeChanged(value);
            }
            get
            {
                return versionType;
            }
        }


        private string tipsOfBilling;

        /// <summary>
        /// 计费提示
        /// </summary>
        public string TipsOfBilling
        {
            set
            {
                Set(ref tipsOfBilling, value, () => TipsOfBilling);
            }
            get
            {
                return tipsOfBilling;
            }
        }

        private int dateType;

        /// <summary>
        /// 日期类型
        /// </summary>
        public int DateType
        {
            set
            {
                if (Set(ref dateType, value, () => DateType))
                    OnDateTypeChanged(value);
            }
            get
            {
                return dateType;
            }
        }

        /// <summary>
        /// Years and Months both start at 1, and any change schedules a new calculation through
        /// OnDateChanged.
        /// </summary>
        private int years = 1;

        /// <summary>
        /// 年
        /// </summary>
        public int Years
        {
            set
            {
                if (Set(ref years, value, () => Years))
                    OnDateChanged();
            }
            get
            {
                return years;
            }
        }

        private int months = 1;

        /// <summary>
        /// 月
        /// </summary>
        public int Months
        {
            set
            {
                if (Set(ref months, value, () => Months))
                    OnDateChanged();
            }
            get
            {
                return months;
            }
        }

        /// <summary>
        /// Only CalcuteAmount writes this, as the date the current expiration would move to;
        /// ConfirmExecute compares it with now.
        /// </summary>
        private DateTime expiredDate;

        /// <summary>
        /// 到期日期
        /// </summary>
        public DateTime ExpiredDate
        {
            set
            {
                Set(ref expiredDate, value, () => ExpiredDate);
            }
            get
            {
                return expiredDate;
            }
        }

        private double amount;

        /// <summary>
        /// 费用
        /// </summary>
        public double Amount
        {
            set
            {
                Set(ref amount, value, () => Amount);
            }
            get
            {
                return amount;
            }
        }

        /// <summary>
        /// Defaults to WeChat Pay, which Confirmed sends as sv_paytype and maps to PayType 1.
        /// </summary>
        private string paymentMethod = "微信支付";

        /// <summary>
        /// 支付方式
        /// </summary>
        public string PaymentMethod
        {
            set
            {
                Set(ref paymentMethod, value, () => PaymentMethod);
            }
            get
            {
                return paymentMethod;
            }
        }

        /// <summary>
        /// Unique per instance: set once in the constructor and used only as the background task
        /// name.
        /// </summary>
        private string guid;
    }
}
