namespace App.PrinterAudit
{
    internal static class ObjectExtensions
    {
        /// <summary>
        /// The value's text upper-cased, or null for null.
        /// </summary>
        public static string MPS_SafeToUpper(this object value)
        {
            return value == null ? null : value.ToString().ToUpper();
        }
    }
}
