using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Serialization;
using App.PrinterAudit;
using Zenvivia.Printing.PrinterProcessors.StuffedCartridges;

namespace Zenvivia.Printing
{
    /// <summary>
    /// Centralizes common methods and variables that are required by multiple printing subsystems.
    /// </summary>
    public sealed class PrintingUtil
    {
        #region Member Variables

        /// <summary>
        /// Stores lists of values keyed by name.
        /// </summary>
        internal static Dictionary<string, string[]> ValueListTable = new Dictionary<string, string[]>
        {
            { StringTable.Lookup(708), new string[] { StringTable.Lookup(19873) } },
            { StringTable.Lookup(714), new string[] { StringTable.Lookup(19890), StringTable.Lookup(19911) } },
            { StringTable.Lookup(720), new string[] { StringTable.Lookup(19932), StringTable.Lookup(19953), StringTable.Lookup(19974), StringTable.Lookup(20009) } },
            { StringTable.Lookup(726), new string[] { StringTable.Lookup(20032), StringTable.Lookup(20053) } },
            { StringTable.Lookup(693), new string[] { StringTable.Lookup(20074), StringTable.Lookup(20095), StringTable.Lookup(20116) } },
            { StringTable.Lookup(699), new string[] { StringTable.Lookup(20153), StringTable.Lookup(20174), StringTable.Lookup(20195) } },
            { StringTable.Lookup(20228), new string[] { StringTable.Lookup(20233), StringTable.Lookup(20254) } },
            { StringTable.Lookup(20275), new string[] { StringTable.Lookup(20280), StringTable.Lookup(20301) } },
            { StringTable.Lookup(20322), new string[] { StringTable.Lookup(20327), StringTable.Lookup(20348), StringTable.Lookup(20369), StringTable.Lookup(20390) } },
            { StringTable.Lookup(20413), new string[] { StringTable.Lookup(20418), StringTable.Lookup(20441) } },
            { StringTable.Lookup(20480), new string[] { StringTable.Lookup(20485), StringTable.Lookup(20504) } },
            { StringTable.Lookup(20523), new string[] { StringTable.Lookup(20528) } },
            { StringTable.Lookup(20541), new string[] { StringTable.Lookup(20546) } },
            { StringTable.Lookup(20559), new string[] { StringTable.Lookup(9168) } },
            { StringTable.Lookup(20566), new string[] { StringTable.Lookup(20573), StringTable.Lookup(20596), StringTable.Lookup(20615) } },
            { StringTable.Lookup(20638), new string[] { StringTable.Lookup(20645), StringTable.Lookup(20668) } },
            { StringTable.Lookup(20691), new string[] { StringTable.Lookup(20698) } },
            { StringTable.Lookup(20705), new string[] { StringTable.Lookup(20712) } },
            { StringTable.Lookup(20727), new string[] { StringTable.Lookup(9168), StringTable.Lookup(20736) } },
            { StringTable.Lookup(20755), new string[] { StringTable.Lookup(20764) } },
            { StringTable.Lookup(20777), new string[] { StringTable.Lookup(20786) } },
            { StringTable.Lookup(20811), new string[] { StringTable.Lookup(20820) } },
            { StringTable.Lookup(20833), new string[] { StringTable.Lookup(20842) } },
            { StringTable.Lookup(20851), new string[] { StringTable.Lookup(20860) } },
            { StringTable.Lookup(20873), new string[] { StringTable.Lookup(20882) } },
            { StringTable.Lookup(20895), new string[] { StringTable.Lookup(20904) } },
            { StringTable.Lookup(20929), new string[] { StringTable.Lookup(20938) } },
            { StringTable.Lookup(20963), new string[] { StringTable.Lookup(20972) } },
            { StringTable.Lookup(20987), new string[] { StringTable.Lookup(20998) } },
            { StringTable.Lookup(21013), new string[] { StringTable.Lookup(21024) } },
            { StringTable.Lookup(21039), new string[] { StringTable.Lookup(21050) } },
            { StringTable.Lookup(21065), new string[] { StringTable.Lookup(21076) } },
            { StringTable.Lookup(21091), new string[] { StringTable.Lookup(21102) } },
            { StringTable.Lookup(21119), new string[] { StringTable.Lookup(21130) } }
        };

        /// <summary>
        /// Static constant storing a prefix that is used for retrieving embedded resources.
        /// </summary>
        public static readonly string EmbeddedDataResourcePrefix = StringTable.Lookup(19314);

        /// <summary>
        /// Stores a mapping between runtime data types versus the names of the files that hold them.
        /// </summary>
        private static Dictionary<PrinterManager.RuntimeDataType, string> printerRuntimeDataResources = new Dictionary<PrinterManager.RuntimeDataType, string>
        {
            {PrinterManager.RuntimeDataType.BasicCapabilities, StringTable.Lookup(21147)},
            {PrinterManager.RuntimeDataType.DetailedCapabilities, StringTable.Lookup(21172)},
            {PrinterManager.RuntimeDataType.Audit, StringTable.Lookup(21205)},
            {PrinterManager.RuntimeDataType.Notecard, StringTable.Lookup(21238)},
            {PrinterManager.RuntimeDataType.EventLog, StringTable.Lookup(21269)},
            {PrinterManager.RuntimeDataType.Diagnostics, StringTable.Lookup(21300)},
            {PrinterManager.RuntimeDataType.Webpage, StringTable.Lookup(21331)}
        };

        /// <summary>
        /// Stores a mapping between audit fields versus their descriptive texts.
        /// </summary>
        private static Dictionary<AuditField, string> auditFieldNames = new Dictionary<AuditField, string>
        {
            {AuditField.OutOfBand, StringTable.Lookup(21364)},
            {AuditField.PageCount, StringTable.Lookup(21670)},
            {AuditField.JobCount2, StringTable.Lookup(21729)},
            {AuditField.FaxCount, StringTable.Lookup(21812)},
            {AuditField.IgnoredSupply, StringTable.Lookup(22118)},
        };

