/*
 * Drives the member dialog in three modes chosen by Load: adding a member, editing one, or
 * reissuing a card. Load stores the mode and the result of member.Copy(). Init then reads user
 * switches and sets the title and defaults, or, when editing, restores level, group, employee,
 * referrer and avatar from the cached settings. Changes to Amount or MemberLevel recompute the
 * top-up gift into AmountOfGive, integral and Tips. ConfirmExecute validates and fills the member,
 * then Bengin may write the card number to an IC device, uploads a chosen avatar and calls the
 * member service on a worker thread, finishing on the UI thread.
 */
using MelveLor.View.Member;
using Selvania.Common;
using Selvania.Model;
using Selvania.Interfaces;
using Selvania.Common.Command;
using Selvania.Common.Extension;
using Selvania.DAL;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Windows.Forms;
using Selvania.Frame.Mvvm;
using Newtonsoft.Json.Linq;
using Selvania.Model.Map;
using Model = Selvania.Model;

namespace MelveLor.ViewModel.Member
{
    internal sealed class NewMemberController : ViewModelBase<INewMember>
    {
        /// <summary>
        /// 初始化命令
        /// </summary>
        public ICommand CloseCommand { get; private set; }
        /// <summary>
        /// 初始化命令
        /// </summary>
        public ICommand ConfirmCommand { get; private set; }
        /// <summary>
        /// 初始化命令
        /// </summary>
        public ICommand ImageCommand { get; private set; }
        /// <summary>
        /// 初始化命令
        /// </summary>
        public ICommand EmployeeCommand { get; private set; }
        /// <summary>
        /// 初始化命令
        /// </summary>
        public ICommand ReferrerCommand { get; private set; }
        /// <summary>
        /// 初始化命令
        /// </summary>
        public ICommand ClearCommand { get; private set; }
        /// <summary>
        /// 会员
        /// </summary>
        public Model.Member Member { get; set; }
        /// <summary>
        /// Backing field for Referrer; its setter keeps Member.ReferrerId and Member.ReferrerName
        /// in step through OnReferrerChanged.
        /// </summary>
        private Model.Member referrer;
        /// <summary>
        /// 推荐人
        /// </summary>
        public Model.Member Referrer
        {
            get { return referrer; }
            set
            {
                if (this.Set(ref referrer, value, q => q.Referrer, true))
                {
                    OnReferrerChanged();
                }
            }
        }
        /// <summary>
        /// Backing field for MemberLevel. A change copies the level id and name into Member and
        /// recomputes the top-up gift, so Member must already be assigned before this property is
        /// set.
        /// </summary>
        private sv_memberlevel memberLevel;
        /// <summary>
        /// 会员卡类型
        /// </summary>
        public sv_memberlevel MemberLevel
        {
            get { return memberLevel; }
            set
            {
                if (this.Set(ref memberLevel, value, q => q.MemberLevel, true))
                {
                    OnAmountChanged();
                }
            }
        }
        /// <summary>
        /// A change writes the group id and name into Member via OnMemberGroupChanged, which runs
        /// only when Set reports a change.
        /// </summary>
        private sv_membergroup memberGroup;
        /// <summary>
        /// 会员组
        /// </summary>
        public sv_membergroup MemberGroup
        {
            get { return memberGroup; }
            set
            {
                if (this.Set(ref memberGroup, value, q => q.MemberGroup, true))
                {
                    OnMemberGroupChanged();
                }
            }
        }
        /// <summary>
        /// Recharge amount entered in the dialog. Each change reruns OnAmountChanged, because the
        /// gift depends on whether the amount reaches the configured threshold.
        /// </summary>
        private double? amount;
        /// <summary>
        /// 充值金额
        /// </summary>
        public double? Amount
        {
            get { return amount; }
            set
            {
                if (this.Set(ref amount, value, q => q.Amount, true))
                {
                    OnAmountChanged();
                }
            }
        }
        /// <summary>
        /// Filled by OnAmountChanged when the gift is cash and null otherwise. ConfirmExecute
        /// copies it into Member.AmountOfGive only in add mode.
        /// </summary>
        private double? amountOfGive;
        /// <summary>
        /// 赠送金额
        /// </summary>
        public double? AmountOfGive
        {
            get { return amountOfGive; }
            set { this.Set(ref amountOfGive, value, q => q.AmountOfGive, true); }
        }
        /// <summary>
        /// Bound list of payment choices, filled by Init with four fixed names; add mode preselects
        /// 现金, the first of them.
        /// </summary>
        private List<string> paymethods;
        /// <summary>
        /// 支付方式
        /// </summary>
        public List<string> Paymethods
        {
            get { return paymethods; }
            set
            {
                this.Set(ref paymethods, value, q => q.Paymethods, true);
            }
        }
        /// <summary>
        /// Avatar preview: either a local file picked in AddImage or the stored avatar that Init
        /// loads in the background.
        /// </summary>
        private BitmapImage image;
        /// <summary>
        /// 头像文件
        /// </summary> 
        public BitmapImage Image
        {
            get { return image; }
            set { this.Set(ref image, value, q => q.Image, true); }
        }
        /// <summary>
        /// Picked via EmployeePicker or restored by Init. When it is set, ConfirmExecute uses its
        /// OnlineId as Member.EmployeeId.
        /// </summary>
        private Employee employee;
        /// <summary>
        /// 员工
        /// </summary>
        public Employee Employee
        {
            get { return employee; }
            set { this.Set(ref employee, value, q => q.Employee, true); }
        }
        /// <summary>
        /// Text describing the active top-up promotion. OnAmountChanged sets it, and Pirnt appends
        /// it to the receipt description.
        /// </summary>
        private string tips;
        /// <summary>
        /// 提示
        /// </summary>
        public string Tips
        {
            get { return tips; }
            set
            {
                this.Set(ref tips, value, q => q.Tips, true);
            }
        }
        private int mode;
        /// <summary>
        /// 0：添加1：修改2：补卡
        /// </summary>
        public int Mode
        {
            get { return mode; }
            set { this.Set(ref mode, value, q => q.Mode, true); }
        }
        private string title;
        /// <summary>
        /// 窗口名
        /// </summary>
        public string Title
        {
            get { return title; }
            set { this.Set(ref title, value, q => q.Title, true); }
        }
        private bool isReadOnlyOfCardNo;
        /// <summary>
        /// 是否禁用
        /// </summary>
        public bool IsReadOnlyOfCardNo
        {
            get { return isReadOnlyOfCardNo; }
            set { this.Set(ref isReadOnlyOfCardNo, value, q => q.IsReadOnlyOfCardNo, true); }
        }
        /// <summary>
        /// Local path of the avatar chosen in AddImage. Bengin uploads the file only when the path
        /// is non-null; otherwise Member.Avatar is left as it is.
        /// </summary>
        private string filePathOfImage;

