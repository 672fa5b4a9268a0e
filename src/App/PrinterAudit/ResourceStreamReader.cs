namespace App.PrinterAudit
{
    using System.IO;

    internal static class ResourceStreamReader
    {
        /// <summary>
        /// The stream's bytes as they are; the key is not applied.
        /// </summary>
        internal static byte[] ReadBytes(long key, Stream stream)
        {
            MemoryStream bytes = new MemoryStream();
            stream.CopyTo(bytes);
            return bytes.ToArray();
        }
    }
}
