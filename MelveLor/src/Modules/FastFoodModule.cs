/*
 * Registers the fast-food flavour of the shared Selvania interfaces in a Ninject kernel, mapping
 * each interface to a Selvania.Catering type so that anything asking the kernel for it gets that
 * implementation. The entry page, socket, counter, more page and settlement controller are
 * singletons, built on first request and then shared. Every other binding uses Ninject's default
 * transient scope, which gives a new instance per request.
 */
using Selvania.Catering.FastFood.Views.Counter;
using Selvania.Catering.FastFood.Views.Home;
using Selvania.Catering.ViewModels.Commodity;
using Selvania.Catering.ViewModels.Counter;
using Selvania.Catering.Views.Bill;
using Selvania.Catering.Views.Commodity;
using Selvania.Catering.Views.More;
using Selvania.Catering.Views.Obvevik;
using Selvania.Catering.Views.Order;
using Selvania.Interfaces;
using Ninject.Modules;

namespace MelveLor.Modules
{
	/// <summary>
	/// ninject模块
	/// </summary>
	public sealed class FastFoodModule : NinjectModule
	{
		public override void Load()
		{
			Bind<IAppIndex>().To<AppIndex>().InSingletonScope();
			// The namespace is written out because Selvania.Catering.Utils is not among the
			// imported namespaces.
			Bind<IAppSocket>().To<Selvania.Catering.Utils.AppSocket>().InSingletonScope();

			Bind<ICounter>().To<CounterPage>().InSingletonScope();
			Bind<IMoreModule>().To<MorePage>().InSingletonScope();

			Bind<IProductModule>().To<ProductPage>();
			Bind<IProductPageViewModel>().To<ProductPageController>();

			Bind<IProductListModule>().To<ProductList>();

			Bind<IProductEditorModule>().To<ProductEditor>();
			Bind<IProductEditorViewModel>().To<ProductEditorController>();

			Bind<IObvevikModule>().To<ObvevikPage>();
			Bind<IInventoryManager>().To<Selvania.Catering.Utils.InventoryManager>();

			#region 列表
			Bind<IProductItem>().To<ProductItem>();
			Bind<IProductItemViewModel>().To<ProductItemController>();
			#endregion

			// Singleton, so every view that resolves ISettleViewModel works against the same
			// controller object and whatever state it holds.
			Bind<ISettleViewModel>().To<SettlementPageController>().InSingletonScope();

			Bind<IProductDetail>().To<Selvania.Catering.Views.Counter.ProductDetail>();

			Bind<IProductPackageDetail>().To<Selvania.Catering.Views.Counter.ProductPackageDetail>();
			Bind<IProductPackageSelector>().To<Selvania.Catering.Views.Counter.ProductPackageSelector>();
			Bind<IOrderPicker>().To<OrderPicker>();

			Bind<ISaleModule>().To<Sales>();
			Bind<IReturnModule>().To<Selvania.Catering.Views.Bill.Return>();
		}
	}
}
