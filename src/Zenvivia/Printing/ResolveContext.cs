namespace Zenvivia.Printing
{
    using System.Net;
    using System.Text;
    using NetToolWorks.Snmp;

    /// <summary>
    /// One device's SNMP session. A request that gets no answer throws SocketException.
    /// </summary>
    public class ResolveContext
    {
        private readonly SnmpSession session;

        public ResolveContext(IPAddress address, string community, int port = 161)
        {
            Address = address;
            Port = port;
            InputEncoding = Encoding.UTF8;
            Timeout = 1000;
            RetriesInt = 1;
            RetryEnabled = true;
            session = new SnmpSession(new IPEndPoint(address, port), community);
        }

        public IPAddress Address { get; private set; }
        public int Port { get; private set; }
        public Encoding InputEncoding { get; set; }

        /// <summary>
        /// In milliseconds.
        /// </summary>
        public int Timeout { get; set; }
        public int RetriesInt { get; set; }

        /// <summary>
        /// Retries are sent only while this is true.
        /// </summary>
        public bool RetryEnabled { get; set; }

        /// <summary>
        /// Timeout in seconds.
        /// </summary>
        public double SNMPTimeout
        {
            get { return Timeout / 1000.0; }
        }

        public int SNMPRetryCount
        {
            get { return RetriesInt; }
        }

        private int Retries
        {
            get { return RetryEnabled ? RetriesInt : 0; }
        }

        public SnmpVariableWrapper Get(string oid)
        {
            SnmpErrorStatus status;
            return Get(oid, out status);
        }

        public SnmpVariableWrapper Get(string oid, out SnmpErrorStatus status)
        {
            return session.Get(oid, Timeout, Retries, out status);
        }

        public SnmpVariableWrapper GetNext(string oid, out SnmpErrorStatus status)
        {
            return session.GetNext(oid, Timeout, Retries, out status);
        }

        /// <summary>
        /// The first variable after oid.
        /// </summary>
        public SnmpVariableWrapper GetBulk(string oid, out SnmpErrorStatus status)
        {
            return session.GetBulk(oid, Timeout, Retries, out status);
        }

        /// <summary>
        /// The value at oid; when the agent has no such instance, the first variable under oid, or
        /// null when there is none.
        /// </summary>
        public SnmpVariableWrapper Walk(string oid)
        {
            SnmpVariableWrapper variable = Get(oid);
            if (variable != null && variable.Data != null)
            {
                return variable;
            }
            SnmpErrorStatus status;
            variable = GetNext(oid, out status);
            if (variable != null && variable.Oid.StartsWith(oid.Trim().TrimStart('.') + "."))
            {
                return variable;
            }
            return null;
        }
    }
}