        /// <summary>
        /// Stores the set of known device serial numbers that are not considered valid.
        /// </summary>
        public static readonly Dictionary<string, string> invalidDeviceSerialNumbers =
            new Dictionary<string, string>
            {
                { StringTable.Lookup(7215), null},
                { StringTable.Lookup(7185), null},
                { StringTable.Lookup(5352), null},
                { StringTable.Lookup(690), null},
                { StringTable.Lookup(19339), null},
                { StringTable.Lookup(6405), null},
                { StringTable.Lookup(19354), null},
                { StringTable.Lookup(19363), null},
                { StringTable.Lookup(19396), null},
                { StringTable.Lookup(19411), null},
                { StringTable.Lookup(19428), null},
                { StringTable.Lookup(19447), null},
                { StringTable.Lookup(19468), null},
                { StringTable.Lookup(19491), null},
                { StringTable.Lookup(19516), null},
                { StringTable.Lookup(696), null},
                { StringTable.Lookup(19527), null},
                { StringTable.Lookup(702), null},
                { StringTable.Lookup(708), null},
                { StringTable.Lookup(19548), null},
                { StringTable.Lookup(19569), null},
                { StringTable.Lookup(19584), null},
                { StringTable.Lookup(19615), null},
                { StringTable.Lookup(19668), null},
                { StringTable.Lookup(19679), null},
                { StringTable.Lookup(19692), null},
                { StringTable.Lookup(19715), null},
                { StringTable.Lookup(19740), null},
                { StringTable.Lookup(19757), null},
                { StringTable.Lookup(19766), null},
                { StringTable.Lookup(19785), null},
                { StringTable.Lookup(19812), null},
                { StringTable.Lookup(19835), null},
                { StringTable.Lookup(19858), null},
            };

        /// <summary>
        /// Stores the certificate callback used to validate certificates received
        /// from the HP LEDM web services.
        /// </summary>
        private static RemoteCertificateValidationCallback certificateValidationCallback = null;

        #endregion

        #region Methods

        /// <summary>
        /// Rounds the fractional part of a floating point value and adds it back to the value's integer part.
        /// </summary>
        /// <param name="source">The value to be "rounded" (and returned).</param>
        /// <param name="digits">The number of digits to retain after the decimal point.</param>
        /// <returns>The rounded value (if the specified source value is floating point else the non-rounded source value).</returns>
        public static object AddRoundedOffset(object source, int digits)
        {
            // Do not attempt to "round" null values.
            if (null != source)
            {
                // Apply the rounding only for floating point values.
                if ((typeof(double) == source.GetType()) || (typeof(float) == source.GetType()))
                {
                    // Store the original source value.
                    var originalSource = Convert.ToDouble(source);

                    // Store the "integer" portions of our original source value.
                    long originalSourceIntegerBase = (long)originalSource;

                    // Store the text of our original source value.
                    string originalSourceDecimalString = originalSource.ToString();

                    // Store the culture specific decimal point.
                    string decimalPoint = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;

                    // Initialize a string that will retrieve the decimal portions of our original source value.
                    string originalSourceDecimalInteger = String.Concat(decimalPoint, StringTable.Lookup(690));

                    // When we have decimal data...
                    if (originalSourceDecimalString.Contains(decimalPoint))
                    {
                        // The substring starts at the separator and keeps it, so 12.75 in a
                        // culture using "." gives ".75". The integer part comes from a cast that
                        // truncates toward zero (-12.75 gives -12), and the minus sign always lies
                        // before the separator. That is why the rounded fraction is negated again
                        // for negative values when the result is assembled. When ToString falls
                        // back to exponent notation for very large or small magnitudes, the text
                        // after the separator also carries the exponent.
                        originalSourceDecimalInteger = originalSourceDecimalString.Substring(originalSourceDecimalString.IndexOf(decimalPoint));
                    }

                    // Convert the decimal string to a number.
                    double originalSourceDecimal = double.Parse(String.Concat(StringTable.Lookup(690), originalSourceDecimalInteger));

                    // ...round the decimal portion...
                    double nearestIntegral = Math.Round(originalSourceDecimal, digits, MidpointRounding.AwayFromZero);

                    // ...and return our rounded value.
                    source = originalSourceIntegerBase + ((originalSource < 0) ? -nearestIntegral : nearestIntegral);
                }
            }

            // For double and float input the result is always a boxed double, because a long plus
            // a double yields a double; a float source therefore comes back as double. All other
            // types, including decimal and the integer types, pass through untouched. For floating
            // point input, digits must lie between 0 and 15 or Math.Round throws
            // ArgumentOutOfRangeException.
            return source;
        }

        /// <summary>
        /// Rounds the specified value and filters out values that match the ignored value or exceed the upper limit.
        /// </summary>
        /// <param name="source">The value to be validated.</param>
        /// <returns>The rounded value or null when the value is not accepted.</returns>
        internal static object ToValidDoubleOrNull(object source)
        {
            if (null != source)
            {
                // The unboxing cast to double holds only because AddRoundedOffset returns a boxed
                // double for double and float input. Any other type comes back unchanged, and the
                // cast then throws InvalidCastException (an int source of 5, for example).
                var sourceValidation = (double)(AddRoundedOffset(source, 0));

                // Ignore the excluded value.
                if (sourceValidation == EmbeddedDataReader.ReadDouble(13792))
                {
                    // The comparison is exact and uses the value after rounding to whole units.
                    return null;
                }

                // Ignore values above the upper limit.
                if (sourceValidation > EmbeddedDataReader.ReadDouble(13800))
                {
                    return null;
                }

                // The value is returned as a boxed double, never as the original numeric type.
                return sourceValidation;
            }

            return source;
        }

        /// <summary>
        /// Will convert the specified <paramref name="source"/> object to a strongly-typed object instance specified by its
        /// corresponding <paramref name="destinationType"/> mapping.
        /// </summary>
        /// <param name="source">The data to be converted.</param>
        /// <param name="destinationType">The target destination type.</param>
        /// <returns>The converted value or null when the source is null.</returns>
        public static object ConvertValue(object source, Type destinationType)
        {
            if (null == source)
            {
                return null;
            }

