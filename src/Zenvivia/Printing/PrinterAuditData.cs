namespace Zenvivia.Printing
{
    using System;
    using System.Collections.Generic;
    using System.Text.RegularExpressions;

    /// <summary>
    /// One device or row record: the fields it holds, each with a value or null, and the groups of
    /// row records under it.
    /// </summary>
    public class PrinterAuditData
    {
        /// <summary>
        /// Every AuditField.
        /// </summary>
        public static readonly AuditField[] Values = (AuditField[])Enum.GetValues(typeof(AuditField));

        /// <summary>
        /// The value type of Values[i], by the block the field stands in.
        /// </summary>
        public static readonly Type[] SharedValueTypes = Array.ConvertAll(Values, delegate(AuditField field)
        {
            if (field < AuditField.AccountingInfo)
                return typeof(int);
            if (field < AuditField.LegacyPclIdDevelopmentDate)
                return typeof(string);
            if (field < AuditField.IgnoredSupply)
                return typeof(DateTime);
            if (field < AuditField.ConsumableLevelPercent)
                return typeof(bool);
            return typeof(double);
        });

        /// <summary>
        /// One leading character that is not a letter or digit.
        /// </summary>
        public static readonly Regex SNstringRegex = new Regex("^[^A-Za-z0-9]");

        private readonly List<AuditField> fields = new List<AuditField>();
        private readonly Dictionary<AuditField, object> values = new Dictionary<AuditField, object>();
        private readonly Dictionary<AuditGroup, PrinterAuditData[]> groups = new Dictionary<AuditGroup, PrinterAuditData[]>();

        /// <summary>
        /// A record holding the given fields, all null.
        /// </summary>
        public PrinterAuditData(AuditField[] fields)
        {
            foreach (AuditField field in fields)
            {
                this[field] = null;
            }
        }

        /// <summary>
        /// The value, or null also for a field the record lacks. Setting adds the field.
        /// </summary>
        public object this[AuditField field]
        {
            get
            {
                object value;
                values.TryGetValue(field, out value);
                return value;
            }
            set
            {
                if (!values.ContainsKey(field))
                {
                    fields.Add(field);
                }
                values[field] = value;
            }
        }

        /// <summary>
        /// Whether the record holds the field, whatever its value.
        /// </summary>
        public bool HasField(AuditField field)
        {
            return values.ContainsKey(field);
        }

        /// <summary>
        /// The fields held, in the order they were added.
        /// </summary>
        public AuditField[] Fields
        {
            get { return fields.ToArray(); }
        }

        /// <summary>
        /// True when no field holds a value.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                foreach (object value in values.Values)
                {
                    if (value != null)
                        return false;
                }
                return true;
            }
        }

        public Dictionary<AuditGroup, PrinterAuditData[]> Groups
        {
            get { return groups; }
        }
    }
}
