namespace Selvania.Interfaces.Enum
{
    /// <summary>
    /// Values of <see cref="IScalesReader.Status"/>. Int constants, because callers compare the status both with these
    /// and with plain numbers.
    /// </summary>
    public static class ReadingStatus
    {
        /// <summary>
        /// The scale is being read.
        /// </summary>
        public const int START = 1;
    }
}
