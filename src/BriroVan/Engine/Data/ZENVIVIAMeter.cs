using System;
using Zenvivia.Printing;

namespace BriroVan.Engine.Data
{
    /// <summary>
    /// One counter reading of a device.
    /// </summary>
    [Serializable]
    public class ZENVIVIAMeter
    {
        public DateTime Timestamp;
        public ZENVIVIAMeterNames Name;
        public double Value;

        public ZENVIVIAMeter()
        {
        }

        public ZENVIVIAMeter(DateTime timestamp, ZENVIVIAMeterNames name, double value)
        {
            Timestamp = timestamp;
            Name = name;
            Value = value;
        }
    }

    /// <summary>
    /// One coverage reading of a device.
    /// </summary>
    [Serializable]
    public class ZENVIVIACoverage
    {
        public DateTime Timestamp;
        public ZENVIVIACoverageNames Name;
        public double Value;

        public ZENVIVIACoverage()
        {
        }

        public ZENVIVIACoverage(DateTime timestamp, ZENVIVIACoverageNames name, double value)
        {
            Timestamp = timestamp;
            Name = name;
            Value = value;
        }
    }

    /// <summary>
    /// The page, side and impression counters. Each holds the number of the AuditField it reads,
    /// so LoadFromAudit can cast a field to its meter by number.
    /// </summary>
    public enum ZENVIVIAMeterNames
    {
        PageCount = AuditField.PageCount,
        PrintPageCount = AuditField.PrintPageCount,
        CopyPageCount = AuditField.CopyPageCount,
        FaxPageCount = AuditField.FaxPageCount,
        ScanPageCount = AuditField.ScanPageCount,
        TotalPageCount = AuditField.TotalPageCount,
        ColorTotalPageCount = AuditField.ColorTotalPageCount,
        ColorCopyPageCount = AuditField.ColorCopyPageCount,
        ColorFaxPageCount = AuditField.ColorFaxPageCount,
        ColorPrintPageCount = AuditField.ColorPrintPageCount,
        ColorPrintPageCountResult = AuditField.ColorPrintPageCountResult,
        BWTotalImpressionsAdderResult = AuditField.BWTotalImpressionsAdderResult,
        ColorSideCount = AuditField.ColorSideCount,
        MonoSideCount = AuditField.MonoSideCount,
        JobCount2 = AuditField.JobCount2,
        FaxCount = AuditField.FaxCount,
        TotalPages = AuditField.Printer_TotalPages,
        TotalColorPages = AuditField.Printer_TotalColorPages,
        TotalMonoPages = AuditField.Printer_TotalMonoPages,
        TrayLifeCount = AuditField.Printer_TrayLifeCount,
        TrayLifeMaxCount = AuditField.Printer_TrayLifeMaxCount
    }

    /// <summary>
    /// The coverage readings, named like the AuditField they read.
    /// </summary>
    public enum ZENVIVIACoverageNames
    {
        Printer_ColorFullTiles,
        Printer_ColorHighTiles,
        Printer_ColorLowTiles,
        Printer_ColorEmptyTiles,
        Printer_ColorNoTiles
    }
}
