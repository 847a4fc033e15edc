/*
 * Sets up the Ninject kernel in two stages. LoadModules runs at startup: it derives the catering
 * and neutral flags from the industry, then loads the general module and one industry module.
 * BindMode runs once the user's and machine's settings are known, and replaces the counter and
 * home bindings for dinner or easy mode. BindMode reads the IsCatering flag that LoadModules sets,
 * so LoadModules must run first.
 */
using MelveLor.Modules;
using Ninject;
using Selvania.Common;
using Selvania.Interfaces;
using Selvania.Model;

namespace MelveLor
{
    /// <summary>
    /// 启动：按行业加载 Ninject 模块；登录后按正餐、简易模式改绑收银台与首页
    /// </summary>
    internal static class AppStart
    {
        /// <summary>
        /// 加载通用模块与行业模块（配置 IndustryName），并设置由行业决定的开关
        /// </summary>
        public static void LoadModules(StandardKernel kernel, IndustryType industry, Setting setting)
        {
            // Only the catering industry and its neutral variant count as catering; every other
            // industry value goes down the retail path.
            setting.IsCatering = industry == IndustryType.cache_name_catering || industry == IndustryType.cache_name_catering_neutral;
            // The neutral (unbranded) industries only change the window title.
            setting.IsOEM = industry == IndustryType.cache_name_catering_neutral || industry == IndustryType.cachae_name_supermarket_neutral;

            // The general module is always loaded, then exactly one industry module: the fast-food
            // module for catering, the retail module for everything else.
            kernel.Load(new GeneralModule());
            if (setting.IsCatering) kernel.Load(new FastFoodModule());
            else kernel.Load(new RetailModule());
        }

        /// <summary>
        /// 正餐（IsDinner，用户配置）与简易模式（IsEasy，本机配置）在登录、同步后才知道：在首次取首页与收银台之前改绑。
        /// 切换模式会重启程序，所以每个进程只改绑一次。
        /// </summary>
        public static void BindMode(StandardKernel kernel, Setting setting)
        {
            // Dinner mode applies only to catering and easy mode only to retail. Any other
            // combination, such as catering with IsEasy set, keeps the bindings from LoadModules.
            if (setting.IsCatering && setting.IsDinner) BindDinner(kernel);
            else if (!setting.IsCatering && setting.IsEasy) BindEasy(kernel);
        }

        /// <summary>
        /// 正餐：桌台收银、带餐台的首页、餐台管理
        /// </summary>
        private static void BindDinner(StandardKernel kernel)
        {
            // Rebind replaces the fast-food module's binding for each service, and all three
            // dinner services are switched together.
            kernel.Rebind<ICounter>().To<Selvania.Catering.Views.Counter.CounterPage>().InSingletonScope();
            kernel.Rebind<IAppIndex>().To<Selvania.Catering.Views.Home.AppIndex>().InSingletonScope();
            kernel.Rebind<ITableManager>().To<Selvania.Catering.Views.Counter.TableManager>().InSingletonScope();
        }

        /// <summary>
        /// 简易零售：简易收银台与其首页控制器（首页 RetailModule 已绑定 Selvania.Retail.Easy 的 AppIndex）
        /// </summary>
        private static void BindEasy(StandardKernel kernel)
        {
            // Only the counter and the home view model change here; IAppIndex keeps the binding
            // from the retail module.
            kernel.Rebind<ICounter>().To<Selvania.Retail.Easy.Views.Counter.CounterPage>().InSingletonScope();
            kernel.Rebind<IAppIndexViewModel>().To<Selvania.Retail.Easy.ViewModels.Home.AppIndexController>().InSingletonScope();
        }
    }
}