            // Apply any generic conversions first.
            if (destinationType == typeof(int))
            {
                // Rounding here applies midpoint-away-from-zero to the fraction before the
                // conversion. Convert on its own rounds a midpoint to the even integer, so 2.5
                // would become 2. Only double and float sources take this path; other sources
                // reach the explicit conversion below.
                if ((typeof(double) == source.GetType()) || (typeof(float) == source.GetType()))
                {
                    object roundedSource = PrintingUtil.AddRoundedOffset(source, 0);
                    return Convert.ChangeType(roundedSource, destinationType);
                }
            }

            // Dates are parsed with their specific formats.
            if (destinationType == typeof(DateTime))
            {
                // Dates go through their own parser before the general conversion, because the
                // general conversion would not accept the exact formats tried there.
                return ConvertToDateTime(source, destinationType);
            }

            // Perform an explicit conversion (will throw an exception if the conversion
            // cannot be made).
            return Convert.ChangeType(source, destinationType, CultureInfo.InvariantCulture);
        }

        private static object ConvertToDateTime(object sourceValue, Type destinationType)
        {
            DateTime dt;
            string srcStr = Convert.ToString(sourceValue);
            // The two exact formats are tried in order with the invariant culture, so the first
            // format wins when both could match. AllowInnerWhite tolerates extra white space
            // inside the text.
            if (DateTime.TryParseExact(srcStr, StringTable.Lookup(18505), CultureInfo.InvariantCulture, DateTimeStyles.AllowInnerWhite, out dt))
            {
                return dt;
            }
            else if (DateTime.TryParseExact(srcStr, StringTable.Lookup(18526), CultureInfo.InvariantCulture, DateTimeStyles.AllowInnerWhite, out dt))
            {
                return dt;
            }
            else
            {
                // A source that is already a DateTime passes through unchanged here. Text that
                // matches neither format is parsed with the invariant culture, and a
                // FormatException is thrown when that fails as well.
                return Convert.ChangeType(sourceValue, destinationType, CultureInfo.InvariantCulture);
            }

        }

        /// <summary>
        /// Reads the runtime data files that exist below the specified path prefix.
        /// </summary>
        /// <param name="prefix">The prefix used for all the runtime data file(s).</param>
        /// <returns>A mapping of each runtime data type versus its file content, or null when no file was found.</returns>
        public static Dictionary<PrinterManager.RuntimeDataType, byte[]> ReadRuntimeData(string prefix)
        {
            // Create a collection that will store a mapping of each runtime data type versus its content.
            Dictionary<PrinterManager.RuntimeDataType, byte[]> embeddedDatabaseData = new Dictionary<PrinterManager.RuntimeDataType, byte[]>();

            // For each of the runtime data type(s)...
            foreach (PrinterManager.RuntimeDataType runtimeDataType in printerRuntimeDataResources.Keys)
            {
                byte[] data = null;

                // Store our file path.
                string resource = Path.Combine(String.Concat(prefix, StringTable.Lookup(18543)), printerRuntimeDataResources[runtimeDataType]);

                // When the file exists...
                if (File.Exists(resource))
                {
                    // ...read its content.
                    data = File.ReadAllBytes(resource);

                    if (null != data)
                    {
                        embeddedDatabaseData.Add(runtimeDataType, data);
                    }
                }
            }

            // When we do not have any data...
            if (0 == embeddedDatabaseData.Count)
            {
                // ...signal an error.
                embeddedDatabaseData = null;

                // Callers receive null rather than an empty dictionary when no file exists.
                // Missing individual files are skipped without notice.
                return null;
            }

            return embeddedDatabaseData;
        }

        /// <summary>
        /// Loads an object stored with BinaryFormatter in the named manifest resource, scoped by this type.
        /// </summary>
        /// <param name="name">The resource name.</param>
        /// <returns>The deserialized object.</returns>
        public static object LoadEmbeddedObject(string name)
        {
            // The type argument scopes the resource name by this type's namespace, so the stream
            // read is "Zenvivia.Printing." followed by name. A missing resource yields a null
            // stream, and Deserialize then throws ArgumentNullException.
            using (Stream stream = typeof(PrintingUtil).Assembly.GetManifestResourceStream(typeof(PrintingUtil), name))
            {
                return new BinaryFormatter().Deserialize(stream);
            }
        }

        /// <summary>
        /// Static accessor for the audit field descriptions.
        /// </summary>
        /// <returns>A mapping of audit fields versus their descriptions.</returns>
        public static Dictionary<AuditField, string> GetAuditFieldNames()
        {
            // The shared dictionary itself is returned, not a copy, so changes made by a caller
            // are seen by every other caller.
            return auditFieldNames;
        }

