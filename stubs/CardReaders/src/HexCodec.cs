// Stand-in for the card-reader driver libraries: the hex/ASCII conversions they export, which need
// no device.
namespace CardReaders
{
    /// <summary>
    /// Packs ASCII hex text into bytes and back, within the bounds of the given buffers.
    /// </summary>
    internal static class HexCodec
    {
        private const string Digits = "0123456789ABCDEF";

        /// <summary>
        /// Packs <paramref name="length"/> ASCII hex chars into length / 2 bytes, e.g. "12AB" gives
        /// 0x12 0xAB. Chars past the end of the input count as '0', so an empty input clears the
        /// output; a char that is not a hex digit counts as 0.
        /// </summary>
        public static void AsciiToHex(byte[] ascii, byte[] hex, int length)
        {
            for (int i = 0; i < length / 2 && i < hex.Length; i++)
                hex[i] = (byte)((Nibble(ascii, 2 * i) << 4) | Nibble(ascii, 2 * i + 1));
        }

        /// <summary>
        /// Expands <paramref name="length"/> bytes into 2 * length upper-case ASCII hex chars,
        /// e.g. 0x12 0xAB gives "12AB".
        /// </summary>
        public static void HexToAscii(byte[] hex, byte[] ascii, int length)
        {
            for (int i = 0; i < length && i < hex.Length; i++)
            {
                if (2 * i < ascii.Length)
                    ascii[2 * i] = (byte)Digits[hex[i] >> 4];
                if (2 * i + 1 < ascii.Length)
                    ascii[2 * i + 1] = (byte)Digits[hex[i] & 0x0F];
            }
        }

        private static int Nibble(byte[] ascii, int index)
        {
            if (index >= ascii.Length)
                return 0;
            char c = (char)ascii[index];
            if (c >= '0' && c <= '9')
                return c - '0';
            if (c >= 'a' && c <= 'f')
                return c - 'a' + 10;
            if (c >= 'A' && c <= 'F')
                return c - 'A' + 10;
            return 0;
        }
    }
}
