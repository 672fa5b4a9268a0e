namespace Zenvivia.Printing
{
    public sealed partial class IPHelper
    {
        /// <summary>
        /// The address bytes as a number. With lowByteFirst the first byte is the least
        /// significant, as new IPAddress(long) reads it; otherwise the first byte is the most
        /// significant.
        /// </summary>
        internal static long ToNumber(byte[] bytes, bool lowByteFirst)
        {
            long value = 0L;
            for (int i = 0; i < bytes.Length; i++)
            {
                value = (value << 8) | bytes[lowByteFirst ? bytes.Length - 1 - i : i];
            }
            return value;
        }
    }
}