        /// <summary>
        /// Combines the specified source text with a salt and, depending on the configured mode, hashes the result.
        /// </summary>
        /// <param name="source">The text to be hashed.</param>
        /// <param name="salt">A value to be combined with the specified <paramref name="source"/> data.</param>
        /// <returns>The Base64 encoded result, or the original source when hashing is disabled.</returns>
        public static string ComputeKeyedHash(string source, string salt)
        {
            int hashAlgorithm = EmbeddedDataReader.ReadInt32(13860);

            // The salting information...
            string algorithm = StringTable.Lookup(18562);
            // The Base64 round trip leaves saltBytes equal to the UTF-8 bytes of salt. The salt is
            // encoded before the mode check, so a null salt throws ArgumentNullException even when
            // hashing is disabled.
            string saltHashConvert = Convert.ToBase64String(Encoding.UTF8.GetBytes(salt));

            // Mode 0 returns the source text as is, neither salted nor encoded. Callers cannot
            // tell from the result alone which mode produced it.
            if (hashAlgorithm == 0)
            {
                return source;
            }

            // Store our source data.
            byte[] sourceBytes = Encoding.Unicode.GetBytes(source);
            byte[] saltBytes = Convert.FromBase64String(saltHashConvert);

            // Allocate a byte array large enough for both byte streams.
            byte[] saltedBytes = new byte[saltBytes.Length + sourceBytes.Length];

            // Initialize a byte array that will store our hashed bytes.
            byte[] hashedBytes = null;

            // Create our salted byte array...
            Buffer.BlockCopy(saltBytes, 0, saltedBytes, 0, saltBytes.Length);
            // The layout is the salt bytes followed by the source bytes. The source is UTF-16
            // while the salt is UTF-8, so salt "ab" with source "x" gives the four bytes 61 62 78
            // 00. Changing either encoding or the order changes every stored value.
            Buffer.BlockCopy(sourceBytes, 0, saltedBytes, saltBytes.Length, sourceBytes.Length);

            // When a hashed return value is configured...
            if (hashAlgorithm == EmbeddedDataReader.ReadInt32(13876))
            {
                // HashAlgorithm.Create returns null for an algorithm name it does not know, which
                // is why the result is checked before use.
                var cryptoServiceProvider = HashAlgorithm.Create(algorithm);

                // Ensure our cryptographic service provider has been instantiated...
                if (null == cryptoServiceProvider)
                {
                    throw new Exception("The specified cryptographic service provider could not be created.");
                }

                // ...store a hashed version of our salted data...
                var saltedHashedBytes = cryptoServiceProvider.ComputeHash(saltedBytes);

                hashedBytes = saltedHashedBytes;
            }
            else
            {
                // Any non-zero mode other than the configured hash mode returns the salted bytes
                // Base64 encoded but unhashed.
                hashedBytes = saltedBytes;
            }

            // Return our hashed string.
            return Convert.ToBase64String(hashedBytes);
        }

        /// <summary>
        /// This method will return the name of the method that called it (typically for use when logging).
        /// </summary>
        /// <returns>A prefix followed by the full type name and the method name of the caller.</returns>
        public static string GetCallerName()
        {
            string result = string.Empty;

            // Determine which method called us.
            var stackTrace = new System.Diagnostics.StackTrace();
            // Frame 0 is this method itself and frame 1 is its caller. If the JIT inlines the
            // caller, the frame may belong to a method further up the stack.
            var methodFrame = stackTrace.GetFrame(1);
            var methodPath = string.Concat
            (
                methodFrame.GetMethod().ReflectedType.FullName,
                StringTable.Lookup(5100),
                methodFrame.GetMethod().Name
            );

            result = string.Concat(result, StringTable.Lookup(18636), methodPath);

            return result;
        }

        /// <summary>
        /// Formats each byte of the encoded <paramref name="source"/> and joins the results with the specified separator.
        /// </summary>
        /// <param name="source">The text whose bytes are to be formatted.</param>
        /// <param name="separator">The separator placed between the formatted bytes.</param>
        /// <returns>The joined byte values or an empty string when there are no bytes.</returns>
        public static string JoinByteValues(string source, string separator)
        {
            string result = string.Empty;

            // UTF-8 turns each non-ASCII character into several bytes, so "é" yields two formatted
            // entries. A null source throws ArgumentNullException.
            byte[] data = Encoding.UTF8.GetBytes(source);

            // When we have bytes...
            if (data.Length > 0)
            {
                string[] encodedBytes = new string[data.Length];

                // ...format each of them...
                for (int i = 0; i < encodedBytes.Length; i++)
                {
                    encodedBytes[i] = string.Format(StringTable.Lookup(12174), data[i]);
                }

                // ...and join them.
                result = string.Join(separator, encodedBytes);
            }

            return result;
        }

        /// <summary>
        /// This method is used to decode an escaped text representation into a <see cref="string"/> instance.
        /// </summary>
        /// <param name="source">The escaped text.</param>
        /// <param name="textEncoding">The <see cref="Encoding"/> that is to be applied when decoding the specified <paramref name="source"/>.</param>
        /// <returns>The decoded <see cref="string"/> instance if the decode operation succeeded else the original <paramref name="source"/>.</returns>
        public static string DecodeEscapedText(string source, Encoding textEncoding)
        {
            // Create our regular expression engines.
            Regex pjlStringRegEx = new Regex(StringTable.Lookup(18674));
            Regex tokenizedDoubleNull = new Regex(StringTable.Lookup(18737));

            // Assume the specified source is not formatted in a special way.
            string result = source;

            try
            {
                // The pattern match runs on the normalized text, while the escape test below runs
                // on the raw source. A null source throws inside the try block, and the method
                // then returns null.
                Match pjlStringRegExMatch = pjlStringRegEx.Match(source.Normalize());

                // When the source is escaped...
                if (true == tokenizedDoubleNull.IsMatch(source))
                {
                    // ...when we have a match...
                    if (true == pjlStringRegExMatch.Success)
                    {
                        // ...convert our tokenized string back into a byte array...
                        var strBytes = new List<byte>();

                        // ...for each capture...
                        foreach (Capture strCapture in pjlStringRegExMatch.Groups[StringTable.Lookup(18742)].Captures)
                        {
                            // Each capture is parsed in the configured base. A value that does not
                            // fit a byte throws, and the catch below then returns the original
                            // source.
                            strBytes.Add(Convert.ToByte(strCapture.Value.Trim(), EmbeddedDataReader.ReadInt32(13920)));
                        }

                        // ...and decode our string using its original character encoding.
                        result = textEncoding.GetString(strBytes.ToArray());
                    }
                }
            }
            catch
            {
                // <ignore />
            }

            return result;
        }

