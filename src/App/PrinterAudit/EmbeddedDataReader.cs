/*
 * Loads a manifest resource of the executing assembly into a static byte array once, in the static
 * constructor, and offers typed reads at byte offsets into it. The other classes take their
 * numeric constants from these reads. The resource name is stored Base64-encoded and is decoded at
 * run time.
 */
namespace App.PrinterAudit
{
    using System;
    using System.IO;
    using System.Reflection;

	[System.Security.SecuritySafeCritical]
	internal class EmbeddedDataReader
	{
		public EmbeddedDataReader() { }

		static EmbeddedDataReader()
		{
            if (resourceBytes == null)
            {
                string tempEmbeddedDataName = "Rm1hLlByaW50aW5nJQ==";
                byte[] decoded = Convert.FromBase64String(tempEmbeddedDataName);
                tempEmbeddedDataName = System.Text.Encoding.UTF8.GetString(decoded, 0, decoded.Length);
                Stream rs = Assembly.GetExecutingAssembly().GetManifestResourceStream(tempEmbeddedDataName);
                resourceBytes = ResourceStreamReader.ReadBytes(97L, rs);
            }
		}

		internal readonly int baseOffset;
		internal static readonly byte[] resourceBytes;

		/// <summary>
		/// BitConverter uses the machine's byte order, and n must leave at least four bytes before
		/// the end of the array.
		/// </summary>
		internal static int ReadInt32(int n)
		{
			return BitConverter.ToInt32(resourceBytes, n);
		}

		internal static long ReadInt64(int n)
		{
			return BitConverter.ToInt64(resourceBytes, n);
		}

		internal static float ReadSingle(int n)
		{
			return BitConverter.ToSingle(resourceBytes, n);
		}

		internal static double ReadDouble(int n)
		{
			return BitConverter.ToDouble(resourceBytes, n);
		}

		internal static void ReadBlock(Array arr, int start)
		{
			int length = 0;
			// The length prefix takes 1, 2 or 4 bytes. With the high bit clear, one byte gives
			// 0–127. Top bits 10 give a 14-bit length, so 0x81 0x02 gives (0x01<<8)|0x02 = 258.
			// Top bits 11 give a 30-bit length.
			if ((resourceBytes[start] & 0x80) == 0)
			{
				length = resourceBytes[start];
				start++;
			}
			else if ((resourceBytes[start] & 0x40) == 0)
			{
				length = (resourceBytes[start] & 0x7f) << 8;
				length |= resourceBytes[start + 1];
				start += 2;
			}
			else
			{
				length = (resourceBytes[start] & 0x3f) << 24;
				length |= resourceBytes[start + 1] << 16;
				length |= resourceBytes[start + 2] << 8;
				length |= resourceBytes[start + 3];
				start += 4;
			}

			if (length < 1)
				return;

			// The copy always starts at offset 0 of arr, and arr must have room for length bytes.
			Buffer.BlockCopy(resourceBytes, start, arr, 0, length);
		}
	}
}
