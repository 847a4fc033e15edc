/*
 * Supplies the shared payment-method icons and order-status stamps as bitmaps that are loaded on
 * first use and then cached. Each property calls Load with a file name. Load looks the name up in
 * a dictionary under a lock. On the first request it builds the image from a pack URI, freezes it
 * and stores it, so later requests return the same instance.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Imaging;

namespace Selvania.Common
{
    /// <summary>
    /// 公共图片资源（支付方式图标、订单状态印章），来自程序的 Res/Images；每张图只加载一次
    /// </summary>
    public static class PublicResources
    {
        /// <summary>
        /// Keyed by file name without extension. The dictionary is also the lock object, so
        /// concurrent first requests for a name create only one image.
        /// </summary>
        private static readonly Dictionary<string, BitmapImage> images = new Dictionary<string, BitmapImage>();

        private static BitmapImage Load(string name)
        {
            lock (images)
            {
                BitmapImage image;
                if (images.TryGetValue(name, out image)) return image;
                image = new BitmapImage();
                image.BeginInit();
                image.UriSource = new Uri("pack://application:,,,/MelveLor;component/Res/Images/" + name + ".png", UriKind.Absolute);
                // OnLoad reads the whole file during EndInit, so the image does not depend on the
                // source stream afterwards.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.EndInit();
                // Frozen, so the image can be used from any thread.
                image.Freeze();
                images[name] = image;
                return image;
            }
        }

        public static BitmapImage ImageOfCash => Load("Cash");
        public static BitmapImage ImageOfStatedCard => Load("StatedCard");
        public static BitmapImage ImageOfScanCode => Load("ScanCode");
        public static BitmapImage ImageOfWeChat => Load("WeChat");
        public static BitmapImage ImageOfAlipay => Load("Alipay");
        public static BitmapImage ImageOfBankCard => Load("BankCard");
        public static BitmapImage ImageOfKouBei => Load("KouBei");
        public static BitmapImage ImageOfShanHui => Load("ShanHui");
        public static BitmapImage ImageOfMeiTuan => Load("MeiTuan");
        public static BitmapImage ImageOfCoupon => Load("Coupon");
        public static BitmapImage ImageOfCredit => Load("Credit");
        public static BitmapImage ImageOfWaitForConfirm => Load("WaitForConfirm");
        public static BitmapImage ImageOfWaitForDeliver => Load("WaitForDeliver");
        public static BitmapImage ImageOfCompleted => Load("Completed");
    }
}
