/*
 * Holds the five string attributes of an oid element for XML serialization. The XML names come
 * from the XmlAttribute arguments, not the property names, so Column reads col, Key reads s and
 * Value reads v. Renaming a property leaves the XML format unchanged, while changing an argument
 * changes it. An attribute missing from the XML leaves its property null.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

[DebuggerStepThrough, GeneratedCode("xsd", "2.0.50727.3038"), DesignerCategory("code"), Serializable, XmlType(AnonymousType=true)]
public class ObjectIdentifier
{
    private string typeField;
    private string sField;
    private string colField;
    private string vField;
    private string valueTypeField;

    [XmlAttribute("col")]
    public string Column
    {
        get
        {
            return this.colField;
        }
        set
        {
            this.colField = value;
        }
    }

    [XmlAttribute("s")]
    public string Key
    {
        get
        {
            return this.sField;
        }
        set
        {
            this.sField = value;
        }
    }

    [XmlAttribute("type")]
    public string Type
    {
        get
        {
            return this.typeField;
        }
        set
        {
            this.typeField = value;
        }
    }

    [XmlAttribute("v")]
    public string Value
    {
        get
        {
            return this.vField;
        }
        set
        {
            this.vField = value;
        }
    }

    [XmlAttribute("valueType")]
    public string valueType
    {
        get
        {
            return this.valueTypeField;
        }
        set
        {
            this.valueTypeField = value;
        }
    }
}
