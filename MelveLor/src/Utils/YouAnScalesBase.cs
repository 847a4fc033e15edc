/*
 * Declares P/Invoke entry points into the native pos_ad_dll.dll for an electronic scale, plus
 * structures laid out to match its data. The DLL is loaded on the first call to any of these
 * methods. A missing DLL or export therefore shows up at that call as DllNotFoundException or
 * EntryPointNotFoundException, not at startup. Each managed name drops the _stdcall suffix of its
 * export, and all of them use the stdcall convention.
 */
using System.Runtime.InteropServices;

namespace MelveLor.Utils
{
    /// <summary>
    /// 有安电子称 (UAN2S 08)
    /// </summary>
    public static class  YouAnScalesBase
    {
        #region ==dll==

        #region read_baseinfo_stdcall
        /// <summary>
        /// The argument is a raw IntPtr, so nothing is marshaled for it: the caller owns the memory
        /// it points to and must keep it valid for the duration of the call.
        /// </summary>
        [DllImport("pos_ad_dll.dll", EntryPoint = "read_baseinfo_stdcall", CallingConvention = CallingConvention.StdCall)]
        public static extern int read_baseinfo(System.IntPtr s);
        #endregion

        #region read_standard_stdcall
        [DllImport("pos_ad_dll.dll", EntryPoint = "read_standard_stdcall", CallingConvention = CallingConvention.StdCall)]
        public static extern int read_standard(System.IntPtr s);
        #endregion

        #region send_zero_stdcall
        [DllImport("pos_ad_dll.dll", EntryPoint = "send_zero_stdcall", CallingConvention = CallingConvention.StdCall)]
        public static extern int send_zero();
        #endregion

        #region Adpoweron_uan_stdcall
        [DllImport("pos_ad_dll.dll", EntryPoint = "Adpoweron_uan_stdcall", CallingConvention = CallingConvention.StdCall)]
        public static extern void Adpoweron_uan();
        #endregion

        #region Adpoweroff_uan_stdcall
        [DllImport("pos_ad_dll.dll", EntryPoint = "Adpoweroff_uan_stdcall", CallingConvention = CallingConvention.StdCall)]
        public static extern void Adpoweroff_uan();
        #endregion

        #region ClosePrinterEx_stdcall
        [DllImport("pos_ad_dll.dll", EntryPoint = "ClosePrinterEx_stdcall", CallingConvention = CallingConvention.StdCall)]
        public static extern int ClosePrinterEx();
        #endregion

        #region OpenPrinter_stdcall
        [DllImport("pos_ad_dll.dll", EntryPoint = "OpenPrinter_stdcall", CallingConvention = CallingConvention.StdCall)]
        public static extern int OpenPrinter();
        #endregion

        #endregion

        #region ==struct==

        #region EBalanceInfo
        /// <summary>
        /// With Pack = 1 and the default ANSI character set, the native size is 64 bytes: 12 for
        /// maxRange, 12 for the three single ints, 12 for resolution, then 4 + 4 + 20 bytes of
        /// text.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct EBalanceInfo
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public int[] maxRange;
            public int minRange;
            public int maxTare;
            public int maxPreTare;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public int[] resolution;
            /// <summary>
            /// ByValTStr counts the terminating null inside SizeConst, so at most 3 characters come
            /// through for each unit, and 19 for systemVersion.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 4)]
            public string weightUnit;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 4)]
            public string moneyUnit;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20)]
            public string systemVersion;
        }
        #endregion

        #region Standard
        /// <summary>
        /// Without a StructLayout attribute the struct is still sequential. Each char and each
        /// string character marshals as one ANSI byte, so it occupies 1 + 7 + 1 + 7 + 1 = 17 bytes
        /// with no padding.
        /// </summary>
        public struct Standard
        {
            public byte status;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 7)]
            public string net_weight;
            public char FixSeparator;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 7)]
            public string tare_weight;
            public char endflag;
        }
        #endregion

        #endregion
    }
}
