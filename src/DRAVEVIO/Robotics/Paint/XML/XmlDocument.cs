/*
 * Extends System.Xml.XmlDocument with path-based helpers. SetNode walks or creates elements along
 * a slash-separated path and sets their text. GetNode and the GetAttribute overloads read values
 * through XPath and return an empty string when nothing matches. SetAttribute updates an existing
 * attribute in place or appends a new one.
 */
using System;
using System.Xml;

namespace DRAVEVIO.Robotics.Paint.XML
{
    public class XmlDocument : System.Xml.XmlDocument
    {
        public XmlDocument()
        {
        }

        // return the node with the given path
        // the node is created if it does not exist
        public XmlNode SetNode(String path, String value)
        {
            // Each non-empty segment is a name with an optional zero-based index, such as b[2];
            // empty segments from a leading or doubled slash are skipped, and a path with no names
            // returns null.
            String[] parts = path.Split('/');
            XmlNode node = this;
            int index;
            int bracketOpen;
            int bracketClose;
            String name;
            XmlNode newNode = null;
            foreach (String part in parts)
            {
                if (part.Length > 0)
                {
                    index = 0;
                    bracketOpen = part.IndexOf('[');
                    bracketClose = part.IndexOf(']');
                    if ((bracketOpen != -1) && (bracketClose > bracketOpen))
                    {
                        index = int.Parse(part.Substring(bracketOpen + 1, bracketClose - bracketOpen - 1));
                        name = part.Remove(bracketOpen, part.Length - bracketOpen);
                    }
                    else
                        name = part;

                    foreach (XmlNode n in node.ChildNodes)
                    {
                        if (n.Name == name)
                        {
                            index--;
                            if (index == -1)
                            {
                                newNode = n;
                                break;
                            }
                        }
                    }

                    // Any shortfall is appended: for b[2] under a node with one b, the scan leaves
                    // index at 1, so two new b elements are added and the last one, the third b,
                    // is used.
                    for (; index != -1; index--)
                    {
                        newNode = CreateElement(name, "");
                        node.AppendChild(newNode);
                    }

                    node = newNode;
                }
            }

            if (newNode == null)
                return null;

            // An empty value leaves the text alone; otherwise the first text child is replaced, or
            // a new one is appended. value must not be null.
            if (value.Length == 0)
                return newNode;

            foreach (XmlNode childNode in newNode.ChildNodes)
            {
                if (childNode.NodeType == XmlNodeType.Text)
                {
                    childNode.Value = value;
                    return newNode;
                }
            }

            newNode.AppendChild(CreateTextNode(value));
            return newNode;
        }
        public String GetNode(String xpath)
        {
            XmlNode node = SelectSingleNode(xpath);
            if (node == null)
                return "";

            // An element's Value is null, so the xpath should select a text or attribute node,
            // such as a/b/text().
            return node.Value;
        }

        public void SetAttribute(XmlNode node, String attribute, String value)
        {
            if (node == null) return;

            // node must be an element, because Attributes is null for other node types.
            foreach (XmlAttribute a in node.Attributes)
            {
                if (a.Name == attribute)
                {
                    a.Value = value;
                    return;
                }
            }

            XmlAttribute t = CreateAttribute(attribute);
            t.Value = value;
            node.Attributes.Append(t);
        }

        public static string GetAttribute(XmlNode node, string attribute)
        {
            XmlElement el = node as XmlElement;
            if (el == null)
                return string.Empty;

            if (!el.HasAttribute(attribute))
                return string.Empty;
            if (el.Attributes[attribute].Value == null)
                return string.Empty;

            return el.Attributes[attribute].Value;
        }

        public String GetAttribute(String xpath, String attribute)
        {
            return GetAttribute(SelectSingleNode(xpath), attribute);
        }
    }
}
