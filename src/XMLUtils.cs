/*
 * Null-tolerant helpers for reading and writing order XML. A missing node or attribute yields the
 * caller's default, and the XMLAttribAsString overloads upper-case whatever they return.
 */
using System;
using System.Xml;

namespace ValleRio
{
    public static class XMLUtils
    {
        public static Boolean StringAsBool(String value)
        {
            // A null value throws. "yes", "1" and "true" in any case give true, and everything
            // else gives false.
            return value.ToUpper() == "YES" || value.ToUpper() == "1" || value.ToUpper() == "TRUE";
        }


        public static String XMLAttribAsString(XmlNode xNode, String sAttributeName, String sDefaultValue)
        {
            return XMLAttribAsStringLiteral(xNode, sAttributeName, sDefaultValue).ToUpper();
        }


        public static Int32 XMLAttribAsInt(XmlNode xNode, String sAttributeName, int nDefaultValue)
        {
            // A missing attribute falls back to the default's text, so a default of 1 parses to 1.
            // A non-numeric value throws FormatException.
            String s = XMLAttribAsStringLiteral(xNode, sAttributeName, nDefaultValue.ToString());
            return Convert.ToInt32(s);
        }

        // Helper to extract attribs and convert to uppercase
        public static String XMLAttribAsString(XmlNode xNode, String sAttributeName)
        {
            return XMLAttribAsStringLiteral(xNode, sAttributeName, String.Empty).ToUpper();
        }

        public static String XMLAttribAsStringLiteral(XmlNode xNode, String sAttributeName, String sDefaultValue)
        {



            if (xNode == null) return sDefaultValue;

            // Non-element nodes such as text have no Attributes collection, so they get the
            // default.
            if (xNode.NodeType == XmlNodeType.Element)
            {
                XmlNode attrib = xNode.Attributes.GetNamedItem(sAttributeName);

                if (attrib != null)
                    return attrib.Value;
            }

            return sDefaultValue;

        }

        public static String XMLAttribAsStringLiteral(XmlNode xNode, String sAttributeName)
        {

            return XMLAttribAsStringLiteral(xNode, sAttributeName, String.Empty);
        }

        public static XmlNode getFirstChildByName(XmlNode xNode, String sNodeName)
        {
            if (xNode == null) return null;

            for (XmlNode n = xNode.FirstChild; n != null; n = n.NextSibling)
            {
                // Matches the exact, case-sensitive name among direct children only; deeper
                // descendants are never searched.
                if (n.Name == sNodeName) return n;
            }

            return null;
        }

        public static String getElementContent(XmlNode xNode)
        {
            if (xNode == null)
                return String.Empty;

            // InnerText joins the text of all descendants.
            return xNode.InnerText;
        }

        public static void setElementContent(XmlNode xNode, String s)
        {
            xNode.InnerText = s;
        }

        public static void setAttribute(XmlNode node, string name, string value)
        {
            XmlAttribute attribute = node.OwnerDocument.CreateAttribute(name);
            attribute.Value = value;

            // SetNamedItem replaces any existing attribute with the same name.
            node.Attributes.SetNamedItem(attribute);
        }
    }
}
