/*
 * Runs after an audit collection and, when the runtime data signals a verification failure,
 * recomputes two page-count totals in the audit record. HasVerificationFailure makes that
 * decision. ReconcileCounters then writes result fields only where its own sums disagree with the
 * values the printer reported, leaving the reported fields unchanged.
 */
namespace App.PrinterAudit
{
    using Zenvivia.Printing;
    using System.Collections.Generic;
    using System;
    using System.Text;
    internal sealed class PrinterAuditHandler : IAuditHandler
    {
        private Logger logger;
        internal PrinterAuditHandler(Logger logger)
        {
            this.logger = logger;
        }
        void IAuditHandler.Collect(ResolveContext context, string prefix, PrinterAuditData auditData, int timeout, string model, string[] fieldOids, Dictionary<PrinterManager.RuntimeDataType, byte[]> runtimeData)
        {
            if (HasVerificationFailure(runtimeData))
            {
                logger.Warn("Verification failure in Stuffed Cartridge Processor");
                ReconcileCounters(auditData);
            }
        }
        /// <summary>
        /// Acts only when the record has a printer model, a serial number and a total page count;
        /// any missing counter below is taken as 0.
        /// </summary>
        private void ReconcileCounters(PrinterAuditData auditData)
        {
            if (auditData != null)
            {
                if (auditData.HasField(AuditField.PrinterModel))
                {
                    if (auditData.HasField(AuditField.SerialNumber))
                    {
                        if (auditData.HasField(AuditField.TotalPageCount))
                        {
                            int copyCount = auditData[AuditField.BWS1CopyPageCounter] != null ? (int)auditData[AuditField.BWS1CopyPageCounter] : 0;
                            int scanCount = auditData[AuditField.BWS1ScanPageCounter] != null ? (int)auditData[AuditField.BWS1ScanPageCounter] : 0;
                            int faxCount = auditData[AuditField.BWS1FaxPageCounter] != null ? (int)auditData[AuditField.BWS1FaxPageCounter] : 0;
                            // Copy 100, scan 20 and fax 5 sum to 125, so a reported adder of 120
                            // makes the result field 125. Equal values or a missing adder leave
                            // the result unset.
                            int total = copyCount + scanCount + faxCount;
                            if (auditData[AuditField.BWTotalImpressionsAdderBWS1] != null)
                            {
                                if (total != (int)auditData[AuditField.BWTotalImpressionsAdderBWS1])
                                {
                                    auditData[AuditField.BWTotalImpressionsAdderResult] = total;
                                }
                            }
                            int colorTotal = auditData[AuditField.ColorTotalPageCount] != null ? (int)auditData[AuditField.ColorTotalPageCount] : 0;
                            int colorCopyCount = auditData[AuditField.ColorCopyPageCount] != null ? (int)auditData[AuditField.ColorCopyPageCount] : 0;
                            int colorFaxCount = auditData[AuditField.ColorFaxPageCount] != null ? (int)auditData[AuditField.ColorFaxPageCount] : 0;
                            // Color print pages are the color total minus color copy and color
                            // fax: 500 − 120 − 30 = 350, written only if the reported print count
                            // differs.
                            int remainder = colorTotal - colorCopyCount - colorFaxCount;
                            if (auditData[AuditField.ColorPrintPageCount] != null)
                            {
                                if (remainder != (int)auditData[AuditField.ColorPrintPageCount])
                                {
                                    auditData[AuditField.ColorPrintPageCountResult] = remainder;
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Reports failure unless the primary plugin entry exists, is non-null and, read as ASCII
        /// and trimmed, is something other than "0". A null dictionary, a missing entry or null
        /// bytes all count as failure, and so does any exception, which is also logged.
        /// </summary>
        private bool HasVerificationFailure(Dictionary<PrinterManager.RuntimeDataType, byte[]> data)
        {
            try
            {
                if (data != null)
                {
                    if (data.ContainsKey(PrinterManager.RuntimeDataType.primary_plugin_appdomain_data))
                    {
                        if (data[PrinterManager.RuntimeDataType.primary_plugin_appdomain_data] != null)
                        {
                            string dataAsString = Encoding.ASCII.GetString(data[PrinterManager.RuntimeDataType.primary_plugin_appdomain_data]);
                            if ("0" == dataAsString.Trim().Normalize())
                            {
                                return true;
                            }

                            else
                            {
                                return false;
                            }

                        }
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                logger.Warn("Veryition.GetVerificationResult_NS" + ": " + string.Format("caught an exception when processing verification results. Assuming cause is from previous stuffed cartridge estimation and error: " + e.ToString(), new object[0]));
                return true;
            }
        }
    }
}