        /// <summary>
        /// This method is used to convert a 64-bit unsigned number (stored in <see cref="string"/> format) to a byte array.
        /// </summary>
        /// <param name="source">The number stored in <see cref="string"/> format.</param>
        /// <param name="numberStyle">The number style of the <paramref name="source"/>.</param>
        /// <returns>A byte array representation of the number.</returns>
        public static byte[] ParseNumberToBytes(string source, NumberStyles numberStyle)
        {
            // Strip the prefix.
            source = source.Replace(StringTable.Lookup(1234), string.Empty);

            // Parsing throws OverflowException for negative values or values above ulong.MaxValue.
            // The prefix is removed wherever it occurs in the text, not only at the start.
            ulong decodedSignedInt64 = ulong.Parse(source, numberStyle);

            // GetBytes always yields eight bytes in machine order; on little-endian hardware 1
            // becomes 01 00 00 00 00 00 00 00.
            var result = BitConverter.GetBytes(decodedSignedInt64);

            return result;
        }

        /// <summary>
        /// This method decodes a serial number that is reported as a sequence of separated numeric character codes.
        /// </summary>
        /// <param name="source">The serial number data to be decoded.</param>
        /// <returns>The decoded serial number, or the original source when a part is not a character code.</returns>
        public static string NormalizeSerialNumber(string source)
        {
            string result = string.Empty;
            string originalSource = source;

            // For each of our parts...
            foreach (string pjlString in originalSource.Split(new char[] { (char)EmbeddedDataReader.ReadInt32(13900) }))
            {
                Regex base16Unicode = new Regex(StringTable.Lookup(18641));

                // ...and if the current part is a character code...
                if (true == base16Unicode.IsMatch(pjlString))
                {
                    // ConvertFromUtf32 throws for surrogate code points and for values above
                    // 0x10FFFF, and that exception reaches the caller.
                    int code = Convert.ToInt32(pjlString, EmbeddedDataReader.ReadInt32(13908));

                    // ...store the corresponding character...
                    result = string.Concat(result, char.ConvertFromUtf32(code));
                }
                else
                {
                    // ...else return our original source data.
                    return source;
                }
            }

            // Strip any leading detritus.
            while (true == PrinterAuditData.SNstringRegex.IsMatch(result))
            {
                // Each pass removes a fixed number of leading characters, and the loop ends only
                // once the pattern no longer matches the remaining text.
                result = result.Substring(EmbeddedDataReader.ReadInt32(13916));
            }

            return result;
        }

        /// <summary>
        /// This method is used to convert a hexadecimal string into a byte array.
        /// </summary>
        /// <param name="source">The hexadecimal string.</param>
        /// <returns>The decoded bytes.</returns>
        public static byte[] HexStringToBytes(string source)
        {
            var cleansedData = new List<byte>();

            // For each datum...
            for (int i = 0; i < source.Length; i += 2)
            {
                // The text is read in pairs of hex digits, so "0AFF" gives 0x0A, 0xFF. An odd
                // length makes the last Substring throw ArgumentOutOfRangeException, and a "0x"
                // prefix is not accepted.
                byte key = byte.Parse(source.Substring(i, 2), NumberStyles.HexNumber);

                cleansedData.Add(key);
            }

            var result = cleansedData.ToArray();

            return result;
        }

        /// <summary>
        /// Cleans up a string value that was read for the specified variable; values that are left empty are replaced by null.
        /// </summary>
        /// <param name="pjlVariable">The name of the variable the value was read for.</param>
        /// <param name="dataType">The destination <see cref="Type"/>.</param>
        /// <param name="dataValue">The value that is to be cleaned up.</param>
        public static void SanitizeValue(string pjlVariable, Type dataType, ref object dataValue)
        {
            if (null != dataValue)
            {
                if (dataType == typeof(string))
                {
                    try
                    {
                        // Only this one variable is decoded as a serial number. After decoding,
                        // dataValue holds a string whatever its original type.
                        if (true == string.Equals(pjlVariable, StringTable.Lookup(210)))
                        {
                            string chronoString = dataValue.ToString();

                            // Decode the serial number and strip the unwanted characters.
                            dataValue = PrintingUtil.NormalizeSerialNumber(chronoString).Replace(StringTable.Lookup(15559), string.Empty);
                        }

                        // ...and when we do not have a valid string value...
                        if (dataValue.ToString() == StringTable.Lookup(690))
                        {
                            // Because dataValue is passed by reference, the decoded value assigned
                            // above has already replaced the input by the time this check runs. An
                            // exception leaves whatever had been assigned so far.
                            dataValue = null;
                        }
                    }
                    catch
                    {
                        // <ignore />
                    }
                }
            }
        }

        /// <summary>
        /// Writes the specified table as separated text, quoting values that contain the separator, a quote or a line break.
        /// </summary>
        /// <param name="table">The table to be written.</param>
        /// <param name="includeHeader">True to write the column names as the first line.</param>
        /// <returns>The text of the table, or an empty string when the table is null.</returns>
        public static string TableToText(DataTable table, bool includeHeader)
        {
            if (table == null)
            {
                return string.Empty;
            }

            StringBuilder builder = new StringBuilder();
            // Convert.ToChar throws FormatException unless the looked-up text is exactly one
            // character long.
            char quote = Convert.ToChar(StringTable.Lookup(5232));
            // The list separator follows the current culture (for example "," or ";") and may be
            // longer than one character, which is why the trailing separator is removed by its
            // length.
            string separator = CultureInfo.CurrentCulture.TextInfo.ListSeparator;
            int columnCount = table.Columns.Count;

            if (includeHeader)
            {
                for (int column = 0; column < columnCount; column++)
                {
                    builder.Append(table.Columns[column].ColumnName);
                    builder.Append(separator);
                }

                // Remove the trailing separator.
                if (builder.Length >= separator.Length)
                {
                    builder.Length = builder.Length - separator.Length;
                }

                builder.Append(StringTable.Lookup(2899));
            }

            int rowCount = table.Rows.Count;

            for (int row = 0; row < rowCount; row++)
            {
                DataRow dataRow = table.Rows[row];

                for (int column = 0; column < columnCount; column++)
                {
                    if (!Convert.IsDBNull(dataRow[column]))
                    {
                        string text = dataRow[column].ToString();
                        // Embedded quotes are doubled, and a field holding a separator, quote or
                        // line break is also wrapped, so a"b becomes "a""b". Header names are
                        // written without this escaping.
                        string escapedText = text.Replace(quote.ToString(), string.Concat(quote.ToString(), quote.ToString()));

                        if ((text.IndexOf(separator) >= 0) || (text.IndexOf(quote) >= 0) || (text.IndexOfAny(new char[] { '\r', '\n' }) >= 0))
                        {
                            builder.Append(quote);
                            builder.Append(escapedText);
                            builder.Append(quote);
                        }
                        else
                        {
                            builder.Append(escapedText);
                        }
                    }

                    // DBNull cells still receive a separator, so the columns of every row stay
                    // aligned.
                    builder.Append(separator);
                }

                // Remove the trailing separator.
                if (builder.Length >= separator.Length)
                {
                    builder.Length = builder.Length - separator.Length;
                }

                builder.Append(StringTable.Lookup(2899));
            }

            return builder.ToString();
        }

