// Stand-in for the outside SNMP library (not served by any registry): written for this build from
// its callers, not the vendor's code.
namespace NetToolWorks.Snmp
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    /// <summary>
    /// The BER encoding that SNMP messages use: tag, length and content.
    /// </summary>
    internal static class Ber
    {
        public const byte Integer = 0x02;
        public const byte OctetString = 0x04;
        public const byte Null = 0x05;
        public const byte ObjectIdentifier = 0x06;
        public const byte Sequence = 0x30;
        public const byte IpAddress = 0x40;
        public const byte Counter32 = 0x41;
        public const byte Gauge32 = 0x42;
        public const byte TimeTicks = 0x43;
        public const byte Counter64 = 0x46;
        public const byte NoSuchObject = 0x80;
        public const byte NoSuchInstance = 0x81;
        public const byte EndOfMibView = 0x82;

        public static byte[] Encode(byte tag, params byte[][] parts)
        {
            MemoryStream content = new MemoryStream();
            foreach (byte[] part in parts)
            {
                content.Write(part, 0, part.Length);
            }
            MemoryStream result = new MemoryStream();
            result.WriteByte(tag);
            int length = (int)content.Length;
            if (length < 0x80)
            {
                result.WriteByte((byte)length);
            }
            else
            {
                byte[] lengthBytes = EncodeUnsigned(length);
                result.WriteByte((byte)(0x80 | lengthBytes.Length));
                result.Write(lengthBytes, 0, lengthBytes.Length);
            }
            content.WriteTo(result);
            return result.ToArray();
        }

        /// <summary>
        /// Two's complement in the fewest bytes.
        /// </summary>
        public static byte[] EncodeInteger(long value)
        {
            List<byte> bytes = new List<byte>();
            do
            {
                bytes.Insert(0, (byte)value);
                value >>= 8;
            } while (!((value == 0 && (bytes[0] & 0x80) == 0) || (value == -1 && (bytes[0] & 0x80) != 0)));
            return bytes.ToArray();
        }

        /// <summary>
        /// A dotted OID, with or without a leading dot; the first two arcs share one byte.
        /// </summary>
        public static byte[] EncodeOid(string oid)
        {
            string[] parts = oid.Trim().TrimStart('.').Split('.');
            ulong[] arcs = Array.ConvertAll(parts, ulong.Parse);
            if (arcs.Length < 2)
            {
                throw new FormatException("An OID needs at least two arcs: " + oid);
            }
            List<byte> bytes = new List<byte>();
            for (int i = 1; i < arcs.Length; i++)
            {
                ulong arc = i == 1 ? arcs[0] * 40 + arcs[1] : arcs[i];
                List<byte> arcBytes = new List<byte>();
                arcBytes.Add((byte)(arc & 0x7f));
                for (arc >>= 7; arc != 0; arc >>= 7)
                {
                    arcBytes.Insert(0, (byte)(0x80 | (arc & 0x7f)));
                }
                bytes.AddRange(arcBytes);
            }
            return bytes.ToArray();
        }

        /// <summary>
        /// Reads one element at offset and moves offset past it.
        /// </summary>
        public static byte[] Read(byte[] data, ref int offset, out byte tag)
        {
            tag = data[offset++];
            int length = data[offset++];
            if ((length & 0x80) != 0)
            {
                int count = length & 0x7f;
                length = 0;
                for (int i = 0; i < count; i++)
                {
                    length = (length << 8) | data[offset++];
                }
            }
            byte[] content = new byte[length];
            Array.Copy(data, offset, content, 0, length);
            offset += length;
            return content;
        }

        public static long ReadInteger(byte[] bytes)
        {
            long value = (bytes.Length > 0 && (bytes[0] & 0x80) != 0) ? -1 : 0;
            foreach (byte b in bytes)
            {
                value = (value << 8) | b;
            }
            return value;
        }

        public static string ReadOid(byte[] bytes)
        {
            List<string> arcs = new List<string>();
            ulong arc = 0;
            foreach (byte b in bytes)
            {
                arc = (arc << 7) | (ulong)(b & 0x7f);
                if ((b & 0x80) != 0)
                {
                    continue;
                }
                if (arcs.Count == 0)
                {
                    ulong first = Math.Min(arc / 40, 2);
                    arcs.Add(first.ToString());
                    arc -= first * 40;
                }
                arcs.Add(arc.ToString());
                arc = 0;
            }
            return string.Join(".", arcs.ToArray());
        }

        private static byte[] EncodeUnsigned(int value)
        {
            List<byte> bytes = new List<byte>();
            for (; value != 0; value >>= 8)
            {
                bytes.Insert(0, (byte)value);
            }
            return bytes.ToArray();
        }
    }
}
