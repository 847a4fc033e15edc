// Stand-in for the IC / IC4442 wrappers of the 4442 contact-card reader's native driver, as called
// by Selvania.Common ICHelper (which names them without a using, so they sit in the global namespace). It
// answers as a machine with no reader attached: ic_init and auto_init return no device handle
// (ICHelper treats icdev <= 0 as "打开串口失败！"), and every call that needs the device returns an
// error code (non-zero). lib_ver and the hex/ASCII conversions need no device and do their work.
using System.Text;
using CardReaders;

/// <summary>
/// Device-level functions: open/close the port, status, version, beep, conversions.
/// </summary>
public static class IC
{
    /// <summary>No reader: ic_init / auto_init return this instead of a device handle (> 0).</summary>
    public const int NoDevice = -1;

    /// <summary>Error code of every call that needs the device.</summary>
    public const short NoDeviceStatus = -1;

    private const string LibraryVersion = "CardReaders stand-in, no reader";

    /// <summary>Writes the driver library's version (ASCII, zero-terminated) into the buffer.</summary>
    public static short lib_ver(byte[] version)
    {
        var text = Encoding.ASCII.GetBytes(LibraryVersion);
        int count = System.Math.Min(text.Length, version.Length - 1);
        for (int i = 0; i < version.Length; i++)
            version[i] = i < count ? text[i] : (byte)0;
        return 0;
    }

    /// <summary>Opens the reader on the COM port; a handle > 0, or NoDevice.</summary>
    public static int ic_init(short port, int baud)
    {
        return NoDevice;
    }

    /// <summary>Like ic_init, searching the baud rate itself; a handle > 0, or NoDevice.</summary>
    public static int auto_init(short port, int baud)
    {
        return NoDevice;
    }

    public static short ic_exit(int icdev)
    {
        return NoDeviceStatus;
    }

    /// <summary>0 and the card status in <paramref name="status"/> when a reader answers.</summary>
    public static short get_status(int icdev, byte[] status)
    {
        return NoDeviceStatus;
    }

    /// <summary>0 and the reader's hardware version in <paramref name="version"/>.</summary>
    public static short srd_ver(int icdev, int length, byte[] version)
    {
        return NoDeviceStatus;
    }

    public static short dv_beep(int icdev, short time)
    {
        return NoDeviceStatus;
    }

    /// <summary>Packs <paramref name="length"/> ASCII hex chars into length / 2 bytes.</summary>
    public static short asc_hex(byte[] ascii, byte[] hex, int length)
    {
        HexCodec.AsciiToHex(ascii, hex, length);
        return 0;
    }

    /// <summary>Expands <paramref name="length"/> bytes into 2 * length ASCII hex chars.</summary>
    public static short hex_asc(byte[] hex, byte[] ascii, int length)
    {
        HexCodec.HexToAscii(hex, ascii, length);
        return 0;
    }
}

/// <summary>
/// Functions of the 4442 memory card: read/write main memory, check/read/write the security code
/// and read the error counter.
/// </summary>
public static class IC4442
{
    /// <summary>Reads the security-code error counter (attempts left).</summary>
    public static short rsct_4442(int icdev, out byte counter)
    {
        counter = 0;
        return IC.NoDeviceStatus;
    }

    /// <summary>Reads <paramref name="length"/> bytes of main memory from <paramref name="offset"/>.</summary>
    public static short srd_4442(int icdev, int offset, int length, byte[] data)
    {
        return IC.NoDeviceStatus;
    }

    /// <summary>Writes <paramref name="length"/> bytes of main memory at <paramref name="offset"/>.</summary>
    public static short swr_4442(int icdev, int offset, int length, byte[] data)
    {
        return IC.NoDeviceStatus;
    }

    /// <summary>Reads the security code.</summary>
    public static short rsc_4442(int icdev, int length, byte[] code)
    {
        return IC.NoDeviceStatus;
    }

    /// <summary>Checks the security code; 0 when it matches.</summary>
    public static short csc_4442(int icdev, int length, byte[] code)
    {
        return IC.NoDeviceStatus;
    }

    /// <summary>Writes a new security code (after csc_4442 succeeded).</summary>
    public static short wsc_4442(int icdev, int length, byte[] code)
    {
        return IC.NoDeviceStatus;
    }
}
