/*
 * Provides the shared helpers the handler tests use and one end-to-end test of
 * PrinterManager.Audit. Record builds a flat record from field/value pairs. Run audits that record
 * with a fresh manager aimed at the loopback address and disposes the manager afterward. The test
 * then checks the fields written back into the record and the single device in the result.
 */
using System.Collections.Generic;
using System.Net;
using App.PrinterAudit;
using BriroVan.Engine.Data;
using Xunit;
using Zenvivia.Printing;
using Zenvivia.Printing.PrinterProcessors.StuffedCartridges;

namespace PrinterAudit.Tests
{
    /// <summary>
    /// Runs records through PrinterManager.Audit, the chain of handlers as the library joins it.
    /// </summary>
    public static class Audits
    {
        /// <summary>
        /// Arguments alternate field, then value. An odd count throws IndexOutOfRangeException when
        /// the last field has no partner.
        /// </summary>
        public static PrinterAuditData Record(params object[] fieldsAndValues)
        {
            PrinterAuditData data = new PrinterAuditData(new AuditField[0]);
            for (int i = 0; i < fieldsAndValues.Length; i += 2)
            {
                data[(AuditField)fieldsAndValues[i]] = fieldsAndValues[i + 1];
            }
            return data;
        }

        public static ZENVIVIAAuditData Run(PrinterAuditData data, Dictionary<PrinterManager.RuntimeDataType, byte[]> runtimeData = null)
        {
            using (PrinterManager manager = new PrinterManager(new ResolveContext(IPAddress.Loopback, "public"), new Logger(), new SerializableDictionary<string, StuffedCartridge>()))
            {
                // The string array holds one slot per entry of PrinterAuditData.Values.
                // runtimeData stays null unless a test passes verification data.
                return manager.Audit("", data, 1000, "", new string[PrinterAuditData.Values.Length], runtimeData);
            }
        }
    }

    public class PrinterManagerTests
    {
        [Fact]
        public void AuditRunsTheChainAndFillsOneDevice()
        {
            // These inputs drive several handlers at once: 120 + 30 = 150 color sides and 100 + 20
            // + 5 = 125 BW impressions.
            PrinterAuditData data = Audits.Record(
                AuditField.BlackSidesNl, 120, AuditField.BlackSidesPp, 30,
                AuditField.BWS1CopyPageCounter, 100, AuditField.BWS1ScanPageCounter, 20, AuditField.BWS1FaxPageCounter, 5,
                AuditField.BWTotalImpressionsAdderBWS1, 130,
                AuditField.PrinterModel, "Office 500", AuditField.SerialNumber, "SN0001", AuditField.TotalPageCount, 9000,
                AuditField.MPS_PrinterName, "Office-2F");
            data.Groups[AuditGroup.SupplyRecords] = new PrinterAuditData[] { Audits.Record(AuditField.Supply_Description, "Black Toner", AuditField.Supply_CurrentValue, 40) };
            data.Groups[AuditGroup.AlertRecords] = new PrinterAuditData[] { Audits.Record(AuditField.Alert_Description, "Tray 2 empty") };

            ZENVIVIAAuditData result = Audits.Run(data);

            Assert.Equal(150, data[AuditField.ColorSideCount]);
            Assert.Equal(125, data[AuditField.BWTotalImpressionsAdderResult]);
            Assert.Equal("Office-2F", data[AuditField.AnonymizedMPS_PrinterName]);
            // Exactly one device is expected, carrying the serial number, meters, supply and alert
            // taken from the record and its groups.
            ZENVIVIADevice device = Assert.Single(result.Devices);
            Assert.Equal("SN0001", device.SerialNumber);
            Assert.Contains(device.ZENVIVIAMeters, m => m.Name == ZENVIVIAMeterNames.ColorSideCount && m.Value == 150);
            Assert.Contains(device.ZENVIVIAMeters, m => m.Name == ZENVIVIAMeterNames.BWTotalImpressionsAdderResult && m.Value == 125);
            Assert.Contains(device.ZENVIVIAMeters, m => m.Name == ZENVIVIAMeterNames.TotalPageCount && m.Value == 9000);
            Assert.Equal("Black Toner", Assert.Single(device.ZENVIVIASupplies).Description);
            Assert.Equal(40, device.ZENVIVIASupplies[0].CurrentValue);
            Assert.Equal("Tray 2 empty", Assert.Single(device.ZENVIVIAAlertEntries).Description);
            // The overall error code is expected to be set. Each of the four named handlers should
            // appear in ErrorDetails as "Name: ", while AuditDataNormalizer should not.
            Assert.NotEqual(DataCollectionErrors.None, result.ErrorCode);
            foreach (string handler in new string[] { "PrinterAuditCollector", "AuditProcessor", "RemoteStatusCollector", "PrinterNameNormalizer" })
            {
                Assert.Contains(handler + ": ", result.ErrorDetails);
            }
            Assert.DoesNotContain("AuditDataNormalizer", result.ErrorDetails);
        }
    }
}
