// Stand-in for the outside SNMP library (not served by any registry): written for this build from
// its callers, not the vendor's code.
namespace NetToolWorks.Snmp
{
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading;

    /// <summary>
    /// Sends SNMPv2c GET, GETNEXT and GETBULK requests for one OID to one agent over UDP. A
    /// request is sent again up to retries times; when no answer comes within timeout ms after the
    /// last one, the SocketException of the timeout is thrown.
    /// </summary>
    public sealed class SnmpSession
    {
        private const byte GetRequest = 0xa0;
        private const byte GetNextRequest = 0xa1;
        private const byte Response = 0xa2;
        private const byte GetBulkRequest = 0xa5;
        private static int lastRequestId;
        private readonly IPEndPoint endPoint;
        private readonly string community;

        public SnmpSession(IPEndPoint endPoint, string community)
        {
            this.endPoint = endPoint;
            this.community = community;
        }

        public SnmpVariableWrapper Get(string oid, int timeout, int retries, out SnmpErrorStatus status)
        {
            return Request(GetRequest, oid, timeout, retries, out status);
        }

        public SnmpVariableWrapper GetNext(string oid, int timeout, int retries, out SnmpErrorStatus status)
        {
            return Request(GetNextRequest, oid, timeout, retries, out status);
        }

        /// <summary>
        /// No non-repeaters and one repetition, so the answer is the first variable after oid.
        /// </summary>
        public SnmpVariableWrapper GetBulk(string oid, int timeout, int retries, out SnmpErrorStatus status)
        {
            return Request(GetBulkRequest, oid, timeout, retries, out status);
        }

        private SnmpVariableWrapper Request(byte pduType, string oid, int timeout, int retries, out SnmpErrorStatus status)
        {
            int requestId = Interlocked.Increment(ref lastRequestId) & 0x7fffffff;
            byte[] message = Ber.Encode(Ber.Sequence,
                Ber.Encode(Ber.Integer, Ber.EncodeInteger(1)),
                Ber.Encode(Ber.OctetString, Encoding.ASCII.GetBytes(community)),
                Ber.Encode(pduType,
                    Ber.Encode(Ber.Integer, Ber.EncodeInteger(requestId)),
                    Ber.Encode(Ber.Integer, Ber.EncodeInteger(0)),
                    Ber.Encode(Ber.Integer, Ber.EncodeInteger(pduType == GetBulkRequest ? 1 : 0)),
                    Ber.Encode(Ber.Sequence, Ber.Encode(Ber.Sequence, Ber.Encode(Ber.ObjectIdentifier, Ber.EncodeOid(oid)), Ber.Encode(Ber.Null)))));

            using (UdpClient client = new UdpClient(endPoint.AddressFamily))
            {
                client.Connect(endPoint);
                client.Client.ReceiveTimeout = timeout;
                for (int attempt = 0; ; attempt++)
                {
                    client.Send(message, message.Length);
                    try
                    {
                        while (true)
                        {
                            IPEndPoint remote = null;
                            SnmpVariableWrapper variable;
                            if (TryReadResponse(client.Receive(ref remote), requestId, out status, out variable))
                            {
                                return variable;
                            }
                        }
                    }
                    catch (SocketException e) when (e.SocketErrorCode == SocketError.TimedOut && attempt < retries)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// False for a message that answers another request; the first variable binding otherwise.
        /// </summary>
        private static bool TryReadResponse(byte[] data, int requestId, out SnmpErrorStatus status, out SnmpVariableWrapper variable)
        {
            byte tag;
            int offset = 0;
            byte[] message = Ber.Read(data, ref offset, out tag);
            offset = 0;
            Ber.Read(message, ref offset, out tag);
            Ber.Read(message, ref offset, out tag);
            byte[] pdu = Ber.Read(message, ref offset, out tag);
            status = SnmpErrorStatus.SNMP_ERROR_NONE;
            variable = null;
            offset = 0;
            if (tag != Response || Ber.ReadInteger(Ber.Read(pdu, ref offset, out tag)) != requestId)
            {
                return false;
            }
            status = (SnmpErrorStatus)Ber.ReadInteger(Ber.Read(pdu, ref offset, out tag));
            Ber.Read(pdu, ref offset, out tag);
            byte[] bindings = Ber.Read(pdu, ref offset, out tag);
            if (bindings.Length > 0)
            {
                offset = 0;
                byte[] binding = Ber.Read(bindings, ref offset, out tag);
                offset = 0;
                string oid = Ber.ReadOid(Ber.Read(binding, ref offset, out tag));
                byte[] value = Ber.Read(binding, ref offset, out tag);
                variable = new SnmpVariableWrapper(oid, tag, value);
            }
            return true;
        }
    }
}