        /// <summary>
        /// Points granted by a points-type promotion and null otherwise. They are used for the
        /// receipt and added to Member.IntegralSum after a successful save.
        /// </summary>
        private int? integral;
        /// <summary>
        /// Both switches are read from user configuration in Init. The first also decides whether a
        /// card number is fetched on load and whether the service is called again after saving.
        /// </summary>
        private bool switchOfAutomaticallyGenerateMemberId;
        private bool switchOfDisableManualInput;
        /// <summary>
        /// 初始化命令
        /// </summary>
        protected override void InitCommand()
        {
            base.InitCommand();
            CloseCommand = new DelegateCommand(obj => CloseExecute());
            ConfirmCommand = new DelegateCommand(obj => ConfirmExecute());
            ImageCommand = new DelegateCommand(obj => ImageExecute());
            EmployeeCommand = new DelegateCommand(obj => EmployeeExecute());
            ReferrerCommand = new DelegateCommand(obj => ReferrerExecute());
            // The clear command passes its command parameter on, and that parameter selects what
            // to clear.
            ClearCommand = new DelegateCommand(obj => ClearExecute(obj));
        }
        protected override void LoadedExecute(object obj)
        {
            // The password lives on the view (AssociatedObject.Password), so the member's password
            // is pushed into it here and read back in ConfirmExecute.
            base.LoadedExecute(obj);
            this.AssociatedObject.Password = this.Member.Password;
            if (this.Mode != 1 && switchOfAutomaticallyGenerateMemberId)
                BeginGetCardNo(false);
        }
        /// <summary>
        /// 关闭
        /// </summary>
        private void CloseExecute()
        {
            this.AssociatedObject.Close();
        }
        /// <summary>
        /// 确定
        /// </summary>
        private void ConfirmExecute()
        {
            // Verify shows its own prompt, so a failed check just leaves the dialog open.
            if (!this.Verify()) return;
            this.Member.Password = this.AssociatedObject.Password;
            // The employee id falls back in order: the picked employee, then the current
            // salesclerk if its OnlineId is positive, then the logged-in user's id converted to
            // long.
            this.Member.EmployeeId = this.Employee != null ? this.Employee.OnlineId : Global.Setting.Salesclerk.OnlineId > 0 ? Global.Setting.Salesclerk.OnlineId : Global.Setting.User.UserId.ToObject<long>();
            this.Member.Status = 0;
            // Only a new member takes the entered amounts and the user, shop, creator and creation
            // time. Edit and reissue keep whatever values Member already holds.
            if (this.Mode == 0)
            {
                this.Member.AmountOfRecharge = Amount.HasValue ? Amount.Value : 0;
                this.Member.AmountOfGive = AmountOfGive.HasValue ? AmountOfGive.Value : 0;
                this.Member.UserId = Global.Setting.User.UserId;
                this.Member.ShopName = Global.Setting.User.Shop.Name;
                this.Member.Creator = Global.Setting.Salesclerk.OnlineId > 0 ? Global.Setting.Salesclerk.OnlineId.ToString() : Global.Setting.User.UserId;
                this.Member.CreatedDate = DateTime.Now;
            }
            Bengin();
        }
        /// <summary>
        /// 上传头像
        /// </summary>
        private void ImageExecute()
        {
            AddImage();
        }
        private void EmployeeExecute()
        {
            // The picker reports the chosen employee through Picked. Assigning Employee here only
            // updates the dialog; Member.EmployeeId is set at confirm time.
            new EmployeePicker
            {
                Picked = employee =>
                {
                    this.Employee = employee;
                }
            }.Show();
        }
        private void ClearExecute(object obj)
        {
            // A null key, or any key other than the two below, ends in the developer prompt.
            var key = obj as string;
            switch (key)
            {
                case "employee":
                    this.Employee = null;
                    break;
                case "referrer":
                    this.Referrer = null;
                    break;
                default:
                    PromptHelper.Show($"@开发者：不存在key：{key}");
                    break;
            }
        }
        private void ReferrerExecute()
        {
            // Assigning the picked member to Referrer also writes its id and name into Member
            // through OnReferrerChanged.
            new MemberPicker
            {
                Picked = member =>
                {
                    this.Referrer = member;
                }
            }.Show();
        }

