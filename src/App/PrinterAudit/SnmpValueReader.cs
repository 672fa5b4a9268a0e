/*
 * Reads one SNMP variable at prefix plus oid through the resolve context, turns its data into a
 * string, and converts that to a type named by a StringTable entry. Dispose does nothing.
 */
using System;
using NetToolWorks.Snmp;
using Zenvivia.Printing;

namespace App.PrinterAudit {
    internal sealed class SnmpValueReader : ISnmpReader, IDisposable
    {
        public SnmpValueReader()
        {
        }

        object ISnmpReader.Read(ResolveContext context, string prefix, string oid, int timeout)
        {
            string str = Convert.ToString(context.Get(prefix + oid).Data);
			if (str == null)
			{
				throw new InvalidOperationException();
			}
			return PrintingUtil.ConvertValue(str, Type.GetType(StringTable.Lookup(5235)));
        }

        void IDisposable.Dispose()
        {
        }
    }

}
