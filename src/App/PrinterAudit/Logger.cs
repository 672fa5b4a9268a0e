namespace App.PrinterAudit
{
    using System;

    /// <summary>
    /// Writes one line a message to standard error.
    /// </summary>
    public class Logger
    {
        public void Warn(string message)
        {
            Console.Error.WriteLine(message);
        }
    }
}
