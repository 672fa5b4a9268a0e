/*
 * Pins down how IPHelper.CountIPs counts dashed ranges, host names, space-separated octet lists,
 * CIDR blocks and arrays of these.
 */
using Xunit;
using Zenvivia.Printing;

namespace PrinterAudit.Tests
{
    public class IPHelperTests
    {
        [Fact]
        public void CountsARangeAcrossAnOctet()
        {
            // Ranges are inclusive and may cross an octet: 250–255 gives 6 and 0–5 gives 6, for a
            // total of 12. A reversed range counts 0.
            Assert.Equal(12L, IPHelper.CountIPs("10.0.0.250-10.0.1.5"));
            Assert.Equal(257L, IPHelper.CountIPs("10.0.255.0-10.1.0.0"));
            Assert.Equal(0L, IPHelper.CountIPs("10.0.1.5-10.0.0.250"));
        }

        [Fact]
        public void CountsAPrinterHostNameAsOneEntryAndOctetListsByTheirProduct()
        {
            Assert.Equal(1L, IPHelper.CountIPs("mucpdrint01.corp.example"));
            // Each space-separated part is one octet's list, so 1 × 1 × 2 × 3 = 6 addresses.
            Assert.Equal(6L, IPHelper.CountIPs("10 0 1;3 5-7"));
        }

        [Fact]
        public void CountsTheHostsOfACidrBlock()
        {
            // Network and broadcast addresses are counted, so /24 gives all 256.
            Assert.Equal(256L, IPHelper.CountIPs("10.1.2.0/24"));
            Assert.Equal(4L, IPHelper.CountIPs("10.1.2.0/30"));
            Assert.Equal(1L, IPHelper.CountIPs("10.1.2.5/32"));
        }

        [Fact]
        public void AddsUpTheTrimmedExpressionsOfAnArray()
        {
            // Entries are trimmed and summed: 4 + 12 = 16. Null or empty input gives 0.
            Assert.Equal(16L, IPHelper.CountIPs(new string[] { " 10.1.2.0/30 ", "10.0.0.250-10.0.1.5" }));
            Assert.Equal(0L, IPHelper.CountIPs((string[])null));
            Assert.Equal(0L, IPHelper.CountIPs(new string[0]));
        }
    }
}
