namespace Zenvivia.Printing
{
    /// <summary>
    /// One device's audit engine.
    /// </summary>
    public sealed class PrinterManager
    {
        /// <summary>
        /// The version of the result format.
        /// </summary>
        public const string CurrentFmaulmVersion = "1.0";

        /// <summary>
        /// The kinds of runtime data handed to the audit handlers.
        /// </summary>
        public enum RuntimeDataType
        {
            BasicCapabilities,
            DetailedCapabilities,
            Audit,
            Notecard,
            EventLog,
            Diagnostics,
            Webpage,
            primary_plugin_appdomain_data
        }
    }
}
