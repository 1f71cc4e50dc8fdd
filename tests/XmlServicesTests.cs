using System;
using System.IO;
using System.Xml;
using Xunit;

namespace ObraRo.Tests
{
    public class XmlServicesTests
    {
        static XmlDocument Document()
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<root><group><item name=\"a\" color=\"red\">x</item><item name=\"b\" /></group></root>");
            return doc;
        }

        [Fact]
        public void SetInnerXmlAndSetAttribute()
        {
            XmlDocument doc = Document();
            Assert.True(XmlServices.SetInnerXml(doc, "group", "item", "b", "<sub />"));
            Assert.Equal("<sub />", doc.SelectSingleNode("//item[@name='b']").InnerXml);
            // No item has name "c", so the call reports false.
            Assert.False(XmlServices.SetInnerXml(doc, "group", "item", "c", "<sub />"));

            Assert.True(XmlServices.SetAttribute(doc, "group", "item", "size", "2"));
            // The two-name overload searches the whole document, not only "group".
            Assert.Equal("2", XmlServices.GetAttribute(doc, "item", "size"));
            Assert.False(XmlServices.SetAttribute(doc, "missing", "item", "size", "2"));

            // This overload picks the item whose "name" attribute equals "b" and sets its "color".
            Assert.True(XmlServices.SetAttribute(doc, "group", "item", "name", "b", "color", "blue"));
            Assert.Equal("blue", XmlServices.GetAttribute(doc, "group", "item", "b", "color"));
            Assert.False(XmlServices.SetAttribute(doc, "group", "item", "name", "c", "color", "blue"));
        }

        [Fact]
        public void GetAttribute()
        {
            XmlDocument doc = Document();
            Assert.Equal("red", XmlServices.GetAttribute(doc, "group", "item", "a", "color"));
            Assert.Null(XmlServices.GetAttribute(doc, "group", "item", "c", "color"));
            // Without a name filter, the first item in the group ("a") is read.
            Assert.Equal("red", XmlServices.GetAttribute(doc, "group", "item", "color"));
            Assert.Null(XmlServices.GetAttribute(doc, "missing", "item", "color"));
            Assert.Equal("red", XmlServices.GetAttribute(doc, "item", "color"));
            Assert.Null(XmlServices.GetAttribute(doc, "missing", "color"));
        }

        [Fact]
        public void LoadXMLDocReturnsTheFailure()
        {
            string folder = TestFolder.Create();
            string valid = Path.Combine(folder, "valid.xml");
            File.WriteAllText(valid, "<root><item name=\"a\" /></root>");
            XmlDocument doc = new XmlDocument();
            // A null return means the load succeeded; failures come back as the exception object
            // instead of being thrown.
            Assert.Null(XmlServices.LoadXMLDoc(valid, false, ref doc));
            Assert.Equal("a", XmlServices.GetAttribute(doc, "item", "name"));

            // A missing file yields some IOException subtype, so only assignability is checked.
            Assert.IsAssignableFrom<IOException>(XmlServices.LoadXMLDoc(Path.Combine(folder, "missing.xml"), false, ref doc));
            string bad = Path.Combine(folder, "bad.xml");
            File.WriteAllText(bad, "<root><item></root>");
            // IsType requires exactly XmlException for malformed markup, not a subclass.
            Assert.IsType<XmlException>(XmlServices.LoadXMLDoc(bad, false, ref doc));
        }

        [Fact]
        public void RepairReplacesOnlyTheInvalidCharacter()
        {
            string path = Path.Combine(TestFolder.Create(), "invalid.xml");
            // U+0001 is not allowed in XML 1.0, so a plain load of this file fails.
            File.WriteAllText(path, "<root><item name=\"a\">x\u0001y</item></root>");
            XmlDocument doc = new XmlDocument();

            // With repair on, the bad character becomes a space, and the repaired text is written
            // back to the file.
            Assert.Null(XmlServices.LoadXMLDoc(path, true, ref doc));
            Assert.Equal("x y", doc.SelectSingleNode("//item").InnerText);
            Assert.Equal("<root><item name=\"a\">x y</item></root>", File.ReadAllText(path).TrimEnd());
        }
    }
}
