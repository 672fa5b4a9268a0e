// Stand-in for the outside SNMP library (not served by any registry): written for this build from
// its callers, not the vendor's code.
namespace NetToolWorks.Snmp.Management
{
    using System.Net.Sockets;

    /// <summary>
    /// Holds the UDP socket that SNMPv3 discovery uses, until Close.
    /// </summary>
    public sealed class SnmpVersion3Discovery
    {
        private Socket socket;

        public SnmpVersion3Discovery()
        {
            socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
        }

        public void Close()
        {
            if (socket != null)
            {
                socket.Close();
                socket = null;
            }
        }
    }
}
