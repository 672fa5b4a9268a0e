/*
 * Defines the serializable result of a device audit. ZENVIVIAAuditData carries version and error
 * information and a list of ZENVIVIADevice, each filled from one PrinterAuditData by
 * LoadFromAudit. That method first copies values into same-named public members by reflection
 * through ApplyAuditValues. It then sets address, installation date and color capability, builds a
 * device status, turns fields named after meter or coverage enum members into numeric entries, and
 * adds supply and alert records from their groups. The XmlElement and XmlAttribute attributes
 * shape how XmlSerializer writes these classes.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Reflection;
using System.Globalization;
using Zenvivia.Printing;

namespace BriroVan.Engine.Data
{
    /// <summary>
    /// ApplyAuditValues fills any public field or writable property here whose name equals an
    /// AuditField name, before LoadFromAudit makes its own assignments.
    /// </summary>
    [Serializable]
    public class ZENVIVIADevice
    {
        public bool ColorCapable;
        public int InstalledMemory;

        public DateTime InstallationDate;

        /// <summary>
        /// IsNullable makes XmlSerializer write a nil DeviceStatus element instead of omitting it;
        /// LoadFromAudit sets this to null when status population reports false.
        /// </summary>
        [XmlElement("DeviceStatus", IsNullable = true)]
        public ZENVIVIADeviceStatus DeviceStatus;

        /// <summary>
        /// These strings start empty, not null, so XmlSerializer writes empty elements for unset
        /// values instead of omitting them.
        /// </summary>
        public string Manufacturer = String.Empty;
        public string Model = String.Empty;
        public string SerialNumber = String.Empty;
        public string SKU = String.Empty;
        public string MacAddress = String.Empty;
        public string IPAddress = String.Empty;
        public string LocalID = String.Empty;
        public string HostName = String.Empty;
        public string AssetNumber = String.Empty;
        public string Location = String.Empty;
        public string Description = String.Empty;
        public string FirmwareVersion = String.Empty;
        public string ServiceContact = String.Empty;
        public string FirmwareVersion2 = String.Empty;
        public string FirmwareVersion3 = String.Empty;
        public string FirmwareVersion4 = String.Empty;

        /// <summary>
        /// LoadFromAudit appends to these lists, so a second call on the same device adds entries
        /// and does not replace them.
        /// </summary>
        public List<ZENVIVIAMeter> ZENVIVIAMeters = new List<ZENVIVIAMeter>();

        public List<ZENVIVIACoverage> ZENVIVIACoverages = new List<ZENVIVIACoverage>();

        public List<ZENVIVIASupply> ZENVIVIASupplies = new List<ZENVIVIASupply>();

        public List<ZENVIVIAAlertEntry> ZENVIVIAAlertEntries = new List<ZENVIVIAAlertEntry>();
        
        public ZENVIVIADevice()
        {
        }

        /// <summary>
        /// Builds the device from one audit; dt is passed to every meter, coverage, supply, alert
        /// and status that this method creates.
        /// </summary>
        internal void LoadFromAudit(PrinterAuditData auditData, DateTime dt)
        {
            DateTime iDate;

            // Runs first so the explicit assignments below take precedence over any reflected
            // value with the same name.
            ZENVIVIAAuditData.ApplyAuditValues(this, auditData);

            if (auditData.HasField(AuditField.Printer_IPAddress))
            {
                if (auditData[AuditField.Printer_IPAddress] != null)
                    IPAddress = Convert.ToString(auditData[AuditField.Printer_IPAddress]);
            }
            if (auditData.HasField(AuditField.Printer_InstallationDate))
            {
                // The value is unboxed as DateTime, which throws for another type. It is then
                // formatted with the current culture and parsed back; the default format has no
                // fraction of a second, so fractions are dropped. A failed parse leaves
                // InstallationDate unchanged.
                if (auditData[AuditField.Printer_InstallationDate] != null)
                    if ((DateTime)(auditData[AuditField.Printer_InstallationDate]) != DateTime.MinValue)
                        if(DateTime.TryParse(Convert.ToString(auditData[AuditField.Printer_InstallationDate]), out iDate))
                            InstallationDate = iDate;
            }
            if (auditData.HasField(AuditField.Printer_IsColorCapable))
            {
                // Only a true value is assigned, so false leaves ColorCapable at whatever
                // ApplyAuditValues or the default left.
                if (auditData[AuditField.Printer_IsColorCapable] != null && ((bool)auditData[AuditField.Printer_IsColorCapable]))
                    ColorCapable = (bool)auditData[AuditField.Printer_IsColorCapable];
            }

            this.DeviceStatus = ZENVIVIADeviceStatus.NewInstance();
            // The result decides at the end of the method whether DeviceStatus is kept.
            bool statusPopulated = DeviceStatus.PopulateDeviceStatus(auditData, dt);

            // Each key becomes at most one entry. A name matching ZENVIVIAMeterNames wins over
            // ZENVIVIACoverageNames, and the page and tray keys below are considered only when
            // neither name matches.
            foreach (AuditField key in auditData.Fields)
            {
                string name = Enum.GetName(typeof(AuditField), key);
                string meterName = String.Empty;
                string coverName = String.Empty;

                if (Enum.IsDefined(typeof(ZENVIVIAMeterNames), name))
                {
                    ZENVIVIAMeterNames cname = (ZENVIVIAMeterNames)Enum.Parse(typeof(ZENVIVIAMeterNames), name);
                    meterName = Convert.ToString(cname);
                }
                if (Enum.IsDefined(typeof(ZENVIVIACoverageNames), name))
                {
                    ZENVIVIACoverageNames cname = (ZENVIVIACoverageNames)Enum.Parse(typeof(ZENVIVIACoverageNames), name);
                    coverName = Convert.ToString(cname);
                }

                // A null value becomes an empty string, which every parse below rejects, so such a
                // key adds no entry.
                string val = auditData[key] != null ? Convert.ToString(auditData[key]) : String.Empty;
                // Created for each key so that the separator chosen for one value does not carry
                // over to the next.
                NumberFormatInfo numFormat = new NumberFormatInfo();

                if (!String.IsNullOrEmpty(meterName) || !String.IsNullOrEmpty(coverName))
                {
                    CultureInfo culture = CultureInfo.CurrentCulture;
                    numFormat.CurrencyDecimalSeparator = Convert.ToString(culture.NumberFormat.NumberDecimalSeparator);
                    // Values normally use the current culture's decimal mark. Under a comma
                    // culture a value in parentheses is read with '.', and under a dot culture a
                    // value in square brackets with ',', the brackets dropped. The Currency style
                    // also reads "(12.5)" as -12.5.
                    if (Convert.ToString(culture.NumberFormat.NumberDecimalSeparator) == ",")
                    {
                        if (val.IndexOf('(') >= 0 && val.IndexOf(')') >= 0)
                        {
                            numFormat.CurrencyDecimalSeparator = ".";
                        }
                    }
                    else if ((Convert.ToString(culture.NumberFormat.NumberDecimalSeparator) == ".") && val.IndexOf('[') >= 0 && val.IndexOf(']') >= 0)
                    {
                        numFormat.CurrencyDecimalSeparator = ",";
                        val = val.Replace("[", "").Replace("]", "");
                    }
                }

                if (!String.IsNullOrEmpty(meterName))
                {
                    double value;
                    // If the Currency parse fails, a plain parse with the current culture's
                    // defaults is tried; when both fail, the key adds nothing.
                    if (Double.TryParse(val, NumberStyles.Currency, numFormat, out value))
                        ZENVIVIAMeters.Add(new ZENVIVIAMeter(dt, (ZENVIVIAMeterNames)Enum.Parse(typeof(ZENVIVIAMeterNames), meterName), value));
                    else if (Double.TryParse(val, out value))
                        ZENVIVIAMeters.Add(new ZENVIVIAMeter(dt, (ZENVIVIAMeterNames)Enum.Parse(typeof(ZENVIVIAMeterNames), meterName), value));
                }
                else if (!String.IsNullOrEmpty(coverName))
                {
                    double value;
                    if (Double.TryParse(val, NumberStyles.Currency, numFormat, out value))
                        ZENVIVIACoverages.Add(new ZENVIVIACoverage(dt, (ZENVIVIACoverageNames)Enum.Parse(typeof(ZENVIVIACoverageNames), coverName), value));
                    else if (Double.TryParse(val, out value))
                        ZENVIVIACoverages.Add(new ZENVIVIACoverage(dt, (ZENVIVIACoverageNames)Enum.Parse(typeof(ZENVIVIACoverageNames), coverName), value));
                }
                else if (key == AuditField.Printer_TotalPages || key == AuditField.Printer_TotalColorPages ||
                    key == AuditField.Printer_TotalMonoPages)
                {
                    // These keys are cast by number, so the meter name is whichever
                    // ZENVIVIAMeterNames member shares the AuditField's numeric value. numFormat
                    // was not adjusted for them and keeps '.'.
                    double value;
                    if (Double.TryParse(val, NumberStyles.Currency, numFormat, out value))
                        ZENVIVIAMeters.Add(new ZENVIVIAMeter(dt, (ZENVIVIAMeterNames)key, value));
                    else if (Double.TryParse(val, out value))
                        ZENVIVIAMeters.Add(new ZENVIVIAMeter(dt, (ZENVIVIAMeterNames)key, value));                    
                }
                else if (key == AuditField.Printer_TrayLifeCount || key == AuditField.Printer_TrayLifeMaxCount)
                {
                    double value;
                    if (Double.TryParse(val, NumberStyles.Currency, numFormat, out value))
                        ZENVIVIAMeters.Add(new ZENVIVIAMeter(dt, (ZENVIVIAMeterNames)key, value));
                    else if (Double.TryParse(val, out value))
                        ZENVIVIAMeters.Add(new ZENVIVIAMeter(dt, (ZENVIVIAMeterNames)key, value));                    
                }
            }

            // Only the supply and alert groups are read. A record without a description is
            // skipped, and each kept record becomes a new instance initialized from that record
            // and dt.
            foreach (AuditGroup groupKey in auditData.Groups.Keys)
            {
                if (groupKey == AuditGroup.SupplyRecords)
                {
                    PrinterAuditData[] group = auditData.Groups[groupKey];
                    for (int i = 0; i < group.Length; i++)
                    {
                        PrinterAuditData rec = group[i];
                        if (rec[AuditField.Supply_Description] != null)
                        {
                            ZENVIVIASupply addSupply = ZENVIVIASupply.NewInstance();
                            addSupply.Initialize(rec, dt);
                            ZENVIVIASupplies.Add(addSupply);
                        }
                    }
                }
                else if (groupKey == AuditGroup.AlertRecords)
                {
                    PrinterAuditData[] group = auditData.Groups[groupKey];
                    for (int i = 0; i < group.Length; i++)
                    {
                        PrinterAuditData rec = group[i];
                        if (rec[AuditField.Alert_Description] != null)
                        {
                            ZENVIVIAAlertEntry addEntry = ZENVIVIAAlertEntry.NewInstance();
                            addEntry.Initialize(rec, dt);
                            ZENVIVIAAlertEntries.Add(addEntry);
                        }
                    }
                }
            }
            // A status that was not populated is dropped, so it serializes as a nil element.
            if (!statusPopulated)
            {
                DeviceStatus = null;
            }
        }
    }

    /// <summary>
    /// Root object holding version data, an error code with details, and the device list.
    /// </summary>
    [Serializable]
    public class ZENVIVIAAuditData
    {
        [XmlAttribute]
        public string Version;
        [XmlAttribute]
        public string EngineVersion;
        public DataCollectionErrors ErrorCode;
        public string ErrorDetails;
        public List<ZENVIVIADevice> Devices;

        /// <summary>
        /// Version and EngineVersion both come from PrinterManager, the latter from its assembly
        /// version. ErrorDetails starts empty and Devices starts as an empty list, so neither is
        /// null.
        /// </summary>
        public ZENVIVIAAuditData()
        {
            Version = Convert.ToString(PrinterManager.CurrentFmaulmVersion);
            EngineVersion = Convert.ToString(typeof(PrinterManager).Assembly.GetName().Version);
            ErrorDetails = String.Empty;
            this.Devices = new List<ZENVIVIADevice>();
        }

        /// <summary>
        /// Copies each AuditField in PrinterAuditData.Values that is present and non-null into o's
        /// public member of the same name, converted by PrintingUtil.ConvertValue to that member's
        /// type. If AuditField had a member named Model, its value would be converted to string and
        /// stored in ZENVIVIADevice.Model. A field is tried before a property, and no property is
        /// tried once a matching field exists, even if its conversion failed; a failed conversion
        /// skips that member silently.
        /// </summary>
        internal static void ApplyAuditValues(object o, PrinterAuditData auditData)
        {
            foreach (AuditField auditField in PrinterAuditData.Values)
            {
                if (auditData.HasField(auditField))
                {
                    if (auditData[auditField] != null)
                    {
                        string name = Enum.GetName(typeof(AuditField), auditField);
                        if (String.IsNullOrEmpty(name))
                            continue;
                        else
                        {
                            // GetField and GetProperty with only a name look at public members,
                            // both instance and static.
                            FieldInfo fi = o.GetType().GetField(name);
                            if (fi != null)
                            {
                                try
                                {
                                    object var = null;
                                    var = PrintingUtil.ConvertValue(auditData[auditField], fi.FieldType);
                                    fi.SetValue(o, var);
                                }
                                catch
                                {
                                    continue;
                                }
                                continue;
                            }
                            PropertyInfo pi = o.GetType().GetProperty(name);
                            if (pi != null && pi.CanWrite)
                            {
                                try
                                {
                                    object var = null;
                                    var = PrintingUtil.ConvertValue(auditData[auditField], pi.PropertyType);
                                    pi.SetValue(o, var, null);
                                }
                                catch
                                {
                                    continue;
                                }
                                continue;
                            }
                        }
                    }
                }
            }
        }
    }
}