        /// <summary>
        /// 加载
        /// </summary>
        public void Load(int mode = 0, Model.Member member = null)
        {
            // Mode must be set before Init, because Init reads it for the title, the read-only
            // state and the defaults. After a successful save of an existing member, Bengin copies
            // this object onto the cached one.
            this.Mode = mode;
            this.Member = member.Copy();
            this.Init();
        }
        /// <summary>
        /// 初始化
        /// </summary>
        private void Init()
        {
            var userManager = Global.Ioc<IUserManager>();
            switchOfAutomaticallyGenerateMemberId = userManager.GetUserConfigIsEnable("AutomaticallyGenerateMemberId", "AutomaticallyGenerateMemberId", false);
            switchOfDisableManualInput = userManager.GetUserConfigIsEnable("DisableManualInput", "DisableManualInput", false);
            this.IsReadOnlyOfCardNo = switchOfAutomaticallyGenerateMemberId && switchOfDisableManualInput || Mode == 1;
            Paymethods = new List<string>() { "现金", "银行卡", "微信记账", "支付宝记账" };
            // Any other mode value leaves Title unset.
            switch (this.Mode)
            {
                case 0:
                    this.Title = "新增会员";
                    break;
                case 1:
                    this.Title = "修改会员资料";
                    break;
                case 2:
                    this.Title = "会员补卡";
                    break;
            }
            // A new member gets today as birthday, an expiry ten years ahead, cash payment and the
            // first configured level. Assigning MemberLevel also stores that level in Member.
            if (this.Mode == 0)
            {
                var now = System.DateTime.Now;
                this.Member.Birthday = now.Date;
                this.Member.ExpiredDate = now.AddYears(10);
                this.Member.PaymentMethod = "现金";
                // With no configured levels, an empty sv_memberlevel is used instead of null.
                this.MemberLevel = Global.Setting.User.UserConfig.MemberLevels.FirstOrDefault() ?? new sv_memberlevel();
            }
            else
            {
                if (!string.IsNullOrEmpty(this.Member.Avatar))
                {
                    // The stored avatar is downloaded off the UI thread. On failure the preview
                    // just stays empty; on success the image is built on the UI thread from the
                    // cached data.
                    ThreadHelper.QueueUserWorkItem(state =>
                    {
                        var result = ImageHelper.LoadImage(Global.ImagesUrl + Member.Avatar);
                        if (!result.IsSucc) return;
                        DispatcherHelper.Invoke((r) =>
                        {
                            this.Image = ImageHelper.LoadImageFromCache(r.Data);
                        }, result, DispatcherPriority.Normal);
                    }, this.Member);

                }
                // Level and group are looked up by the ids stored on the member. When no match
                // exists an empty object is assigned, and its setter writes that object's id and
                // name back into Member.
                this.MemberLevel = Global.Setting.User.UserConfig.MemberLevels.FirstOrDefault(q => q.memberlevel_id == Member.MemberLevelId) ?? new sv_memberlevel();
                this.MemberGroup = Global.Setting.User.UserConfig.MemberGroups.FirstOrDefault(q => q.membergroup_id == Member.MemberGroupId) ?? new sv_membergroup();
                // An employee that is deleted or not cached is replaced by a placeholder holding
                // only the stored id, so confirming writes the same EmployeeId back.
                if (Member.EmployeeId.HasValue) Employee = Global.Setting.Employees.FirstOrDefault(q => q.OnlineId == Member.EmployeeId && !q.IsDeleted) ?? new Employee { OnlineId = Member.EmployeeId.Value };
                // Likewise, a referrer that is not cached becomes a placeholder built from
                // ReferrerId and ReferrerName.
                if (Member.ReferrerId.HasValue) Referrer = Global.Setting.Members.FirstOrDefault(q => q.OnlineId == Member.ReferrerId) ?? new Model.Member { OnlineId = Member.ReferrerId.Value, Name = Member.ReferrerName };
            }
        }
        /// <summary>
        /// 添加图片
        /// </summary>
        private void AddImage()
        {
            // The current preview and pending file are cleared first, so cancelling the file
            // dialog leaves no image selected and no upload pending.
            Image = null;
            filePathOfImage = null;
            var openFile = new OpenFileDialog()
            {
                Title = "请选择图片",
                Filter = "图片|*.jpg;*.png;*.jpeg;*.bmp",
            };
            if (openFile.ShowDialog() != DialogResult.OK) return;
            filePathOfImage = openFile.FileName;
            // The preview reads straight from the chosen file; the upload itself happens later in
            // Bengin.
            this.Image = new BitmapImage(new Uri(filePathOfImage, UriKind.Absolute));
        }
        /// <summary>
        /// 获取自动生成ID
        /// </summary>
        private void BeginGetCardNo(bool isAdded)
        {
            // With isAdded true, the service is only called and its result discarded. With false,
            // a successful result's Data becomes the CardNo of the member passed as state, set on
            // the UI thread.
            ThreadHelper.CreateThread(state =>
            {
                var result = MemberService.GetAutomaticallyGenerateMemberCode(Global.Setting.Token, isAdded);
                if (isAdded) return;
                if (!result.IsSucc) return;
                DispatcherHelper.BeginInvoke((r, s) =>
                {
                    s.CardNo = r.Data;
                    // Member 无变更通知，刷新绑定
                    this.OnPropertyChanged("Member");
                }, result, state, DispatcherPriority.Normal);
            }, this.Member);
        }
        /// <summary>
        /// 验证
        /// </summary>
        private bool Verify()
        {
            // Checks run in order and stop at the first failure with a single prompt. The card
            // number only needs to be non-empty, while a name made only of spaces is rejected.
            if (string.IsNullOrEmpty(this.Member.CardNo))
            {
                PromptHelper.Show("会员卡号未输入");
                return false;
            }
            if (string.IsNullOrWhiteSpace(this.Member.Name))
            {
                PromptHelper.Show("姓名未输入");
                return false;
            }
            if (string.IsNullOrEmpty(this.Member.Phone))
            {
                PromptHelper.Show("手机号码未输入");
                return false;
            }
            if (!RegexHelper.IsMatch(this.Member.Phone, Model.RegularType.Phone))
            {
                PromptHelper.Show("手机号码格式错误");
                return false;
            }
            // A level id of 0 counts as not set.
            if (this.Member.MemberLevelId == 0)
            {
                PromptHelper.Show("会员类型未设置");
                return false;
            }
            // A missing expiry date is accepted; a set one must lie after the current moment.
            if (this.Member.ExpiredDate.HasValue && this.Member.ExpiredDate.Value <= DateTime.Now)
            {
                PromptHelper.Show("卡期限不正确");
                return false;
            }
            // Email is optional and is only checked for format when filled in.
            if (!string.IsNullOrEmpty(this.Member.Email) && !RegexHelper.IsMatch(this.Member.Email, Model.RegularType.Email))
            {
                PromptHelper.Show("邮箱格式错误");
                return false;
            }
            return true;
        }
        /// <summary>
        /// Recomputes the promotion from the current level and amount. The first TopUpGiving detail
        /// whose level type id equals the level applies only if it is enabled, has a positive
        /// value, and Amount is at least its threshold sv_detali_proportionalue. When no detail
        /// applies, all gift outputs are cleared.
        /// </summary>
        private void OnAmountChanged()
        {
            var isEffectiveRecharge = false;
            UserModuleConfigdetailModel effectiveConfig = null;

            if (MemberLevel != null)
            {
                // This also runs on every level change, keeping Member's level id and name equal
                // to MemberLevel.
                Member.MemberLevelId = MemberLevel.memberlevel_id;
                Member.MemberLevelName = MemberLevel.sv_ml_name;

                var configDetails = Global.Ioc<IUserManager>()
                .GetUserConfigDetails("Preferential", "TopUpGiving")
                .Select(q => q.ToUserModuleConfigdetailModel())
                .ToList();

                if (configDetails != null && configDetails.Count > 0)
                {
                    effectiveConfig = configDetails.FirstOrDefault(q => q.sv_user_leveltype_id == MemberLevel.memberlevel_id);
                    // Example: with threshold 100 and value 10, an Amount of 50 is below 100, so
                    // nothing is given, while 100 or 200 qualifies. A null Amount never qualifies.
                    isEffectiveRecharge = effectiveConfig != null && effectiveConfig.sv_detail_is_enable &&
                        effectiveConfig.sv_detail_value.ToObject<decimal>() > 0 &&
                        Amount != null && !(Amount.Value < effectiveConfig.sv_detali_proportionalue);
                }
            }

            if (isEffectiveRecharge == false)
            {
                AmountOfGive = null;
                Tips = null;
                integral = null;
            }
            else
            {
                double effectiveConfig_Value = effectiveConfig.sv_detail_value.ToObject<double>();
                // Commission type 1 treats the value as a percentage of the amount: value 10 with
                // Amount 200 gives 10 * 200 / 100 = 20. Any other type gives the value itself, 10.
                double sumOfGive = effectiveConfig_Value;
                if (effectiveConfig.sv_p_commissiontype == 1)
                    sumOfGive = effectiveConfig_Value * Amount.Value / 100;
                // Giving type 1 grants points, and the cast to int truncates, so 20.7 becomes 20
                // points with no cash gift. Other types give the full value as cash.
                if (effectiveConfig.sv_user_givingtype == 1)
                {
                    integral = (int)sumOfGive;
                    AmountOfGive = null;
                    if (effectiveConfig.sv_p_commissiontype == 1)
                        Tips = string.Format("活动充值满{0}元，赠送{1}%积分，合计充值{2}元，获得{3}积分", effectiveConfig.sv_detali_proportionalue.ToString("0.##"), effectiveConfig_Value.ToString("0.#"), Amount.Value.ToString("0.##"), sumOfGive.ToString("0.##"));
                    else
                        Tips = string.Format("活动充值满{0}元，赠送{1}积分", effectiveConfig.sv_detali_proportionalue.ToString("0.##"), sumOfGive.ToString("0.##"));
                }
                else
                {
                    AmountOfGive = sumOfGive;
                    integral = null;
                    if (effectiveConfig.sv_p_commissiontype == 1)
                        Tips = string.Format("活动充值满{0}元，赠送{1}%现金，合计充值{2}元，获得{3}现金", effectiveConfig.sv_detali_proportionalue.ToString("0.##"), effectiveConfig_Value.ToString("0.#"), Amount.Value.ToString("0.##"), sumOfGive.ToString("0.##"));
                    else
                        Tips = string.Format("活动充值满{0}元，赠送{1}现金", effectiveConfig.sv_detali_proportionalue.ToString("0.##"), sumOfGive.ToString("0.##"));
                }
                // The activity amount is truncated to int in the same way, for cash and points
                // alike.
                Member.GivingType = effectiveConfig.sv_user_givingtype;
                Member.AmountOfActivity = (int)sumOfGive;
            }
        }
        private void OnReferrerChanged()
        {
            // Clearing the referrer removes both its id and its name from Member.
            if (Referrer == null)
            {
                Member.ReferrerId = null;
                Member.ReferrerName = null;
            }
            else
            {
                Member.ReferrerId = Referrer.OnlineId;
                Member.ReferrerName = Referrer.Name;
            }
        }

