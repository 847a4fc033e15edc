using System;
using System.Drawing;

namespace Selvania.Common
{
    /// <summary>
    /// 单位换算。WPF 的长度单位是 1/96 英寸（与设备无关的像素）
    /// </summary>
    public static class UnitConverter
    {
        /// <summary>
        /// 屏幕水平DPI
        /// </summary>
        public static readonly double dpi_x;
        /// <summary>
        /// 屏幕垂直DPI
        /// </summary>
        public static readonly double dpi_y;
        /// <summary>
        /// 1厘米合多少WPF单位（水平）
        /// </summary>
        public static readonly double cm_x = 96d / 2.54d;
        /// <summary>
        /// 1磅(pt)合多少WPF单位（水平）
        /// </summary>
        public static readonly double pt_x = 96d / 72d;
        /// <summary>
        /// 1磅(pt)合多少WPF单位（垂直）
        /// </summary>
        public static readonly double pt_y = 96d / 72d;

        static UnitConverter()
        {
            dpi_x = dpi_y = 96d;
            try
            {
                using (Graphics g = Graphics.FromHwnd(IntPtr.Zero))
                {
                    dpi_x = g.DpiX;
                    dpi_y = g.DpiY;
                }
            }
            catch (Exception)
            {
                // No screen (or no GDI+): the WPF default of 96 stays.
            }
        }

        /// <summary>
        /// WPF单位换算为 dpi 下的像素
        /// </summary>
        public static double WpfToPx(double value, double dpi)
        {
            return value * dpi / 96d;
        }
    }
}
