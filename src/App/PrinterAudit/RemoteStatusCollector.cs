/*
 * Fills audit fields that are expected but came back empty. It sends ASCII text queries over UDP
 * to the device's address and port and takes a named regex group from each reply. Two tables are
 * loaded from embedded resources when the type initializes: OidMaps, one hashtable per OID prefix
 * length, and Definitions, which maps each audit field to a query key and a Regex. Collect gathers
 * the empty fields and looks up the device's system OID in OidMaps to get a multiplier for the
 * receive timeout. It then queries each field over one socket, caching replies by key. Any
 * exception while querying ends the remaining queries silently, and the socket is closed in every
 * case.
 */
namespace App.PrinterAudit
{
    using Zenvivia.Printing;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Net.Sockets;
    using System.Text;
    using System.Text.RegularExpressions;

    internal sealed class RemoteStatusCollector : IAuditHandler
    {
        private Logger logger;

        internal RemoteStatusCollector(Logger logger)
        {
            this.logger = logger;
        }

        private static readonly Hashtable[] OidMaps = (Hashtable[])PrintingUtil.LoadEmbeddedObject(PrintingUtil.EmbeddedDataResourcePrefix + ".OidGenMap.dat");
        private static readonly Hashtable Definitions = (Hashtable)PrintingUtil.LoadEmbeddedObject(PrintingUtil.EmbeddedDataResourcePrefix + ".GenSnmpDefinitions.dat");

        /// <summary>
        /// Finds the longest prefix, from min(part count, map count + 5) parts down to 6, so the
        /// most specific entry wins. An entry "x:NoSuchObject" gives null.
        /// </summary>
        private static object LookupOid(string oid)
        {
            string[] parts = oid.ToLower().Split(new char[] { '.' });
            // OidMaps[i] holds prefixes of i + 6 parts. Example: with 10 maps, "1.3.6.1.4.1.9.5"
            // (8 parts) is tried at 8, 7 and 6 parts in maps 2, 1 and 0. Prefixes shorter than 6
            // parts are never looked up.
            for (int length = Math.Min(parts.Length, OidMaps.Length + 5); length >= 6; length--)
            {
                object mapped;
                Hashtable map = OidMaps[length - 6];
                if ((map != null) && ((mapped = map[string.Join(".", parts, 0, length)]) != null))
                {
                    // Entries have the form "name:value" and the part after the colon is returned,
                    // so an entry without a colon throws here.
                    string[] values = ((string) mapped).Split(new char[] { ':' });
                    if ((values.Length == 2) && values[1].Equals("NoSuchObject"))
                    {
                        return null;
                    }
                    return values[1];
                }
            }
            return null;
        }

        private static string QueryToken(Socket socket, object[] definition, StringDictionary cache, byte[] buffer)
        {
            // definition[0] is the query key and definition[1] the Regex, which must define a
            // group named token.
            string key = (string) definition[0];
            string response = cache[key];
            // A reply is fetched once per key for the cache passed in, so fields sharing a key
            // cost one round trip.
            if (response == null)
            {
                socket.Send(Encoding.ASCII.GetBytes("SNMPv2-MIB::sysObjectID" + key));
                // One datagram is read into the caller's 100-byte buffer, and only the received
                // length is decoded.
                int length = socket.Receive(buffer);
                response = Encoding.ASCII.GetString(buffer, 0, length);
                cache[key] = response;
            }
            Match match = ((Regex) definition[1]).Match(response);
            if (match.Success)
            {
                return match.Groups["token"].ToString();
            }
            return null;
        }

        /// <summary>
        /// Re-fetches only fields that HasField reports but that are null or a boxed int 0. A long 0
        /// or a string "0" does not count.
        /// </summary>
        void IAuditHandler.Collect(ResolveContext context, string prefix, PrinterAuditData data, int timeout, string deviceName, string[] fieldOids, Dictionary<PrinterManager.RuntimeDataType, byte[]> runtimeData)
        {
            Queue queue = new Queue(Definitions.Count);
            foreach (AuditField field in Definitions.Keys)
            {
                if (data.HasField(field) && ((data[field] == null) || 0.Equals(data[field])))
                {
                    queue.Enqueue(field);
                }
            }
            if (queue.Count != 0)
            {
                object mapped;
                string systemOid = data[AuditField.SystemOid] as string;
                // The lookup needs a Model field and a string system OID; otherwise nothing is
                // queried, even when fields are empty.
                if (data.HasField(AuditField.Model) && (systemOid != null))
                {
                    string systemOidPrefix = data[AuditField.SystemOidPrefix] as string;
                    string key = (systemOidPrefix == null) ? systemOid : ("<" + systemOidPrefix + ">" + systemOid);
                    if ((mapped = LookupOid(key)) != null)
                    {
                        Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                        try
                        {
                            socket.Connect(context.Address, context.Port);
                            // timeout is taken in seconds and turned into milliseconds.
                            socket.SendTimeout = timeout * 1000;
                            // The receive timeout in milliseconds is SNMPTimeout times the number
                            // from the OidMaps entry; for example, 2 and "3" give 6. A non-numeric
                            // entry throws and is caught below.
                            socket.ReceiveTimeout = Convert.ToInt32(context.SNMPTimeout * Convert.ToInt32(mapped));
                            StringDictionary cache = new StringDictionary();
                            byte[] buffer = new byte[100];
                            foreach (AuditField field in queue)
                            {
                                string token = QueryToken(socket, (object[]) Definitions[field], cache, buffer);
                                if (token != null)
                                {
                                    // A token is written as a string, replacing the null or 0;
                                    // fields whose reply does not match keep their old value.
                                    data[field] = token;
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }
                        finally
                        {
                            socket.Close();
                        }
                    }
                }
            }
        }
    }
}