        private void OnMemberGroupChanged()
        {
            // No group stores id 0 and no name; otherwise membergroup_id is narrowed to int.
            if (MemberGroup == null)
            {
                Member.MemberGroupId = 0;
                Member.MemberGroupName = null;
            }
            else
            {
                Member.MemberGroupId = (int)this.MemberGroup.membergroup_id;
                Member.MemberGroupName = MemberGroup.sv_mg_name;
            }
        }
        /// <summary>
        /// Shows the loading indicator, then does the slow work on a new thread: an optional IC
        /// card write, the avatar upload, then the add, update or reissue call chosen by Mode. Each
        /// failure sets result.Msg and returns, which skips the remaining steps but still runs the
        /// finally block.
        /// </summary>
        private void Bengin()
        {
            var loading = Global.Ioc<ILoading>();
            loading.Text = "正在上传数据...";
            loading.Show();
            ThreadHelper.CreateThread(() =>
            {
                var result = new ResultInfo<bool>();
                try
                {
                    var r1 = new IC4442Result();
                    var userManager = Global.Ioc<IUserManager>();

                    // Card writing applies only when adding or reissuing and the SetTardware
                    // switch is on. The device is checked before any write.
                    if ((Mode == 0 || Mode == 2) && userManager.GetUserConfigIsEnable("SetTardware", "SetTardware_port", false))
                    {
                        r1 = URFHelper.URFCheckICDevice();
                        if (!r1.Success)
                        {
                            result.Msg = r1.Message;
                            return;
                        }
                        // The number is written with its length in front and padded to an even
                        // digit count. For length 5, "12345" becomes "05123450"; length 6 gets
                        // "06" and no padding; length 11 becomes "11", then the number, then "0".
                        var length = Member.CardNo.Length;
                        if (length > 0 && length < 10)
                        {
                            var lengthPrefix = $"0{length}";
                            if (length % 2 != 0)
                            {
                                r1 = URFHelper.URFWriteCardNo(lengthPrefix + Member.CardNo + 0, userManager.GetUserConfigValue("SetTardware", "SetTardware_pwd", ""));
                            }
                            else
                            {
                                r1 = URFHelper.URFWriteCardNo(lengthPrefix + Member.CardNo, userManager.GetUserConfigValue("SetTardware", "SetTardware_pwd", ""));
                            }
                        }
                        else
                        {
                            // From ten digits on, the length already has two digits and is
                            // prepended without a leading zero.
                            if (length % 2 != 0)
                            {
                                r1 = URFHelper.URFWriteCardNo(length + Member.CardNo + 0, userManager.GetUserConfigValue("SetTardware", "SetTardware_pwd", ""));
                            }
                            else
                            {
                                r1 = URFHelper.URFWriteCardNo(length + Member.CardNo, userManager.GetUserConfigValue("SetTardware", "SetTardware_pwd", ""));
                            }
                        }
                        if (!r1.Success)
                        {
                            result.Msg = r1.Message;
                            return;
                        }
                    }
                    //上传图片
                    if (filePathOfImage != null)
                    {
                        // The upload request carries a new GUID file name with the original
                        // extension, the extension without its dot as the file type, the user id,
                        // and the file bytes, which Json.NET writes as a base64 string.
                        var jsonObj = new JObject();
                        var extension = Path.GetExtension(filePathOfImage).Remove(0, 1);
                        jsonObj.Add("FileName", string.Join(".", Guid.NewGuid(), extension));
                        jsonObj.Add("UploadFileType", extension);
                        jsonObj.Add("UserId", Global.Setting.User.UserId);
                        jsonObj.Add("ImagesBytes", File.ReadAllBytes(filePathOfImage));
                        var http = new HttpHelper { BaseUrl = Global.ImagesUrl };
                        var r = http.HttpPost<string>("api/UploadImg/UpLoadKindeditorImgStream", Newtonsoft.Json.JsonConvert.SerializeObject(jsonObj));
                        if (!r.IsSucc)
                        {
                            result.Msg = $"{filePathOfImage}上传失败，错误信息：{r.Msg}";
                            return;
                        }
                        // The server's reply Data becomes the member's avatar path, so the service
                        // call below stores the new image.
                        Member.Avatar = r.Data;
                    }

                    // Any Mode outside 0–2 leaves result as it was created above.
                    switch (this.Mode)
                    {
                        case 0:
                            result = MemberService.AddMember(Global.Setting.Token, Member);
                            break;
                        case 1:
                            result = MemberService.UpdateMember(Global.Setting.Token, Member);
                            break;
                        case 2:
                            result = MemberService.Reissue(Global.Setting.Token, Member);
                            break;
                    }
                }
                catch (Exception ex)
                {
                    // Only the exception message is logged, and the user sees a generic error
                    // text.
                    AppLogger.Error(ex.Message);
                    result.Msg = "注册会员期间，应用程序发生错误";
                }
                finally
                {
                    // Back on the UI thread, if the user cancelled the loading indicator, nothing
                    // else happens: no prompt appears, the window stays open and the cached
                    // members stay unchanged.
                    DispatcherHelper.Invoke(() =>
                    {
                        if (loading.IsCanceled) return;
                        loading.Close();
                        if (!result.IsSucc)
                        {
                            PromptHelper.Show(result.Msg);
                        }
                        else
                        {
                            switch (Mode)
                            {
                                case 0:
                                    PromptHelper.Show("会员注册成功！");
                                    break;
                                case 1:
                                    PromptHelper.Show("会员更新成功！");
                                    break;
                                case 2:
                                    PromptHelper.Show("会员补卡成功！");
                                    break;
                            }
                            this.AssociatedObject.Close();
                            if (Mode != 1 && switchOfAutomaticallyGenerateMemberId)
                                BeginGetCardNo(true);
                            // A receipt prints only when recharge printing is on and an amount,
                            // cash gift or points exist. Pirnt runs before Balance and IntegralSum
                            // are increased below.
                            if (Selvania.Common.Global.Setting.PrintOfRecharge && (Amount.HasValue || AmountOfGive.HasValue || integral.HasValue))
                                Pirnt();
                            // Balance grows by AmountOfRecharge plus AmountOfGive in every mode,
                            // using whatever values Member holds at this point.
                            Member.Balance += Member.AmountOfRecharge + Member.AmountOfGive;
                            if (integral.HasValue)
                                Member.IntegralSum += integral.Value;
                            var member = Member;
                            // Edit and reissue copy the saved data onto the cached member with the
                            // same OnlineId; First throws if none is cached. Add appends the new
                            // object to the cache. In both cases Completed receives the cached
                            // instance.
                            if (Mode != 0)
                            {
                                member = Global.Setting.Members.First(q => q.OnlineId == member.OnlineId);
                                this.Member.CopyTo(member);
                            }
                            else
                                Global.Setting.Members.Add(member);
                            this.AssociatedObject.Completed?.Invoke(member);
                        }
                    }, DispatcherPriority.Normal);
                }
            });
        }
        private void Pirnt()
        {
            // Builds a recharge record of type 4 from the dialog state. The description joins the
            // non-empty remarks and promotion tips with a full-width semicolon.
            var r = new sv_memberrechargerecord()
            {
                memberuserName = Member.ShopName,
                sv_mrr_type = 4,
                sv_mrr_date = Member.CreatedDate,
                sv_mrr_desc = string.Join("；", new List<string> { Member.Remarks, Tips }.Where(q => !string.IsNullOrEmpty(q))),
                sv_mrr_payment = Member.PaymentMethod
            };
            // The amount, cash gift and points are only set when present; otherwise the record
            // keeps its initial values.
            if (Amount.HasValue) r.sv_mrr_money = Amount.Value;
            if (AmountOfGive.HasValue) r.sv_mrr_present = AmountOfGive.Value;
            if (integral.HasValue) r.sv_detail_value = integral.Value;
            var print = r.ToMemberTemplateData(Member);
            var printBuilder = Selvania.Common.Global.Ioc<IPrintBuilder>();
            printBuilder.MemberTemplateData = print;
            printBuilder.PrinterTemplateType = PrinterTemplateType.PrintofMemberRecharge;
            // The print builder comes from the IoC container and is told to use the member
            // recharge template before printing.
            printBuilder.Print();
        }
    }
}
