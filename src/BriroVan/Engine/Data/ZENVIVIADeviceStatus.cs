using System;
using Zenvivia.Printing;

namespace BriroVan.Engine.Data
{
    /// <summary>
    /// The messages a device shows on its panel.
    /// </summary>
    [Serializable]
    public class ZENVIVIADeviceStatus
    {
        public DateTime Timestamp;
        public string DisplayMessage = String.Empty;
        public string ErrorText = String.Empty;
        public string WarningText = String.Empty;

        public ZENVIVIADeviceStatus()
        {
        }

        public static ZENVIVIADeviceStatus NewInstance()
        {
            return new ZENVIVIADeviceStatus();
        }

        /// <summary>
        /// False when none of the status fields holds a value.
        /// </summary>
        internal bool PopulateDeviceStatus(PrinterAuditData data, DateTime dt)
        {
            bool populated = false;
            Timestamp = dt;
            if (data[AuditField.MPS_MFPDisplayMessage] != null)
            {
                DisplayMessage = Convert.ToString(data[AuditField.MPS_MFPDisplayMessage]);
                populated = true;
            }
            if (data[AuditField.MPS_MFPDeviceErrorText] != null)
            {
                ErrorText = Convert.ToString(data[AuditField.MPS_MFPDeviceErrorText]);
                populated = true;
            }
            if (data[AuditField.MPS_MFPDeviceWarningText] != null)
            {
                WarningText = Convert.ToString(data[AuditField.MPS_MFPDeviceWarningText]);
                populated = true;
            }
            return populated;
        }
    }

    /// <summary>
    /// Why a collection run did not complete; 0 is no error.
    /// </summary>
    public enum DataCollectionErrors
    {
        None = 0,
        AuditHandlerFailed = 1
    }
}
