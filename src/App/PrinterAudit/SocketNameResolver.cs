/*
 * Answers ISnmpReader reads by sending an ASCII text query over one UDP socket and picking one
 * colon-separated field of the reply. The socket is opened on the first read and then reused, and
 * replies are cached by key, until Dispose closes it.
 */
namespace App.PrinterAudit
{
    using Zenvivia.Printing;
    using System;
    using System.Collections.Specialized;
    using System.Net.Sockets;
    using System.Text;

    internal sealed class SocketNameResolver : ISnmpReader, IDisposable
    {
        private Socket socket;
        private readonly StringDictionary cache = new StringDictionary();
        private readonly byte[] buffer = new byte[100];

        internal SocketNameResolver()
        {
        }

        object ISnmpReader.Read(ResolveContext context, string name, string query, int timeout)
        {
            // These two names are never queried and always give null.
            if (name.Equals("printerName") || name.Equals("AuditDataCollectingApproach"))
            {
                return null;
            }
            if (this.socket == null)
            {
                this.socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                this.socket.Connect(context.Address, context.Port);
                this.socket.SendTimeout = context.SNMPRetryCount;
                this.socket.ReceiveTimeout = Convert.ToInt32(context.SNMPTimeout * 1000);
            }
            // query has the form "key,index", and a query with no comma or a non-numeric index
            // throws. Example: "abc,1" with reply "p:q:r" returns "q".
            string[] parts = query.Split(new char[] { ',' });
            string key = "SNMPv2-MIB::sysObjectID" + parts[0];
            // The cache key leaves out the index, so reads of other indices for the same key reuse
            // one reply.
            string value = this.cache[key];
            if (value == null)
            {
                this.socket.Send(Encoding.ASCII.GetBytes(key));
                int length = this.socket.Receive(this.buffer);
                value = Encoding.ASCII.GetString(this.buffer, 0, length);
                this.cache[key] = value;
            }
            char[] separator = new char[] { ':' };
            string[] fields = value.Split(separator);
            int index = int.Parse(parts[1]);
            // An index outside the reply's fields gives null rather than throwing.
            if ((index < 0) || (index >= fields.Length))
            {
                return null;
            }
            return fields[index];
        }

        void IDisposable.Dispose()
        {
            if (this.socket != null)
            {
                this.socket.Close();
                // Clearing the field lets a later Read open a new socket, and cached replies are
                // kept.
                this.socket = null;
            }
        }
    }
}
