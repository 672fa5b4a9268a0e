/*
 * Reads a record file into a device record with nested row groups, audits it through one
 * PrinterManager over an SNMP session to ADDRESS, then prints the record and its rows back in the
 * input form, followed by the result as XML. The record is printed after the audit, so it shows
 * whatever the handlers added or changed. A wrong argument count returns 2. A failing handler only
 * shows in the result's ErrorDetails, while a bad address or a bad line in FILE throws out of
 * Main.
 */
using System;
using System.IO;
using System.Net;
using System.Xml.Serialization;
using App.PrinterAudit;
using BriroVan.Engine.Data;
using Zenvivia.Printing;
using Zenvivia.Printing.PrinterProcessors.StuffedCartridges;

namespace AuditExample
{
    /// <summary>
    /// Audits one device: AuditExample ADDRESS FILE. FILE holds one field a line, "Field=Value"
    /// for the device or "Group.Row.Field=Value" for a row of a group. The record is printed in
    /// the same form after the run, then the result as XML.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: AuditExample ADDRESS FILE");
                return 2;
            }
            PrinterAuditData data = ReadRecord(args[1]);
            // The session uses the community "public" on the default port 161.
            ResolveContext context = new ResolveContext(IPAddress.Parse(args[0]), "public");
            // Disposing the manager disposes its value readers.
            using (PrinterManager manager = new PrinterManager(context, new Logger(), new SerializableDictionary<string, StuffedCartridge>()))
            {
                // There is one null entry per AuditField for the OIDs, and no runtime data. A
                // record without Model gives "", since Convert.ToString of null is empty.
                ZENVIVIAAuditData result = manager.Audit("", data, context.Timeout, Convert.ToString(data[AuditField.Model]), new string[PrinterAuditData.Values.Length], null);
                WriteRecord("", data);
                foreach (AuditGroup group in data.Groups.Keys)
                {
                    for (int row = 0; row < data.Groups[group].Length; row++)
                    {
                        // A prefix such as "SupplyRecords.0." prints each row line in the form
                        // ReadRecord parses, so the output can be read back.
                        WriteRecord(group + "." + row + ".", data.Groups[group][row]);
                    }
                }
                new XmlSerializer(typeof(ZENVIVIAAuditData)).Serialize(Console.Out, result);
                Console.WriteLine();
            }
            return 0;
        }

        /// <summary>
        /// A value that parses as an integer is stored as int; an empty value leaves the field
        /// present and null.
        /// </summary>
        private static PrinterAuditData ReadRecord(string path)
        {
            // The record starts with no fields, and each line adds one.
            PrinterAuditData data = new PrinterAuditData(new AuditField[0]);
            foreach (string line in File.ReadAllLines(path))
            {
                int equals = line.IndexOf('=');
                if (equals < 0)
                    continue;
                // Any key that does not have three parts sets its last part on the device record.
                // Only the first '=' splits the line, so a value may itself contain '='.
                string[] key = line.Substring(0, equals).Trim().Split('.');
                string text = line.Substring(equals + 1).Trim();
                int number;
                // For example, "42" becomes int 42, "Black" stays a string, and "" becomes null.
                object value = text.Length == 0 ? null : int.TryParse(text, out number) ? (object)number : text;
                PrinterAuditData record = data;
                if (key.Length == 3)
                {
                    // An unknown group or field name makes Enum.Parse throw, and a non-numeric row
                    // makes int.Parse throw.
                    AuditGroup group = (AuditGroup)Enum.Parse(typeof(AuditGroup), key[0]);
                    int row = int.Parse(key[1]);
                    PrinterAuditData[] rows;
                    if (!data.Groups.TryGetValue(group, out rows) || rows.Length <= row)
                    {
                        // A missing or short array grows to row + 1, keeping its rows. Setting row
                        // 3 on a one-row group gives four slots, of which 1 to 3 are null. The
                        // array is stored again because Resize makes a new one.
                        Array.Resize(ref rows, row + 1);
                        data.Groups[group] = rows;
                    }
                    if (rows[row] == null)
                        rows[row] = new PrinterAuditData(new AuditField[0]);
                    record = rows[row];
                }
                // A repeated field overwrites its value but keeps its first position in Fields.
                record[(AuditField)Enum.Parse(typeof(AuditField), key[key.Length - 1])] = value;
            }
            return data;
        }

        /// <summary>
        /// Prints only this record's own fields, in the order they were added; its groups are left
        /// out.
        /// </summary>
        private static void WriteRecord(string prefix, PrinterAuditData record)
        {
            foreach (AuditField field in record.Fields)
            {
                Console.WriteLine(prefix + field + "=" + Convert.ToString(record[field]));
            }
        }
    }
}
