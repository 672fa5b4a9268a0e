/*
 * Expands or counts address expressions of four forms, tried in this order: CIDR "address/prefix",
 * printer host names matched by a regex, four space-separated octet lists, and "start-end" ranges.
 * AddAddresses puts each resulting IPAddress as a key of a Hashtable, or the expression string
 * itself for host names and unparsed range starts. Hashtable.Add therefore throws on an entry seen
 * before. CountIPs gives the number of entries without building them, using ParseCidr for CIDR and
 * CountRange for ranges.
 */
namespace Zenvivia.Printing
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Net;
    using System.Text.RegularExpressions;

    public sealed partial class IPHelper
    {
        private static readonly string pattern;
        private static readonly Regex printerHostNameRegex;

        static IPHelper()
        {
            // The pattern joins three anchored alternatives. Each is an optional run of dotted
            // labels, a fixed stem, then at least one more character from lowercase letters,
            // digits, '.', '-' or ':'. The Regex has no IgnoreCase option, so host names with
            // uppercase letters match none of them.
            string[] parts = new string[] { 
                @"^([a-z0-9_\-]+\.)*?mucpdrint[0-9a-z]+", @"[a-z0-9.\-:]+$", @"|^([a-z0-9_\-]+\.)*?imu\-[0-9a-z]{1,6}", @"[a-z0-9.\-:]+$", @"|^([a-z0-9_\-]+\.)*?(bm|cem|ofp|les|tsl|mtm|in1|for)-[a-z0-9]{4,10}", @"[a-z0-9.\-:]+$"
             };
            pattern = string.Join("", parts);
            printerHostNameRegex = new Regex(pattern);
        }

        public IPHelper()
        {
        }

        private static void AddAddresses(string expression, Hashtable addresses)
        {
            // A CIDR expression is rewritten as "first-last" from ParseCidr and expanded by the
            // range branch; no other form is tried for it.
            if (expression.Split(new char[] { '/' }).Length == 2)
            {
                List<IPAddress> range = ParseCidr(expression);
                if ((range != null) && (range.Count == 2))
                {
                    AddAddresses(range[0].ToString() + "-" + range[1].ToString(), addresses);
                }
                return;
            }
            if (printerHostNameRegex.IsMatch(expression))
            {
                // A printer host name is one entry.
                addresses.Add(expression, null);
                return;
            }
            if (expression.Split(new char[] { ' ' }).Length == 4)
            {
                // Each of the four space-separated fields is one octet position. Within a field,
                // ';' separates items and "a-b" is an inclusive range, so "1;3" gives 1 and 3, and
                // "5-7" gives 5, 6 and 7. Convert.ToUInt32 throws on a non-numeric item.
                string[] octets = expression.Split(new char[] { ' ' });
                ArrayList[] values = new ArrayList[octets.Length];
                for (int i = 0; i < values.Length; i++)
                {
                    values[i] = new ArrayList();
                    string[] items = octets[i].Split(new char[] { ';' });
                    foreach (string item in items)
                    {
                        string[] bounds = item.Split(new char[] { '-' });
                        uint first = Convert.ToUInt32(bounds[0]);
                        for (uint value = first; value <= ((bounds.Length == 2) ? Convert.ToUInt32(bounds[1]) : first); value++)
                        {
                            values[i].Add(value);
                        }
                    }
                }
                int[] positions = new int[values.Length];
                while (true)
                {
                    string[] parts = new string[values.Length];
                    for (int j = 0; j < parts.Length; j++)
                    {
                        parts[j] = values[j][positions[j]].ToString();
                    }
                    addresses.Add(IPAddress.Parse(string.Join(".", parts)), null);
                    int index = positions.Length - 1;
                    // Fields already at their last value reset to 0 and carry left; when the first
                    // field overflows, every combination has been added.
                    while (positions[index] >= (values[index].Count - 1))
                    {
                        positions[index] = 0;
                        if (--index < 0)
                        {
                            return;
                        }
                    }
                    positions[index]++;
                }
            }
            // Only a start that parses as an address is expanded; otherwise the whole expression
            // is added as one string entry at the end. An unparsable end throws from
            // IPAddress.Parse, and an expression matching no form adds nothing.
            string[] ends = expression.Split(new char[] { '-' });
            if (ends.Length == 2)
            {
                IPAddress start = null;
                if (IPAddress.TryParse(ends[0], out start))
                {
                    IPAddress end = IPAddress.Parse(ends[1]);
                    byte[] buffer = start.GetAddressBytes();
                    // An end below the start gives no address, as CountRange counts none.
                    if (StructuralComparisons.StructuralComparer.Compare(buffer, end.GetAddressBytes()) > 0)
                    {
                        return;
                    }
                    while (true)
                    {
                        IPAddress current = ToIPAddress(buffer);
                        addresses.Add(current, null);
                        if (current.Equals(end))
                        {
                            return;
                        }
                        for (int k = buffer.Length - 1; k >= 0; k--)
                        {
                            if (++buffer[k] != 0)
                            {
                                break;
                            }
                        }
                    }
                }
                addresses.Add(expression, null);
            }
        }

        public static long CountIPs(string[] expressions)
        {
            long total = 0L;
            // A null or empty array gives 0, and each expression is trimmed before counting.
            if ((expressions != null) && (expressions.Length > 0))
            {
                foreach (string expression in expressions)
                {
                    total += CountIPs(expression.Trim());
                }
            }
            return total;
        }

        public static long CountIPs(string expression)
        {
            long count = 0L;
            // After the CIDR count the later checks still run. An address/prefix string has no
            // spaces and no '-', so they normally add nothing to it.
            if (expression.Split(new char[] { '/' }).Length == 2)
            {
                List<IPAddress> range = ParseCidr(expression);
                if (range != null)
                {
                    if (range.Count == 2)
                    {
                        long rangeCount = CountRange(range[0].GetAddressBytes(), range[1].GetAddressBytes());
                        count += rangeCount;
                    }
                }
            }
            if (printerHostNameRegex.IsMatch(expression))
            {
                // A printer host name counts as one entry.
                return count + 1L;
            }
            if (expression.Split(new char[] { ' ' }).Length == 4)
            {
                string[] octets = expression.Split(new char[] { ' ' });
                ArrayList[] values = new ArrayList[octets.Length];
                for (int i = 0; i < values.Length; i++)
                {
                    values[i] = new ArrayList();
                    string[] items = octets[i].Split(new char[] { ';' });
                    foreach (string item in items)
                    {
                        string[] bounds = item.Split(new char[] { '-' });
                        uint first = Convert.ToUInt32(bounds[0]);
                        for (uint value = first; value <= ((bounds.Length == 2) ? Convert.ToUInt32(bounds[1]) : first); value++)
                        {
                            values[i].Add(value);
                        }
                    }
                }
                // Counts the same combinations AddAddresses would build, so "10 0 1;2 5-6" gives
                // 4.
                int[] positions = new int[values.Length];
                while (true)
                {
                    count += 1L;
                    int index = positions.Length - 1;
                    while (positions[index] >= (values[index].Count - 1))
                    {
                        positions[index] = 0;
                        if (--index < 0)
                        {
                            return count;
                        }
                    }
                    positions[index]++;
                }
            }
            string[] ends = expression.Split(new char[] { '-' });
            if (ends.Length == 2)
            {
                IPAddress start = null;
                if (IPAddress.TryParse(ends[0], out start))
                {
                    IPAddress end = null;
                    if (IPAddress.TryParse(ends[1], out end))
                    {
                        long rangeCount = CountRange(start.GetAddressBytes(), end.GetAddressBytes());
                        count += rangeCount;
                    }
                }
                else
                {
                    count += 1L;
                }
            }
            return count;
        }

        private static long CountRange(byte[] start, byte[] end)
        {
            long count = 0L;
            if (IsAscendingRange(start, end))
            {
                count = end[3] - start[3] + 1;
                if ((end[2] - start[2]) <= 0xff)
                {
                    count += (end[2] - start[2]) * 0x100;
                }
                if ((end[1] - start[1]) <= 0xff)
                {
                    count += ((end[1] - start[1]) * 0x100) * 0x100;
                }
                if ((end[0] >= start[0]) && ((end[0] - start[0]) <= 0xff))
                {
                    count += ((long) ((end[0] - start[0]) * 0x100)) * 0x100L*0x100;
                }
            }
            return count;
        }

        private static bool IsAscendingRange(byte[] start, byte[] end)
        {
            // Returns true when start is not above end, comparing bytes from the first, so equal
            // addresses count as ascending. Null or non-4-byte arrays, IPv6 included, give false.
            if ((start == null) || (end == null))
            {
                return false;
            }
            if ((start.Length != 4) || (end.Length != 4))
            {
                return false;
            }
            for (int i = 0; i < 4; i++)
            {
                if (start[i] != end[i])
                {
                    return start[i] < end[i];
                }
            }
            return true;
        }

        private static IPAddress ToIPAddress(byte[] bytes)
        {
            // Four bytes are joined as dotted text and parsed; other lengths, such as 16 for IPv6,
            // go to the IPAddress byte constructor.
            if (bytes.Length == 4)
            {
                string[] parts = new string[bytes.Length];
                for (int i = 0; i < parts.Length; i++)
                {
                    parts[i] = bytes[i].ToString();
                }
                return IPAddress.Parse(string.Join(".", parts));
            }
            return new IPAddress(bytes);
        }

        private static List<IPAddress> ParseCidr(string cidr)
        {
            List<IPAddress> result = new List<IPAddress>();
            List<string> parts = new List<string>(cidr.Trim().Split(new char[] { '/' }, 2, StringSplitOptions.RemoveEmptyEntries));
            try
            {
                result.Add(IPAddress.Parse(parts[0]));
            }
            catch (Exception)
            {
                // An unparsable address gives null, and both callers then add or count nothing for
                // the CIDR.
                return null;
            }
            try
            {
                // The prefix length is clamped to 0..32. The second address is built with ToNumber
                // from the first address and a mask of 2^(32 - prefix) - 1, so prefix 30 gives
                // mask 3. A missing or non-numeric prefix makes the catch add the first address
                // again, giving a one-address range.
                long prefixLength = Math.Max(0, Math.Min(0x20, Convert.ToInt32(parts[1])));
                result.Add(new IPAddress(ToNumber(result[0].GetAddressBytes(), true) + ToNumber(new IPAddress((long) (Math.Pow(2.0, 0x20 - prefixLength) - 1.0)).GetAddressBytes(), false)));
            }
            catch (Exception)
            {
                result.Add(result[0]);
            }
            return result;
        }

        public static bool IsIpV6(IPAddress ipAddress)
        {
            if (ipAddress == null)
            {
                return false;
            }
            // Only link-local, multicast and site-local IPv6 addresses return true; a global IPv6
            // address or any IPv4 address gives false.
            return (ipAddress.IsIPv6LinkLocal || ipAddress.IsIPv6Multicast || ipAddress.IsIPv6SiteLocal);
        }
    }
}
