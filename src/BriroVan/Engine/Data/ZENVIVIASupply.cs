/*
 * Supply and alert entries are filled from one row record each through Initialize, with the run's
 * time. A field that is missing or null leaves its default: an empty string, 0 or 0.0.
 */
using System;
using Zenvivia.Printing;

namespace BriroVan.Engine.Data
{
    /// <summary>
    /// One supply of a device, copied from a row of the supply group.
    /// </summary>
    [Serializable]
    public class ZENVIVIASupply
    {
        public DateTime Timestamp;
        public string Description = String.Empty;
        public int CurrentValue;
        public int MaxValue;
        public double PercentRemaining;

        public ZENVIVIASupply()
        {
        }

        public static ZENVIVIASupply NewInstance()
        {
            return new ZENVIVIASupply();
        }

        internal void Initialize(PrinterAuditData record, DateTime dt)
        {
            // The timestamp is set even when the row holds none of the fields.
            Timestamp = dt;
            if (record[AuditField.Supply_Description] != null)
                Description = Convert.ToString(record[AuditField.Supply_Description]);
            if (record[AuditField.Supply_CurrentValue] != null)
                CurrentValue = Convert.ToInt32(record[AuditField.Supply_CurrentValue]);
            if (record[AuditField.Supply_MaxValue] != null)
                MaxValue = Convert.ToInt32(record[AuditField.Supply_MaxValue]);
            if (record[AuditField.Supply_PercentRemaining] != null)
                PercentRemaining = Convert.ToDouble(record[AuditField.Supply_PercentRemaining]);
        }
    }

    /// <summary>
    /// One alert of a device, copied from a row of the alert group.
    /// </summary>
    [Serializable]
    public class ZENVIVIAAlertEntry
    {
        public DateTime Timestamp;
        public string Description = String.Empty;

        public ZENVIVIAAlertEntry()
        {
        }

        public static ZENVIVIAAlertEntry NewInstance()
        {
            return new ZENVIVIAAlertEntry();
        }

        internal void Initialize(PrinterAuditData record, DateTime dt)
        {
            Timestamp = dt;
            // A null description keeps String.Empty, so the serialized entry always has text.
            if (record[AuditField.Alert_Description] != null)
                Description = Convert.ToString(record[AuditField.Alert_Description]);
        }
    }
}