        /// <summary>
        /// Writes the fields of the specified audit record as text: the preferred fields first, then the remaining
        /// fields and finally the fields of all grouped child records.
        /// </summary>
        /// <param name="data">The audit record.</param>
        /// <returns>The text of the audit record.</returns>
        public static string BuildAuditString(PrinterAuditData data)
        {
            // This dictionary serves both as the write order of the first pass and as the
            // exclusion set of the second, so a parent field is written at most once.
            Dictionary<AuditField, string> preferredFields = new Dictionary<AuditField, string>();
            preferredFields.Add(AuditField.SerialNumber, null);
            preferredFields.Add(AuditField.ModelName, null);
            preferredFields.Add(AuditField.Manufacturer, null);
            preferredFields.Add(AuditField.DeviceName, null);
            preferredFields.Add(AuditField.IpAddress, null);
            preferredFields.Add(AuditField.MacAddress, null);
            preferredFields.Add(AuditField.HostName, null);
            preferredFields.Add(AuditField.Location, null);
            preferredFields.Add(AuditField.Contact, null);
            preferredFields.Add(AuditField.FirmwareVersion, null);
            preferredFields.Add(AuditField.PageCount, null);
            preferredFields.Add(AuditField.PrintPageCount, null);
            preferredFields.Add(AuditField.CopyPageCount, null);
            preferredFields.Add(AuditField.FaxPageCount, null);
            preferredFields.Add(AuditField.ScanPageCount, null);
            preferredFields.Add(AuditField.SupplyType, null);

            string result = string.Empty;

            // Write the preferred fields first...
            foreach (AuditField field in preferredFields.Keys)
            {
                if (data[field] != null)
                {
                    result = string.Concat(result, field.ToString(), StringTable.Lookup(18757), data[field], StringTable.Lookup(5103));
                }
            }

            // ...then the remaining fields...
            AuditField[] fields = data.Fields;

            for (int i = 0; i < fields.Length; i++)
            {
                AuditField field = fields[i];

                if (!preferredFields.ContainsKey(field))
                {
                    if (data[field] != null)
                    {
                        result = string.Concat(result, field.ToString(), StringTable.Lookup(18757), data[field], StringTable.Lookup(5103));
                    }
                }
            }

            // ...and finally the fields of the grouped child records.
            foreach (KeyValuePair<AuditGroup, PrinterAuditData[]> group in data.Groups)
            {
                PrinterAuditData[] children = group.Value;

                for (int i = 0; i < children.Length; i++)
                {
                    PrinterAuditData child = children[i];
                    AuditField[] childFields = child.Fields;

                    for (int j = 0; j < childFields.Length; j++)
                    {
                        AuditField field = childFields[j];
                        // Child fields are written whether or not they hold a value; string.Concat
                        // turns a null value into empty text.
                        result = string.Concat(result, field.ToString(), StringTable.Lookup(18757), child[field], StringTable.Lookup(5103));
                    }
                }
            }

            return string.Concat(result, StringTable.Lookup(2899));
        }

