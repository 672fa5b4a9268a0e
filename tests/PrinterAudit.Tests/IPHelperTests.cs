using Xunit;
using Zenvivia.Printing;

namespace PrinterAudit.Tests
{
    public class IPHelperTests
    {
        [Fact]
        public void CountsARangeAcrossAnOctet()
        {
            Assert.Equal(12L, IPHelper.CountIPs("10.0.0.250-10.0.1.5"));
        }

        [Fact]
        public void CountsTheHostsOfACidrBlock()
        {
            Assert.Equal(256L, IPHelper.CountIPs("10.1.2.0/24"));
            Assert.Equal(4L, IPHelper.CountIPs("10.1.2.0/30"));
            Assert.Equal(1L, IPHelper.CountIPs("10.1.2.5/32"));
        }

        [Fact]
        public void AddsUpTheTrimmedExpressionsOfAnArray()
        {
            Assert.Equal(16L, IPHelper.CountIPs(new string[] { " 10.1.2.0/30 ", "10.0.0.250-10.0.1.5" }));
            Assert.Equal(0L, IPHelper.CountIPs((string[])null));
            Assert.Equal(0L, IPHelper.CountIPs(new string[0]));
        }
    }
}
