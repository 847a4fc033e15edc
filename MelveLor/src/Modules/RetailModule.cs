/*
 * Registers the retail flavour of the shared Selvania interfaces in Ninject, binding them to
 * Selvania.Retail types. The two modules bind many of the same interfaces. Loading both into one
 * kernel would leave those interfaces with two unconditional bindings, and Ninject then cannot
 * resolve a single instance of them.
 */
using Selvania.Interfaces;
using Selvania.Retail.Utils;
using Selvania.Retail.ViewModels.Commodity;
using Selvania.Retail.ViewModels.Counter;
using Selvania.Retail.Views.Bill;
using Selvania.Retail.Views.Commodity;
using Selvania.Retail.Views.Counter;
using Selvania.Retail.Easy.Views.Home;
using Selvania.Retail.Views.More;
using Selvania.Retail.Views.Order;
using Ninject.Modules;

namespace MelveLor.Modules
{
	/// <summary>
	/// ninject模块
	/// </summary>
	public sealed class RetailModule : NinjectModule
	{
		public override void Load()
		{
			// This follows the fast-food module's singleton layout, with types from the
			// Selvania.Retail namespaces.
			Bind<IAppIndex>().To<AppIndex>().InSingletonScope();
			Bind<IAppSocket>().To<AppSocket>().InSingletonScope();

			Bind<ICounter>().To<CounterPage>().InSingletonScope();
			Bind<IMoreModule>().To<MorePage>().InSingletonScope();

			Bind<IProductModule>().To<ProductPage>();
			Bind<IProductPageViewModel>().To<ProductPageController>();

			Bind<IProductListModule>().To<ProductList>();

			Bind<IProductEditorModule>().To<ProductEditor>();
			Bind<IProductEditorViewModel>().To<ProductEditorController>();

			Bind<IInventoryManager>().To<Selvania.Retail.Utils.InventoryManager>();

			#region 列表
			Bind<IProductItem>().To<ProductItem>();
			Bind<IProductItemViewModel>().To<ProductItemController>();
			#endregion

			Bind<ISettleViewModel>().To<SettlementPageController>().InSingletonScope();

			Bind<IProductDetail>().To<ProductDetail>();

			// IProductPackageDetail is bound to the retail counter ProductDetail view, whereas the
			// fast-food module uses a separate ProductPackageDetail type.
			Bind<IProductPackageDetail>().To<Selvania.Retail.Views.Counter.ProductDetail>();
			Bind<IOrderPicker>().To<OrderPicker>();

			Bind<ISaleModule>().To<Sales>();
			Bind<IReturnModule>().To<Selvania.Retail.Views.Bill.Return>();
		}
	}
}
