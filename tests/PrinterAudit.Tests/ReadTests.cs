/*
 * Checks PrinterManager.Read against a local UDP responder that replies with a colon-separated
 * answer, expecting one query to serve several reads.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using App.PrinterAudit;
using Xunit;
using Zenvivia.Printing;
using Zenvivia.Printing.PrinterProcessors.StuffedCartridges;

namespace PrinterAudit.Tests
{
    public class ReadTests
    {
        [Fact]
        public void ReadAsksTheDeviceOnceASuffixAndPicksTheField()
        {
            // The responder binds an ephemeral loopback port and answers up to three datagrams
            // with "a:b:c". Its 5000 ms receive timeout ends the thread through the caught
            // SocketException.
            using (UdpClient responder = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                int queries = 0;
                responder.Client.ReceiveTimeout = 5000;
                Thread server = new Thread(() =>
                {
                    try
                    {
                        for (int i = 0; i < 3; i++)
                        {
                            IPEndPoint from = null;
                            responder.Receive(ref from);
                            // Interlocked is used because the count is read on the test thread.
                            Interlocked.Increment(ref queries);
                            responder.Send(Encoding.ASCII.GetBytes("a:b:c"), 5, from);
                        }
                    }
                    catch (SocketException)
                    {
                    }
                });
                server.IsBackground = true;
                server.Start();
                int port = ((IPEndPoint)responder.Client.LocalEndPoint).Port;
                ResolveContext context = new ResolveContext(IPAddress.Loopback, "public", port);
                context.Timeout = 5000;
                using (PrinterManager manager = new PrinterManager(context, new Logger(), new SerializableDictionary<string, StuffedCartridge>()))
                {
                    // Index 1 of the split answer is "b" and index 2 is "c". Queries staying at 1
                    // shows that the second key, which shares the part before the comma, reused
                    // the first reply. Index 5 lies past the three fields and gives null.
                    Assert.Equal("b", manager.Read("model", "X,1", 1000));
                    Assert.Equal("c", manager.Read("model", "X,2", 1000));
                    Assert.Equal(1, queries);
                    Assert.Null(manager.Read("model", "X,5", 1000));
                }
            }
        }
    }
}
