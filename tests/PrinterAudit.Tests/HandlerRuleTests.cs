/*
 * Checks the handler rules by building flat records with Audits.Record, running each through the
 * full PrinterManager chain with Audits.Run, and asserting on the fields the handlers wrote back
 * into the same record or on the returned ZENVIVIAAuditData. A handler counts as not failing when
 * its name is absent from ErrorDetails. The parsing tests swap CultureInfo.CurrentCulture and
 * restore it in a finally block.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using BriroVan.Engine.Data;
using Xunit;
using Zenvivia.Printing;

namespace PrinterAudit.Tests
{
    public class JobCountAuditorRules
    {
        [Fact]
        public void AdcSidesBecomeTheColorSideCount()
        {
            // A BlackGrayAdc of 0 with 70 ADC sides is expected to yield 70 color sides.
            PrinterAuditData data = Audits.Record(AuditField.BlackGrayAdc, 0, AuditField.BlackSidesAdc, 70);
            Audits.Run(data);
            Assert.Equal(70, data[AuditField.ColorSideCount]);
        }

        [Fact]
        public void TheFirstRuleThatAppliesReturns()
        {
            // Inputs for both the color and the mono rules are present; the expected 150 is
            // BlackSidesNl 120 plus BlackSidesPp 30, so that rule wins over the 70 ADC sides.
            PrinterAuditData data = Audits.Record(
                AuditField.BlackSidesNl, 120, AuditField.BlackSidesPp, 30, AuditField.BlackSidesAdc, 70,
                AuditField.MonoAndColorNGMono, 1, AuditField.MonoSurfaces10, 5, AuditField.MonoSurfaces4, 7);
            Audits.Run(data);
            Assert.Equal(150, data[AuditField.ColorSideCount]);
            // A missing MonoSideCount shows that evaluation stopped at the first matching rule and
            // did not also run the mono rule.
            Assert.False(data.HasField(AuditField.MonoSideCount));
        }

        [Fact]
        public void MonoSidesComeFromTheCounterThatIsChecked()
        {
            // With MonoAndColorNGMono set to 1, the mono count is expected to copy MonoSurfaces10,
            // which is 5.
            PrinterAuditData data = Audits.Record(AuditField.MonoAndColorNGMono, 1, AuditField.MonoSurfaces10, 5);
            // The same flag with the counter absent must be skipped without a JobCountAuditor
            // error.
            PrinterAuditData noSurfaces = Audits.Record(AuditField.MonoAndColorNGMono, 1);
            Audits.Run(data);
            ZENVIVIAAuditData result = Audits.Run(noSurfaces);
            Assert.Equal(5, data[AuditField.MonoSideCount]);
            Assert.DoesNotContain("JobCountAuditor", result.ErrorDetails);
        }
    }

    public class PrinterAuditHandlerRules
    {
        /// <summary>
        /// Shared counters: color total 500, copy 120, fax 30 and print 300, plus a BW adder of 130
        /// against a BWS1 copy counter of 100.
        /// </summary>
        private static PrinterAuditData Counters()
        {
            return Audits.Record(
                AuditField.PrinterModel, "Office 500", AuditField.SerialNumber, "SN0001", AuditField.TotalPageCount, 9000,
                AuditField.BWS1CopyPageCounter, 100, AuditField.BWTotalImpressionsAdderBWS1, 130,
                AuditField.ColorTotalPageCount, 500, AuditField.ColorCopyPageCount, 120, AuditField.ColorFaxPageCount, 30,
                AuditField.ColorPrintPageCount, 300);
        }

        [Fact]
        public void VerificationDataOtherThanZeroLeavesTheRecord()
        {
            PrinterAuditData data = Counters();
            Dictionary<PrinterManager.RuntimeDataType, byte[]> runtimeData = new Dictionary<PrinterManager.RuntimeDataType, byte[]>();
            // This verification value is not zero and is padded with spaces. With it, the handler
            // is expected to write neither result field.
            runtimeData[PrinterManager.RuntimeDataType.primary_plugin_appdomain_data] = Encoding.ASCII.GetBytes(" 1 ");
            Audits.Run(data, runtimeData);
            Assert.False(data.HasField(AuditField.BWTotalImpressionsAdderResult));
            Assert.False(data.HasField(AuditField.ColorPrintPageCountResult));
        }

        [Fact]
        public void TheColorRemainderIsWrittenWhenItDiffers()
        {
            PrinterAuditData data = Counters();
            Audits.Run(data);
            // 500 − 120 − 30 = 350 differs from the stored print count of 300, so the result is
            // written.
            Assert.Equal(350, data[AuditField.ColorPrintPageCountResult]);
            // The expected 100 equals the BWS1 copy counter and differs from the stored adder
            // value of 130.
            Assert.Equal(100, data[AuditField.BWTotalImpressionsAdderResult]);
        }
    }

    public class AuditDataNormalizerRules
    {
        [Fact]
        public void NamesAreAnonymized()
        {
            // With a power-save display message, the name is expected to lose its first and last
            // characters: XPOWERK123Y becomes POWERK123.
            PrinterAuditData power = Audits.Record(AuditField.MPS_PrinterName, "XPOWERK123Y", AuditField.MPS_MFPDisplayMessage, "Power save");
            Audits.Run(power);
            Assert.Equal("POWERK123", power[AuditField.AnonymizedMPS_PrinterName]);

            // Carets are expected to vanish from every name. Printer and host names are
            // upper-cased while the machine name keeps its case. The middle label of the
            // three-part host name is dropped.
            PrinterAuditData carets = Audits.Record(AuditField.MPS_PrinterName, "ab^c", AuditField.MPS_MachineName, "pc^01", AuditField.MPS_HostName, "host.ukp02.corp");
            Audits.Run(carets);
            Assert.Equal("ABC", carets[AuditField.AnonymizedMPS_PrinterName]);
            Assert.Equal("pc01", carets[AuditField.AnonymizedMPS_MachineName]);
            Assert.Equal("HOST.CORP", carets[AuditField.AnonymizedMPS_HostName]);
        }

        [Fact]
        public void APrinterNameWithoutMachineNameIsNoError()
        {
            // A printer name with no machine or host name is expected to be copied unchanged, with
            // no AuditDataNormalizer error.
            PrinterAuditData data = Audits.Record(AuditField.MPS_PrinterName, "printer");
            ZENVIVIAAuditData result = Audits.Run(data);
            Assert.Equal("printer", data[AuditField.AnonymizedMPS_PrinterName]);
            Assert.DoesNotContain("AuditDataNormalizer", result.ErrorDetails);
        }
    }

    public class PrinterAuditorRules
    {
        [Fact]
        public void MasterFormatRebuildsOneMissingValue()
        {
            // Each record lacks one value. The expectations fit Max = Current + Percent: 40 + 60 =
            // 100. For zeroPart, a current of 0 is treated as missing, giving 100 − 60 = 40. For
            // negative, 50 − 60 = −10 is left null.
            PrinterAuditData missingTotal = Audits.Record(AuditField.Supply_MaxValue, null, AuditField.Supply_CurrentValue, 40, AuditField.Supply_PercentRemaining, 60);
            PrinterAuditData zeroPart = Audits.Record(AuditField.Supply_MaxValue, 100, AuditField.Supply_CurrentValue, 0, AuditField.Supply_PercentRemaining, 60);
            PrinterAuditData negative = Audits.Record(AuditField.Supply_MaxValue, 50, AuditField.Supply_CurrentValue, null, AuditField.Supply_PercentRemaining, 60);
            Audits.Run(missingTotal);
            Audits.Run(zeroPart);
            Audits.Run(negative);
            Assert.Equal(100, missingTotal[AuditField.Supply_MaxValue]);
            Assert.Equal(40, zeroPart[AuditField.Supply_CurrentValue]);
            Assert.Null(negative[AuditField.Supply_CurrentValue]);
        }

        [Fact]
        public void NewPlatesCountFromBlanketAndOffTiles()
        {
            // The offset tile fields are present but null. The blanket, waste and off-tile counts
            // are expected to give 150 new plates.
            PrinterAuditData data = Audits.Record(
                AuditField.Printer_OffsetBlackOffTiles, null, AuditField.Printer_OffsetCyanOffTiles, null, AuditField.Printer_OffsetMagentaOffTiles, null,
                AuditField.Printer_OffsetBlanket_Count, 500, AuditField.Printer_OffsetSheets_Waste, 100,
                AuditField.Printer_BlackOffTiles, 100, AuditField.Printer_CyanOffTiles, 80, AuditField.Printer_MagentaOffTiles, 70, AuditField.Printer_YellowOffTiles, -5);
            Audits.Run(data);
            Assert.Equal(150, data[AuditField.Printer_OffsetNewPlatesCount]);
            // The negative yellow count of −5 is expected to be cleared to null.
            Assert.Null(data[AuditField.Printer_YellowOffTiles]);
        }
    }

    public class LoadFromAuditRules
    {
        [Fact]
        public void AValueInParenthesesIsReadWithADotUnderACommaCulture()
        {
            // CurrentCulture is set per thread, so it is saved here and restored in finally to
            // keep other tests on this thread unaffected.
            CultureInfo previous = CultureInfo.CurrentCulture;
            // InvariantCulture is read-only, so a clone is made before its decimal separator is
            // changed to a comma.
            CultureInfo comma = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            comma.NumberFormat.NumberDecimalSeparator = ",";
            CultureInfo.CurrentCulture = comma;
            try
            {
                // Parentheses are expected to mark a negative value. Its dot is read as the
                // decimal point even though the culture uses a comma.
                ZENVIVIAAuditData result = Audits.Run(Audits.Record(AuditField.PageCount, "(12.5)"));
                Assert.Equal(-12.5, Assert.Single(result.Devices[0].ZENVIVIAMeters).Value);
            }
            finally
            {
                CultureInfo.CurrentCulture = previous;
            }
        }

        [Fact]
        public void AValueInSquareBracketsIsReadWithACommaUnderADotCulture()
        {
            CultureInfo previous = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                // Square brackets are expected to mark a comma decimal, giving 12.5 under the
                // invariant culture.
                ZENVIVIAAuditData result = Audits.Run(Audits.Record(AuditField.PageCount, "[12,5]"));
                Assert.Equal(12.5, Assert.Single(result.Devices[0].ZENVIVIAMeters).Value);
            }
            finally
            {
                CultureInfo.CurrentCulture = previous;
            }
        }

        [Fact]
        public void SupplyRowsWithoutDescriptionAreSkippedAndNoStatusIsNil()
        {
            PrinterAuditData data = Audits.Record(AuditField.SerialNumber, "SN0001");
            // The first supply row has no description and is expected to be dropped, even though
            // it carries a current value.
            data.Groups[AuditGroup.SupplyRecords] = new PrinterAuditData[]
            {
                Audits.Record(AuditField.Supply_Description, null, AuditField.Supply_CurrentValue, 10),
                Audits.Record(AuditField.Supply_Description, "Cyan Toner")
            };
            ZENVIVIAAuditData result = Audits.Run(data);
            Assert.Equal("Cyan Toner", Assert.Single(result.Devices[0].ZENVIVIASupplies).Description);

            StringWriter xml = new StringWriter();
            // A device with no status is expected to serialize DeviceStatus as an explicit xsi:nil
            // element rather than omit it.
            new XmlSerializer(typeof(ZENVIVIAAuditData)).Serialize(xml, result);
            Assert.Contains("<DeviceStatus xsi:nil=\"true\" />", xml.ToString());
        }
    }
}
