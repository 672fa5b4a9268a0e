/*
 * Checks that the three CSV forms of StuffedCartridge list the same columns in the same order.
 */
using Xunit;
using Zenvivia.Printing.PrinterProcessors.StuffedCartridges;

namespace PrinterAudit.Tests
{
    public class StuffedCartridgeTests
    {
        [Fact]
        public void CsvLinesLineUpColumnForColumn()
        {
            StuffedCartridge cartridge = new StuffedCartridge();
            cartridge.UniqueId = "abc";
            cartridge.ConsumableLevel = 40;
            cartridge.Phase = 2;
            cartridge.IsRemovable = true;

            string[] names = cartridge.PropertyNamesToCsv().Split(',');
            string[] values = cartridge.ToCsv().Split(',');
            string[] pairs = cartridge.NameValueToCsv().Split(',');

            Assert.Equal(names.Length, values.Length);
            Assert.Equal(names.Length, pairs.Length);
            // Every form ends with a trailing comma, so the last split entry is empty and the loop
            // skips it.
            Assert.Equal("", names[names.Length - 1]);
            for (int i = 0; i < names.Length - 1; i++)
            {
                Assert.Equal(names[i] + "=" + values[i], pairs[i]);
            }
            Assert.Equal("abc", values[System.Array.IndexOf(names, "UniqueId")]);
            Assert.Equal("40", values[System.Array.IndexOf(names, "ConsumableLevel")]);
            // Booleans are expected in bool.ToString form, so true appears as True.
            Assert.Equal("True", values[System.Array.IndexOf(names, "IsRemovable")]);
        }
    }
}
