/*
 * Checks building and reading an XML.XmlDocument by path: nodes and siblings created on demand,
 * attributes set and overwritten, and empty strings for anything missing.
 */
using System.Xml;
using Xunit;

namespace DRAVEVIO.Robotics.Paint.Tests
{
    public class XmlTests
    {
        [Fact]
        public void NodesAndAttributesByPath()
        {
            XML.XmlDocument document = new XML.XmlDocument();
            // The index in SetNode counts from zero and missing siblings are created, so [1] makes
            // an empty first item and a second one holding the text.
            document.SetNode("root/item[1]", "second");
            Assert.Equal("<root><item /><item>second</item></root>", document.OuterXml);

            // A leading slash and a descendant step are accepted; the first matching item is
            // returned.
            XmlNode first = document.SetNode("/root//item", "first");
            document.SetNode("root/item[1]", "2nd");
            // An empty value returns the existing node and leaves its text as it was.
            Assert.Same(first, document.SetNode("root/item[0]", ""));
            document.SetAttribute(first, "id", "a");
            document.SetAttribute(first, "id", "b");
            Assert.Equal("<root><item id=\"b\">first</item><item>2nd</item></root>", document.OuterXml);

            // GetNode counts from one, as XPath does, so [2] is the item that SetNode called [1].
            Assert.Equal("2nd", document.GetNode("root/item[2]/text()"));
            Assert.Equal("", document.GetNode("root/missing"));
            Assert.Equal("b", XML.XmlDocument.GetAttribute(first, "id"));
            Assert.Equal("b", document.GetAttribute("root/item", "id"));
            // A missing attribute or a missing node both read as an empty string.
            Assert.Equal("", document.GetAttribute("root/item", "name"));
            Assert.Equal("", document.GetAttribute("root/missing", "id"));
        }
    }
}
