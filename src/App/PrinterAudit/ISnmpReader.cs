namespace App.PrinterAudit
{
    using Zenvivia.Printing;

    /// <summary>
    /// Reads one named value of a device.
    /// </summary>
    public interface ISnmpReader
    {
        object Read(ResolveContext context, string name, string query, int timeout);
    }
}
