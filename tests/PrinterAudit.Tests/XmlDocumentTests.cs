/*
 * Checks how XmlSerializer maps AuditEnvelope and TableNode from short attribute and element
 * names.
 */
using System.IO;
using System.Xml.Serialization;
using Xunit;

namespace PrinterAudit.Tests
{
    public class XmlDocumentTests
    {
        private static T Read<T>(string xml)
        {
            return (T)new XmlSerializer(typeof(T)).Deserialize(new StringReader(xml));
        }

        [Fact]
        public void AuditEnvelopeFillsTheAttributesThatArePresent()
        {
            // Attributes map as follows: type to Type, s to Key, col to Column, v to Value and
            // valueType to valueType.
            AuditEnvelope envelope = Read<AuditEnvelope>("<t><oid type=\"int\" s=\"k\" col=\"2\" v=\"7\" valueType=\"Int32\"/></t>");
            Assert.Equal("int", envelope.ObjectId.Type);
            Assert.Equal("k", envelope.ObjectId.Key);
            Assert.Equal("2", envelope.ObjectId.Column);
            Assert.Equal("7", envelope.ObjectId.Value);
            Assert.Equal("Int32", envelope.ObjectId.valueType);

            // An absent v attribute leaves Value null.
            Assert.Null(Read<AuditEnvelope>("<t><oid s=\"k\"/></t>").ObjectId.Value);
        }

        [Fact]
        public void TableNodeReadsCellsAndNestedNodes()
        {
            // The c elements become Cells and the nested op elements become Children. The d
            // attribute is read as Description at both levels.
            TableNode node = Read<TableNode>("<op d=\"root\" tableName=\"supplies\"><c n=\"a\" d=\"first\" v=\"1\"/><c n=\"b\" v=\"2\"/><op d=\"child\"><c n=\"x\" v=\"9\"/></op></op>");
            Assert.Equal("root", node.Description);
            Assert.Equal("supplies", node.tableName);
            Assert.Equal(2, node.Cells.Length);
            Assert.Equal("first", node.Cells[0].Description);
            Assert.Equal("2", node.Cells[1].Value);
            Assert.Single(node.Children);
            Assert.Equal("child", node.Children[0].Description);
            Assert.Equal("x", node.Children[0].Cells[0].Name);
        }
    }
}
