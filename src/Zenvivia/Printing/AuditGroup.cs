namespace Zenvivia.Printing
{
    /// <summary>
    /// The groups of row records that an audit record holds.
    /// </summary>
    public enum AuditGroup : byte
    {
        SupplyRecords,
        AlertRecords,
        PrinterConsumableData
    }
}
