/*
 * Maps an XML root element named t, in no namespace, to an object whose single oid child element
 * is read into an ObjectIdentifier through ObjectId.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

[DebuggerStepThrough, GeneratedCode("xsd", "2.0.50727.3038"), DesignerCategory("code"), Serializable, XmlType(AnonymousType=true), XmlRoot("t", Namespace="", IsNullable=false)]
public class AuditEnvelope
{
    private ObjectIdentifier oidField;

    [XmlElement("oid")]
    public ObjectIdentifier ObjectId
    {
        get
        {
            return this.oidField;
        }
        set
        {
            this.oidField = value;
        }
    }
}
