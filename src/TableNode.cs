using System;
using System.Xml;
using System.Xml.Serialization;
using System.Diagnostics;

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
[System.Xml.Serialization.XmlRootAttribute("op", Namespace="", IsNullable=false)]
public class TableNode
{
	private TableCell[] cField;

	private TableNode[] op1Field;

	private string dField;

	private string tableNameField;

	[System.Xml.Serialization.XmlElementAttribute("c")]
	public TableCell[] Cells
	{
		get
		{
			return this.cField;
		}
		set
		{
			this.cField = value;
		}
	}

	[System.Xml.Serialization.XmlElementAttribute("op")]
	public TableNode[] Children
	{
		get
		{
			return this.op1Field;
		}
		set
		{
			this.op1Field = value;
		}
	}

	[System.Xml.Serialization.XmlAttributeAttribute("d")]
	public string Description
	{
		get
		{
			return this.dField;
		}
		set
		{
			this.dField = value;
		}
	}

	[System.Xml.Serialization.XmlAttributeAttribute()]
	public string tableName
	{
		get
		{
			return this.tableNameField;
		}
		set
		{
			this.tableNameField = value;
		}
	}
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
public class TableCell
{
	private string nField;

	private string dField;

	private string vField;

	[System.Xml.Serialization.XmlAttributeAttribute("n")]
	public string Name
	{
		get
		{
			return this.nField;
		}
		set
		{
			this.nField = value;
		}
	}

	[System.Xml.Serialization.XmlAttributeAttribute("d")]
	public string Description
	{
		get
		{
			return this.dField;
		}
		set
		{
			this.dField = value;
		}
	}

	[System.Xml.Serialization.XmlAttributeAttribute("v")]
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
}
