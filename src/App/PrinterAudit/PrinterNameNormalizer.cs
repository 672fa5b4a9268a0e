/*
 * Normalizes model names and job fields in audit data. A static table, loaded once from an
 * embedded resource, maps lowercased model names to replacements. Collect first strips a leading
 * segment of the document identification when it matches the accounting info, and may take a user
 * id from a job name in angle brackets. It then lowercases and maps the model and runs the prefix
 * step a second time. For known devices it also drops a trailing LX, PX or 6X word from the model
 * text.
 */
namespace App.PrinterAudit
{
    using Zenvivia.Printing;
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.IO;
    using System.Reflection;
    using System.Text.RegularExpressions;

    internal sealed class PrinterNameNormalizer : IAuditHandler
    {
        private static readonly StringDictionary ModelMap;
        private Logger logger;

        static PrinterNameNormalizer()
        {
            ModelMap = new StringDictionary();
            using (StreamReader reader = new StreamReader(Assembly.GetExecutingAssembly().GetManifestResourceStream(typeof(PrintingUtil), PrintingUtil.EmbeddedDataResourcePrefix + ".ModelSan.dat")))
            {
                while (true)
                {
                    string line = reader.ReadLine();
                    if (line == null)
                    {
                        break;
                    }
                    // Each resource line is split on double quotes. The lowercased first part is
                    // the key, and the value is the third part when there are exactly three parts,
                    // else the second, so a"b maps a to b and a"b"c maps a to c. A line with no
                    // quote throws on parts[1], and a repeated key throws in Add.
                    string[] parts = line.Split(new char[] { '"' });
                    ModelMap.Add(parts[0].ToLower(), (parts.Length == 3) ? parts[2] : parts[1]);
                }
            }
        }

        internal PrinterNameNormalizer(Logger logger)
        {
            this.logger = logger;
        }

        private static string NormalizeModel(string model)
        {
            if (model == null)
            {
                return null;
            }
            // An unmapped model is returned lowercased, and a mapped one returns its replacement
            // lowercased, so the stored model is always lowercase or null.
            string mapped = ModelMap[model.ToLower()];
            if (mapped == null)
            {
                return model.ToLower();
            }
            return mapped.ToLower();
        }

        private static void StripAccountPrefix(PrinterAuditData data)
        {
            string account = data[AuditField.AccountingInfo] as string;
            string document = data[AuditField.DocumentIdentification] as string;
            // Both accounting info and document identification must be strings; otherwise nothing
            // changes, and the job name check below is skipped too.
            if ((account == null) || (document == null))
            {
                return;
            }
            string[] parts = document.Split(new char[] { '.' });
            // The match ignores case. Example: account "sales-east" and document
            // "sales.report.pdf" give "report.pdf". A document without a dot is left alone.
            if ((parts.Length > 1) && account.ToLower().StartsWith(parts[0].ToLower()))
            {
                data[AuditField.DocumentIdentification] = string.Join(".", parts, 1, parts.Length - 1);
            }
            string jobName = data[AuditField.JobName] as string;
            if (jobName == null)
            {
                return;
            }
            string trimmed = jobName.Trim();
            // Example: "<jdoe>" sets UserId to "jdoe". For "<ab> x <cd>" the first '>' ends the
            // id, giving "ab".
            if (trimmed.StartsWith("<") && trimmed.EndsWith(">"))
            {
                int index = trimmed.IndexOf(">");
                data[AuditField.UserId] = trimmed.Substring(1, index - 1);
            }
        }

        void IAuditHandler.Collect(ResolveContext context, string prefix, PrinterAuditData data, int timeout, string deviceName, string[] fieldOids, Dictionary<PrinterManager.RuntimeDataType, byte[]> runtimeData)
        {
            StripAccountPrefix(data);
            data[AuditField.Model] = NormalizeModel(data[AuditField.Model] as string);
            // This second pass can drop one more leading segment if the shortened document
            // identification still starts with a segment that the account begins with.
            StripAccountPrefix(data);
            this.StripModelSuffix(deviceName, data);
        }

        /// <summary>
        /// Acts only for known device names. It matches model text that ends in whitespace plus LX,
        /// PX or 6X, ignoring case. The captured leading text is kept and the suffix dropped.
        /// </summary>
        private void StripModelSuffix(string deviceName, PrinterAuditData data)
        {
            if (PrintingUtil.IsKnownDeviceName(deviceName))
            {
                string model = data[AuditField.ModelText] as string;
                if (model == null)
                {
                    return;
                }
                // Example: "Model 500 PX" becomes "Model 500". With several spaces before the
                // suffix, all but the last stay in the captured text, because (.+) is greedy.
                Regex regex = new Regex(@"^(.+)\s+[LP6]X$", RegexOptions.IgnoreCase);
                Match match = regex.Match(model);
                if (match.Success)
                {
                    string key = match.Groups[1].ToString();
                    if (!string.IsNullOrEmpty(key))
                    {
                        model = key;
                        data[AuditField.ModelText] = model;
                    }
                }
            }
        }
    }
}
