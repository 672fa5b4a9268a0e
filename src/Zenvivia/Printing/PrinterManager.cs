namespace Zenvivia.Printing
{
    using System;
    using System.Collections.Generic;
    using App.PrinterAudit;
    using BriroVan.Engine.Data;
    using Zenvivia.Printing.PrinterProcessors.StuffedCartridges;

    /// <summary>
    /// One device's audit engine: runs the audit handlers over its record and asks the value
    /// readers, which live as long as this instance, so their caches do too.
    /// </summary>
    public sealed class PrinterManager : IDisposable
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

        private readonly ResolveContext context;
        private readonly Logger logger;
        private SerializableDictionary<string, StuffedCartridge> stuffedCartridges;
        private readonly ISnmpReader[] readers;

        public PrinterManager(ResolveContext context, Logger logger, SerializableDictionary<string, StuffedCartridge> stuffedCartridges)
        {
            this.context = context;
            this.logger = logger;
            this.stuffedCartridges = stuffedCartridges;
            readers = new ISnmpReader[] { new SnmpValueReader(), new SocketNameResolver(), new WebValueResolver() };
        }

        /// <summary>
        /// Runs every handler in turn over the record. A handler that cannot be created or that
        /// throws is named in ErrorDetails, and the next one still runs. The record then fills one
        /// device of the result.
        /// </summary>
        public ZENVIVIAAuditData Audit(string prefix, PrinterAuditData auditData, int timeout, string model, string[] fieldOids, Dictionary<RuntimeDataType, byte[]> runtimeData)
        {
            DateTime time = DateTime.Now;
            ZENVIVIAAuditData result = new ZENVIVIAAuditData();
            KeyValuePair<string, Func<IAuditHandler>>[] handlers = new KeyValuePair<string, Func<IAuditHandler>>[]
            {
                Handler(() => new PrinterAuditCollector(logger)),
                Handler(() => new AuditProcessor(ref stuffedCartridges, logger)),
                Handler(() => new PrinterAuditor(logger)),
                Handler(() => new JobCountAuditor(logger)),
                Handler(() => new PrinterAuditHandler(logger)),
                Handler(() => new RemoteStatusCollector(logger)),
                Handler(() => new PrinterNameNormalizer(logger)),
                Handler(() => new AuditDataNormalizer(logger))
            };
            foreach (KeyValuePair<string, Func<IAuditHandler>> handler in handlers)
            {
                try
                {
                    handler.Value().Collect(context, prefix, auditData, timeout, model, fieldOids, runtimeData);
                }
                catch (Exception e)
                {
                    result.ErrorCode = DataCollectionErrors.AuditHandlerFailed;
                    result.ErrorDetails += handler.Key + ": " + e.Message + Environment.NewLine;
                }
            }
            ZENVIVIADevice device = new ZENVIVIADevice();
            device.LoadFromAudit(auditData, time);
            result.Devices.Add(device);
            return result;
        }

        /// <summary>
        /// The first answer that is not null; a reader that throws is passed over.
        /// </summary>
        public object Read(string name, string query, int timeout)
        {
            foreach (ISnmpReader reader in readers)
            {
                try
                {
                    object value = reader.Read(context, name, query, timeout);
                    if (value != null)
                    {
                        return value;
                    }
                }
                catch (Exception)
                {
                }
            }
            return null;
        }

        public void Dispose()
        {
            foreach (ISnmpReader reader in readers)
            {
                ((IDisposable)reader).Dispose();
            }
        }

        private static KeyValuePair<string, Func<IAuditHandler>> Handler<T>(Func<T> create) where T : IAuditHandler
        {
            return new KeyValuePair<string, Func<IAuditHandler>>(typeof(T).Name, () => create());
        }
    }
}
