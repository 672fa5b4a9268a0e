namespace App.PrinterAudit
{
    using System.Collections.Generic;
    using Zenvivia.Printing;

    /// <summary>
    /// Collects or corrects one printer's audit record.
    /// </summary>
    public interface IAuditHandler
    {
        void Collect(ResolveContext context, string prefix, PrinterAuditData auditData, int timeout, string model, string[] fieldOids, Dictionary<PrinterManager.RuntimeDataType, byte[]> runtimeData);
    }
}
