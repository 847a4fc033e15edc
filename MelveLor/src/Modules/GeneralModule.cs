/*
 * Registers the interfaces the application shell uses whatever the business flavour: keyboard,
 * main window, secondary screen, printers, network, scales and order readers, input dialogs, sync
 * managers, and the member, bill, order, print and settings pages. None of the interfaces bound
 * here shares a name with those in FastFoodModule or RetailModule, so this module can be loaded
 * into the same kernel as either. Bindings ending in InSingletonScope yield one instance per
 * kernel, built on first request. The rest are transient, so each request, such as opening a
 * dialog again, builds a new object.
 */
using MelveLor.Utils;
using MelveLor.View.Bill;
using MelveLor.View.Controls;
using MelveLor.View.Counter;
using MelveLor.View.Home;
using MelveLor.View.Keyboard;
using MelveLor.View.Login;
using MelveLor.View.More;
using MelveLor.View.More.Error;
using MelveLor.View.More.Keyboard;
using MelveLor.View.More.SystemManagement;
using MelveLor.View.More.Update;
using MelveLor.View.Order;
using MelveLor.View.Print;
using MelveLor.View.Synchronize;
using MelveLor.ViewModel.Home;
using MelveLor.ViewModel.More;
using Selvania.Interfaces;
using Selvania.WPF.Controls;
using Ninject.Modules;
using ILocalConfigManager = Selvania.Interfaces.ILocalConfigManager;
using IScalesReader = Selvania.Interfaces.IScalesReader;
using IUserManager = Selvania.Interfaces.IUserManager;
using IMemberRecharge = Selvania.Interfaces.IMemberRecharge;
using CouponSelector = MelveLor.View.Member.CouponSelector;
using MemberPicker = MelveLor.View.Member.MemberPicker;
using MemberRechargeMini = MelveLor.View.Member.MemberRechargeMini;
using NewMember = MelveLor.View.Member.NewMember;

namespace MelveLor.Modules
{
	/// <summary>
	/// ninject模块
	/// </summary>
	public sealed class GeneralModule : NinjectModule
    {
        public override void Load()
        {
            // The hardware and shell services bound below are shared. A second request for, say,
            // INetPrinter returns the object built by the first request, so any state it holds
            // carries across callers, and any transient dependency injected into it is created
            // once and kept for its lifetime.
            Bind<IAppKeyboard>().To<AppKeyboard>().InSingletonScope();
	        Bind<IAppMain>().To<AppMain>().InSingletonScope();
	        Bind<IAppIndexViewModel>().To<AppIndexController>().InSingletonScope();
	        Bind<ISecondaryScreen>().To<SecondaryScreen>().InSingletonScope();
	        Bind<INetPrinter>().To<NetPrinter>().InSingletonScope();
	        Bind<IMenuItemMini>().To<MenuItemMini>().InSingletonScope();
	        Bind<INetwork>().To<Network>().InSingletonScope();
	        // The settlement view is a singleton, like the ISettleViewModel controller in the
	        // fast-food and retail modules, so each of them exists once per kernel.
	        Bind<ISettle>().To<SettlementPageIPadStyle>().InSingletonScope();
	        // From here on, except for IScalesReader and IOrderReader, bindings are transient:
	        // dialogs such as IConfirm or IInputNumber start from a fresh instance every time they
	        // are resolved.
	        Bind<IChangePassword>().To<ChangePassword>();
	        Bind<ICalendar>().To<Calendar>();
	        Bind<IScalesReader>().To<ScalesReader>().InSingletonScope();
	        Bind<IOrderReader>().To<OrderReader>().InSingletonScope();
	        Bind<IConfirm>().To<Confirm>();
	        Bind<IInputNumber>().To<InputNumber>();
	        Bind<IInputText>().To<InputText>();
	        Bind<IInputPassword>().To<InputPassword>();
	        // The partly qualified name resolves against the enclosing MelveLor namespace, giving
	        // MelveLor.View.Controls.Loading.
	        Bind<ILoading>().To<View.Controls.Loading>();
	        Bind<IScanCode>().To<ScanCode>();
	        Bind<ISetPassword>().To<SetPassword>();
	        Bind<ITextPrompt>().To<TextPrompt>();
	        Bind<IPrintBuilder>().To<PrintBuilder>();
	        Bind<INumberKeypad>().To<NumberKeypad>();

	        Bind<IProductWeighting>().To<ProductWeighting>();
	        Bind<IProductManager>().To<SyncProduct>();
	        Bind<ILocalConfigManager>().To<SyncLocalConfig>();
	        Bind<IUserManager>().To<SyncUserConfig>();
	        Bind<INewCategory>().To<NewCategory>();
	        Bind<INewProduct>().To<NewProduct>();
	        Bind<IMemberModule>().To<View.Member.MemberMain>();
	        Bind<IBillModule>().To<BillMain>();
            Bind<IOrderModule>().To<OrderMain>();
            Bind<IHandoverModule>().To<Connect>();
            Bind<IPrintModule>().To<PrintMain>();
            Bind<IShopInfoModule>().To<ShopInfo>();
            Bind<ISettingModule>().To<SystemManagementMain>();
            Bind<IHotKeyModule>().To<HotKeySetting>();
            Bind<IUpdateModule>().To<UpdateMain>();
            Bind<IOrderNoticeRecardModule>().To<OrderNoticeRecardPage>();
            Bind<IErrorModule>().To<ErrorLogPage>();
            Bind<IRenewalFeeModule>().To<RenewalFee>();
            Bind<IPrintLabelModule>().To<PrintLabel>();
            Bind<IPrintRecordModule>().To<PrintRecordPage>();
            Bind<IMorePageViewModel>().To<MorePageController>();
            Bind<IProductSelector>().To<ProductSelector>();
            Bind<ICouponSelector>().To<CouponSelector>();
            Bind<IMemberPicker>().To<MemberPicker>();
            Bind<IMemberRecharge>().To<MemberRechargeMini>();
            Bind<INewMember>().To<NewMember>();
            Bind<IOrderFlyout>().To<OrderFlyout>();
            Bind<IBillFlyout>().To<BillFlyout>();
        }
    }
}
