// Stand-in for the URF_o_base_ wrapper of the MIFARE RF card reader's native driver, as called by
// Selvania.Common URFHelper. It answers as a machine with no reader attached: rf_init returns no device handle
// (URFHelper treats icdev <= 0 as "设备连接失败"), and every call that needs the device returns an
// error code (non-zero). The hex/ASCII conversions need no device and do their work.
using System;
using CardReaders;

namespace URF_o_base_
{
    /// <summary>
    /// Device-level functions: open/close the port, beep, status, keys, conversions.
    /// </summary>
    public static class URFCommon
    {
        /// <summary>No reader: rf_init returns this instead of a device handle (> 0).</summary>
        public const int NoDevice = -1;

        /// <summary>Opens the reader on the COM port; a handle > 0, or NoDevice.</summary>
        public static int rf_init(short port, int baud)
        {
            return NoDevice;
        }

        public static int rf_exit(int icdev)
        {
            return NoDevice;
        }

        public static int rf_beep(int icdev, int msec)
        {
            return NoDevice;
        }

        /// <summary>0 and the status in <paramref name="status"/> when a reader answers.</summary>
        public static int rf_get_status(int icdev, byte[] status)
        {
            return NoDevice;
        }

        /// <summary>Loads a sector key (mode 0 = key A, 1 = key B) into the reader.</summary>
        public static int rf_load_key(int icdev, byte mode, int secnr, byte[] key)
        {
            return NoDevice;
        }

        /// <summary>Packs <paramref name="length"/> ASCII hex chars into length / 2 bytes.</summary>
        public static void a_hex(byte[] ascii, byte[] hex, int length)
        {
            HexCodec.AsciiToHex(ascii, hex, length);
        }

        /// <summary>Expands <paramref name="length"/> bytes into 2 * length ASCII hex chars.</summary>
        public static void hex_a(byte[] hex, byte[] ascii, int length)
        {
            HexCodec.HexToAscii(hex, ascii, length);
        }
    }

    /// <summary>
    /// Card-level functions of the S50 (MIFARE) card: select, authenticate, read/write blocks.
    /// </summary>
    public static class URF
    {
        /// <summary>Selects the card in the field; 0 and its tag type when one answers.</summary>
        public static int rf_card(int icdev, int mode, out uint tagType)
        {
            tagType = 0;
            return URFCommon.NoDevice;
        }

        public static int rf_authentication(int icdev, int mode, int secnr)
        {
            return URFCommon.NoDevice;
        }

        public static int rf_read(int icdev, int blocknr, byte[] data)
        {
            return URFCommon.NoDevice;
        }

        public static int rf_write(int icdev, int blocknr, byte[] data)
        {
            return URFCommon.NoDevice;
        }

        /// <summary>Changes a sector's key A, access bits and key B.</summary>
        public static int rf_changeb3(int icdev, int secnr, byte[] keyA, int b0, int b1, int b2, int b3, int bk, byte[] keyB)
        {
            return URFCommon.NoDevice;
        }
    }
}
