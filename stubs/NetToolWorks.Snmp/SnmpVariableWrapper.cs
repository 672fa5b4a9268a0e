// Stand-in for the outside SNMP library (not served by any registry): written for this build from
// its callers, not the vendor's code.
namespace NetToolWorks.Snmp
{
    using System;
    using System.Text;

    /// <summary>
    /// One variable binding of an SNMP response.
    /// </summary>
    public sealed class SnmpVariableWrapper
    {
        private readonly string oid;
        private readonly byte type;
        private readonly byte[] bytes;

        public SnmpVariableWrapper(string oid, byte type, byte[] bytes)
        {
            this.oid = oid.TrimStart('.');
            this.type = type;
            this.bytes = bytes;
        }

        /// <summary>
        /// The OID in dotted form, without a leading dot.
        /// </summary>
        public string Oid
        {
            get { return oid; }
        }

        /// <summary>
        /// The BER tag of the value.
        /// </summary>
        public byte Type
        {
            get { return type; }
        }

        /// <summary>
        /// INTEGER, Counter32, Gauge32 and TimeTicks as int, Counter64 as long, OCTET STRING as
        /// text, OBJECT IDENTIFIER and IpAddress in dotted form. NULL and the exceptions
        /// noSuchObject, noSuchInstance and endOfMibView give null.
        /// </summary>
        public object Data
        {
            get
            {
                switch (type)
                {
                    case Ber.Integer:
                    case Ber.Counter32:
                    case Ber.Gauge32:
                    case Ber.TimeTicks:
                        return unchecked((int)Ber.ReadInteger(bytes));
                    case Ber.Counter64:
                        return Ber.ReadInteger(bytes);
                    case Ber.OctetString:
                        return Encoding.UTF8.GetString(bytes);
                    case Ber.ObjectIdentifier:
                        return Ber.ReadOid(bytes);
                    case Ber.IpAddress:
                        return string.Join(".", Array.ConvertAll(bytes, b => b.ToString()));
                    case Ber.Null:
                    case Ber.NoSuchObject:
                    case Ber.NoSuchInstance:
                    case Ber.EndOfMibView:
                        return null;
                    default:
                        return AsBytes();
                }
            }
        }

        /// <summary>
        /// The raw bytes of the value.
        /// </summary>
        public byte[] AsBytes()
        {
            return (byte[])bytes.Clone();
        }
    }
}