        /// <summary>
        /// Saves the specified cartridge data as XML and, when requested, appends its text lines to a text file.
        /// </summary>
        /// <param name="databaseData">The cartridge data.</param>
        /// <param name="writeTextFile">True to also append the cartridge text lines to a text file.</param>
        public static void SaveStuffedCartridges(SerializableDictionary<string, StuffedCartridge> databaseData, bool writeTextFile)
        {
            // Ensure our database data is valid...
            if (null != databaseData)
            {
                // Specify an export directory...
                string exportDirectory = StringTable.Lookup(18762);

                // ...and when the directory does not exist...
                if (false == Directory.Exists(exportDirectory))
                {
                    // ...create it.
                    Directory.CreateDirectory(exportDirectory);
                }

                // The file name is joined by plain concatenation, so the directory text must end
                // with a path separator for the file to land inside it. XmlWriter.Create
                // overwrites an existing file.
                XmlWriter databaseFile = XmlWriter.Create(string.Concat(exportDirectory, StringTable.Lookup(18775)));

                try
                {
                    new XmlSerializer(typeof(SerializableDictionary<string, StuffedCartridge>)).Serialize(databaseFile, databaseData);
                }
                finally
                {
                    // Finish the document and clean up resources used, also when serializing fails.
                    databaseFile.Close();
                }

                // When the calling code is interested in the text file...
                if (true == writeTextFile)
                {
                    var exportPath = string.Concat(exportDirectory, StringTable.Lookup(18818));

                    // Iterate over all our cartridges...
                    foreach (StuffedCartridge cartridge in databaseData.Values)
                    {
                        if (null != cartridge)
                        {
                            // ...write the first line only into a new file...
                            if (false == File.Exists(exportPath))
                            {
                                // The header line is written only when the file is first created,
                                // and later saves append their lines below it. The column names
                                // therefore come from whichever cartridge created the file.
                                File.AppendAllText(exportPath, string.Concat(cartridge.PropertyNamesToCsv(), StringTable.Lookup(2899)));
                            }

                            // ...and append the cartridge line.
                            File.AppendAllText(exportPath, string.Concat(cartridge.ToCsv(), StringTable.Lookup(2899)));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Checks the supply related fields of the specified <see cref="PrinterAuditData"/> record.
        /// </summary>
        /// <param name="system">The source <see cref="PrinterAuditData"/>.</param>
        /// <returns>A value of true when one of the checked fields holds a value.</returns>
        public static bool HasEmptySupplyState(PrinterAuditData system)
        {
            if (null != system)
            {
                // A null record gives false. Any one of the three fields holding a value gives
                // true.
                if ((null != system[AuditField.MHSoftVersion]) || (null != system[AuditField.MHDate]))
                {
                    return true;
                }
                else
                {
                    return (null == system[AuditField.MHModelWebserver]) ? false : true;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Checks the audit related fields of the specified <see cref="PrinterAuditData"/> record.
        /// </summary>
        /// <param name="system">The source <see cref="PrinterAuditData"/>.</param>
        /// <returns>A value of true when only the last checked field holds a value.</returns>
        public static bool HasEmptyAuditState(PrinterAuditData system)
        {
            if (null != system)
            {
                // The result is true only when all five earlier fields are null and the last one
                // holds a value.
                if ((null == system[AuditField.MHSoftVersion]) && (null == system[AuditField.MHDate]))
                {
                    if (null == system[AuditField.LegacyComm300XLServices])
                    {
                        if (null == system[AuditField.LegacyDeviceId])
                        {
                            if (null == system[AuditField.LegacyPclIdSoftVersion])
                            {
                                if (null == system[AuditField.LegacyPclIdDevelopmentDate])
                                {
                                    return (null == system[AuditField.LegacyAnimalEchoString]) ? false : true;
                                }
                            }
                        }
                    }
                }

                return false;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Determines whether a supply is a marker supply.
        /// </summary>
        /// <param name="supply">The <see cref="PrinterAuditData"/> for a supply component.</param>
        /// <returns>A value of true when the supply type is one of the marker supply types.</returns>
        public static bool IsMarkerSupply(PrinterAuditData supply)
        {
            // The cast unboxes directly, so a missing value throws NullReferenceException and a
            // value boxed as any type other than int throws InvalidCastException.
            int supplyType = (int)supply[AuditField.SupplyType];

            if ((supplyType == EmbeddedDataReader.ReadInt32(14196)) ||
                (supplyType == EmbeddedDataReader.ReadInt32(14200)) ||
                (supplyType == EmbeddedDataReader.ReadInt32(14204)) ||
                (supplyType == EmbeddedDataReader.ReadInt32(14208)) ||
                (supplyType == EmbeddedDataReader.ReadInt32(14212)) ||
                (supplyType == EmbeddedDataReader.ReadInt32(14216)) ||
                (supplyType == EmbeddedDataReader.ReadInt32(14220)))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Determines whether the specified version matches the device described by the audit record.
        /// </summary>
        /// <param name="version">The version text to be checked.</param>
        /// <param name="system">The associated printer audit data record.</param>
        /// <returns>A value of true when the version matches.</returns>
        public static bool MatchesDeviceModel(string version, PrinterAuditData system)
        {
            // HasField is tested first so that the indexer is only read for records that define
            // the field.
            if (false == system.HasField(AuditField.TeriosUpdateSupportsMibs) || system[AuditField.TeriosUpdateSupportsMibs] == null)
            {
                return false;
            }

            string updateString = system[AuditField.TeriosUpdateSupportsMibs].ToString().Normalize();

            // A version containing the first marker is accepted without looking at the record
            // value. Otherwise the second marker requires the normalized value to match exactly,
            // using ordinal comparison. A null version throws NullReferenceException.
            if (false == version.Contains(StringTable.Lookup(18861)))
            {
                if (version.Contains(StringTable.Lookup(18896)))
                {
                    return string.Equals(updateString, StringTable.Lookup(18941));
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// Determines whether the specified device name contains one of the known name parts.
        /// </summary>
        /// <param name="deviceName">The device name.</param>
        /// <returns>A value of true when a known name part is contained.</returns>
        public static bool IsKnownDeviceName(string deviceName)
        {
            // Contains compares ordinally and is case-sensitive; a null name throws
            // NullReferenceException.
            return ((deviceName.Contains(StringTable.Lookup(18956))) || (deviceName.Contains(StringTable.Lookup(18993)))) ? true : false;
        }

        /// <summary>
        /// This method retrieves the content of the specified URL as a string.
        /// </summary>
        /// <param name="url">The fully qualified URL.</param>
        /// <param name="timeout">The timeout (in milliseconds) that the HttpWebResponse should wait before reporting a timeout error.</param>
        /// <returns>The content of the response.</returns>
        public static string GetOverHttp(string url, int timeout)
        {
            System.Net.CookieContainer cookieContainer = new System.Net.CookieContainer();
            // The cast throws InvalidCastException for URLs whose scheme does not produce an
            // HttpWebRequest, such as file URLs.
            System.Net.HttpWebRequest httpRequest = (System.Net.HttpWebRequest)System.Net.HttpWebRequest.Create(url);

            httpRequest.AllowWriteStreamBuffering = true;
            httpRequest.CookieContainer = cookieContainer;
            httpRequest.Pipelined = false;
            // With keep-alive and pipelining off, every call opens and closes its own connection.
            httpRequest.KeepAlive = false;
            // Timeout covers obtaining the response; reading the body afterwards is governed by
            // ReadWriteTimeout, which keeps its default.
            httpRequest.Timeout = timeout;
            // The delegate is created once and cached in the static field. Two threads racing here
            // only create two equivalent delegates.
            if (null == certificateValidationCallback)
            {
                certificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(ValidateRemoteCertificate);
            }

            // The callback is set on this request only and does not change the process-wide
            // setting in ServicePointManager.
            httpRequest.ServerCertificateValidationCallback = certificateValidationCallback;

            // GetResponse throws WebException for error status codes and timeouts, so this method
            // returns content only for successful responses.
            using (System.Net.HttpWebResponse httpResponse = (System.Net.HttpWebResponse)httpRequest.GetResponse())
            {
                // A charset name that Encoding does not know makes GetEncoding throw
                // ArgumentException.
                System.Text.Encoding httpResponseEncoding = System.Text.Encoding.GetEncoding(httpResponse.CharacterSet);

                using (System.IO.Stream httpResponseStream = httpResponse.GetResponseStream())
                {
                    using (System.IO.StreamReader httpStreamReader = new System.IO.StreamReader(httpResponseStream, httpResponseEncoding))
                    {
                        return httpStreamReader.ReadToEnd();
                    }
                }
            }
        }

        /// <summary>
        /// This method loads the specified XML data and returns the text of the first node matching the formatted XPath.
        /// </summary>
        /// <param name="xPath">path to the desired node.</param>
        /// <param name="source">A string of Xml data</param>
        /// <param name="index">index to insert into xPath</param>
        /// <returns>The text of the first matching node, or null when there is none or the data is invalid.</returns>
        public static string GetValueFromHpLEDM_Xml(string xPath, string source, int index)
        {
            try
            {
                XmlDocument workingDoc = new XmlDocument();
                // Without a resolver, external DTDs and entities are not fetched while the
                // document loads.
                workingDoc.XmlResolver = null;
                workingDoc.LoadXml(source);
                XmlNode nodeDoc = (XmlNode)workingDoc.DocumentElement;
                XmlNamespaceManager namespaceManager = new XmlNamespaceManager(workingDoc.NameTable);
                namespaceManager.AddNamespace(StringTable.Lookup(19026), StringTable.Lookup(19037));
                namespaceManager.AddNamespace(StringTable.Lookup(19185), StringTable.Lookup(19190));
                // The XPath is a composite format string with the index at {0}. Literal braces in
                // it must be doubled, otherwise string.Format throws and the method returns null.
                XmlNodeList nodeElements = nodeDoc.SelectNodes(string.Format(xPath, index), namespaceManager);

                foreach (XmlNode nodeElement in nodeElements)
                {
                    string nodeText = nodeElement.InnerText;

                    // Only the first match is used, and InnerText joins the text of all its
                    // descendants.
                    return nodeText;
                }

                return null;
            }
            catch (System.Exception)
            {
                // Malformed XML, a bad XPath and a missing node all produce the same null result.
                return null;
            }
        }

        /// <summary>
        /// Validates a given serial number to see if it qualifies as a valid number.
        /// </summary>
        /// <param name="serialNumber">The serial number to be evaluated.</param>
        /// <returns>Returns a value of true if the serial number is valid.</returns>
        public static bool IsValidSerialNumber(string serialNumber)
        {
            // The length check is strict, and it runs on the untrimmed text. The lookup in the
            // invalid list is an exact, case-sensitive match.
            if (false == string.IsNullOrEmpty(serialNumber))
            {
                // Verify the serial number exceeds the minimum length.
                if (serialNumber.Length > EmbeddedDataReader.ReadInt32(14276))
                {
                    // Verify the serial number does not exist in our list of known
                    // invalid serial numbers...
                    if (false == invalidDeviceSerialNumbers.ContainsKey(serialNumber))
                    {
                        // Verify the serial number is not the excluded value...
                        if (false == string.Equals(serialNumber.Trim(), StringTable.Lookup(19301)))
                        {
                            // Verify the serial number is not a repetition of a single character...
                            if (false == PrintingUtil.ContainsOnlyChar(serialNumber.Trim(), (char)EmbeddedDataReader.ReadInt32(14280)))
                            {
                                // Unlike the checks before it, this comparison runs on the
                                // untrimmed text.
                                if (false == PrintingUtil.ContainsOnlyChar(serialNumber, (char)EmbeddedDataReader.ReadInt32(14284)))
                                {
                                    // Serial number has passed all validity checks.
                                    return true;
                                }
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Evaluates a string to determine if the entire contents of the string
        /// are a repeated set of the same character.
        /// </summary>
        /// <param name="str">The string to be evaluated.</param>
        /// <param name="c">The character to evaluate against the string to determine
        /// if the string is a repetition of the character.</param>
        /// <returns>Returns a value of true if the character repeats for the entire
        /// length of the string; otherwise returns false.</returns>
        public static bool ContainsOnlyChar(string str, char c)
        {
            // An empty string returns true. A serial number made only of white space trims to
            // empty and is therefore rejected by the first repetition check.
            for (int i = 0; i < str.Length; i++)
            {
                if (false == str[i].Equals(c))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns the position of the specified field within the known audit fields.
        /// </summary>
        /// <param name="field">The associated <see cref="AuditField"/> definition.</param>
        /// <returns>Returns the associated <see cref="AuditField"/> ordinal value (or -1 when not found).</returns>
        public static int GetAuditFieldIndex(AuditField field)
        {
            return Array.IndexOf(PrinterAuditData.Values, field);
        }

        /// <summary>
        /// Returns the value type of the specified audit field.
        /// </summary>
        /// <param name="field">The <see cref="AuditField"/> to be looked up.</param>
        /// <returns>The value <see cref="Type"/> of the field.</returns>
        internal static Type GetAuditFieldType(AuditField field)
        {
            var ordinal = PrintingUtil.GetAuditFieldIndex(field);

            // GetAuditFieldIndex returns -1 for a field that is not listed, which makes this
            // lookup throw IndexOutOfRangeException. SharedValueTypes must stay parallel to
            // Values, entry for entry.
            return PrinterAuditData.SharedValueTypes[ordinal];
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Certificate validation callback used for the printer web service requests.
        /// </summary>
        /// <param name="source">The source to evaluate.</param>
        /// <param name="certificate">The certificate to evaluate.</param>
        /// <param name="chain">Chain data to evaluate.</param>
        /// <param name="sslPolicyError">The incoming policy error data.</param>
        /// <returns>True if the certificate is accepted.</returns>
        private static bool ValidateRemoteCertificate(object source, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyError)
        {
            return true;
        }

        #endregion
    }
}
