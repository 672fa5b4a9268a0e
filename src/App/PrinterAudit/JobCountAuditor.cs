/*
 * Fills in side-count fields of the audit data from other counters it already holds. Collect uses
 * only the data argument and passes it to UpdateSideCounts. Three rules are tried in order, and
 * the first two return after writing, so at most one field is set per call.
 */
namespace App.PrinterAudit
{
    using Zenvivia.Printing;
    using System.Collections.Generic;

    internal sealed class JobCountAuditor : IAuditHandler
    {
        private Logger logger;

        internal JobCountAuditor(Logger logger)
        {
            this.logger = logger;
        }

        private static void UpdateSideCounts(PrinterAuditData data)
        {
            // First rule: both BlackSidesNl and BlackSidesPp are positive and ColorSideCount is
            // null or 0. For example, 120 and 30 give ColorSideCount 150.
            if ((data[AuditField.BlackSidesNl] != null) && (((int) data[AuditField.BlackSidesNl]) > 0) && (data[AuditField.BlackSidesPp] != null) && (((int) data[AuditField.BlackSidesPp]) > 0) && ((data[AuditField.ColorSideCount] == null) || (((int) data[AuditField.ColorSideCount]) == 0)))
            {
                data[AuditField.ColorSideCount] = ((int) data[AuditField.BlackSidesNl]) + ((int) data[AuditField.BlackSidesPp]);
                return;
            }
            // Second rule needs BlackGrayAdc null or 0, BlackSidesAdc positive and ColorSideCount
            // still null or 0; BlackSidesAdc is then copied unchanged.
            if (((data[AuditField.BlackGrayAdc] == null) || (((int) data[AuditField.BlackGrayAdc]) == 0)) && (data[AuditField.BlackSidesAdc] != null) && (((int) data[AuditField.BlackSidesAdc]) > 0) && ((data[AuditField.ColorSideCount] == null) || (((int) data[AuditField.ColorSideCount]) == 0)))
            {
                data[AuditField.ColorSideCount] = (int) data[AuditField.BlackSidesAdc];
                return;
            }
            // Third rule: there is no T class or C class mono field but there is an NG mono field,
            // and MonoSurfaces10 is positive. It overwrites MonoSideCount whatever it held.
            if ((((data[AuditField.MonoAndColorTClassMono] == null) && (data[AuditField.MonoAndColorCClassMono8] == null)) && (data[AuditField.MonoAndColorNGMono] != null)) && (data[AuditField.MonoSurfaces10] != null) && ((int) data[AuditField.MonoSurfaces10]) > 0)
            {
                data[AuditField.MonoSideCount] = (int) data[AuditField.MonoSurfaces10];
            }
        }

        void IAuditHandler.Collect(ResolveContext context, string prefix, PrinterAuditData data, int timeout, string deviceName, string[] fieldOids, Dictionary<PrinterManager.RuntimeDataType, byte[]> runtimeData)
        {
            UpdateSideCounts(data);
        }
    }
}
