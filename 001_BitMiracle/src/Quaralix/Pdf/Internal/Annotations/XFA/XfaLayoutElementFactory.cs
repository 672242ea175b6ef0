/*
 * Turns an XFA XML fragment into a tree of layout elements. Create parses the string, reads the
 * root's name and its x, y, w and h measures converted to points, and picks an element class from
 * the root tag. It builds children by calling Create again on each child element's outer XML, so
 * every level is reparsed from text. XML errors surface as PdfException, while measure parsing
 * reports through the onError callback passed down the whole tree.
 */
using System.Collections.Generic;
using System.Xml;
using BitMiracle.Quaralix.Pdf.Internal.Annotations.XFA.LayoutElements;

namespace BitMiracle.Quaralix.Pdf.Internal.Annotations.XFA
{
    internal static class XfaLayoutElementFactory
    {
        public static XfaLayoutElement Create(string itemData, System.Action<string> onError)
        {
            // Missing attributes keep these defaults, so an element without w or h gets a zero
            // width or height in Bounds.
            string name = string.Empty;
            double x = 0;
            double y = 0;
            double width = 0;
            double height = 0;
            // Every root attribute, including name and the geometry ones, is collected here and
            // copied into element.Attributes after the element is created.
            Dictionary<string, string> atrributes = new Dictionary<string, string>();

            XmlDocument doc = parseXfa(itemData);
            XmlNode root = doc.DocumentElement;

            foreach (XmlAttribute attribute in root.Attributes)
            {
                atrributes.Add(attribute.Name, attribute.Value);
                if (attribute.Name == "name")
                {
                    name = attribute.Value;
                }
                else if (attribute.Name == "x")
                {
                    // XfaMeasureValue turns each measure into points, so all four Bounds values
                    // are in points.
                    var value = XfaMeasureValue.Parse(attribute.Value, onError);
                    x = value.ConvertTo(XfaUnit.Point).Value;
                }
                else if (attribute.Name == "y")
                {
                    var value = XfaMeasureValue.Parse(attribute.Value, onError);
                    y = value.ConvertTo(XfaUnit.Point).Value;
                }
                else if (attribute.Name == "w")
                {
                    var value = XfaMeasureValue.Parse(attribute.Value, onError);
                    width = value.ConvertTo(XfaUnit.Point).Value;
                }
                else if (attribute.Name == "h")
                {
                    var value = XfaMeasureValue.Parse(attribute.Value, onError);
                    height = value.ConvertTo(XfaUnit.Point).Value;
                }
            }

            // createElement picks the concrete class from the tag type; name, bounds, children,
            // text and attributes are then set the same way for every class.
            var type = parseType(root);
            var children = parseChildren(root, onError);
            var element = createElement(type);
            element.Name = name;
            element.Bounds = new PdfRectangle(x, y, width, height);
            element.Children = children;
            element.NodeValue = parseNodeValue(root);
            foreach (var attribute in atrributes)
                element.Attributes.Add(attribute.Key, attribute.Value);

            return element;
        }

        /// <summary>
        /// Loads the fragment as a standalone XML document; malformed input is rethrown as
        /// PdfException with the XmlException kept as the inner exception.
        /// </summary>
        private static XmlDocument parseXfa(string itemData)
        {
            var result = new XmlDocument();
            try
            {
                result.CreateXmlDeclaration("1.0", "utf-8", null);
                result.LoadXml(itemData);
                return result;
            }
            catch (XmlException ex)
            {
                throw new PdfException("Wrong XFA data.", ex);
            }
        }

        /// <summary>
        /// Maps XFA tag names to element types; image and line both become Displayable, and
        /// parseType maps any tag not listed here to Unknown. Lookup uses the dictionary's default
        /// comparer, so it is case-sensitive.
        /// </summary>
        private static readonly Dictionary<string, XfaLayoutElementType> LayoutElementTypes = new Dictionary<string, XfaLayoutElementType>
        {
            {"pageSet", XfaLayoutElementType.PageSet},
            {"pageArea", XfaLayoutElementType.PageArea},
            {"contentArea", XfaLayoutElementType.ContentArea},
            {"subform", XfaLayoutElementType.Subform},
            {"subformSet", XfaLayoutElementType.SubformSet},
            {"area", XfaLayoutElementType.Area},
            {"exclGroup", XfaLayoutElementType.ExclGroup},
            {"field", XfaLayoutElementType.Field},
            {"draw", XfaLayoutElementType.Draw},
            {"text", XfaLayoutElementType.Text},
            {"image", XfaLayoutElementType.Displayable},
            {"line", XfaLayoutElementType.Displayable},
            {"caption", XfaLayoutElementType.Caption},
            {"value", XfaLayoutElementType.Value},
            {"exData", XfaLayoutElementType.ExData},
            {"medium", XfaLayoutElementType.Medium}
        };

        private static XfaLayoutElementType parseType(XmlNode root)
        {
            XfaLayoutElementType type;
            if (LayoutElementTypes.TryGetValue(root.Name, out type))
                return type;

            return XfaLayoutElementType.Unknown;
        }

        /// <summary>
        /// Collects direct element children in document order; processing instructions, text,
        /// comments and other non-element nodes are skipped, so mixed content only feeds
        /// parseNodeValue.
        /// </summary>
        private static List<XfaLayoutElement> parseChildren(XmlNode root, System.Action<string> onError)
        {
            var list = new List<XfaLayoutElement>();

            foreach (XmlNode node in root)
            {
                if (node.OuterXml.StartsWith("<?", System.StringComparison.Ordinal))
                {
                    continue;
                }

                if (node.NodeType != XmlNodeType.Element)
                {
                    continue;
                }

                // Recursion depth follows the XML nesting depth, and each child string is parsed
                // again as its own document.
                var child = Create(node.OuterXml, onError);
                if (child == null)
                    throw new PdfException("Wrong XFA data.");

                list.Add(child);
            }

            return list;
        }
        
        /// <summary>
        /// Returns the first direct text child, so for "&lt;text&gt;a&lt;b/&gt;c&lt;/text&gt;" it
        /// yields "a"; it returns null when there is no text child, and CDATA nodes are not counted
        /// because their node type differs.
        /// </summary>
        private static string parseNodeValue(XmlNode root)
        {
            foreach (XmlNode node in root)
            {
                if (node.NodeType == XmlNodeType.Text)
                    return node.Value;
            }

            return null;
        }

        /// <summary>
        /// Tags with a dedicated class get it; SubformSet, Area, ExclGroup, Displayable and Unknown
        /// fall back to a plain XfaLayoutElement that stores the type.
        /// </summary>
        private static XfaLayoutElement createElement(XfaLayoutElementType type)
        {
            switch (type)
            {
                case XfaLayoutElementType.PageSet:
                    return new XfaPageSet();

                case XfaLayoutElementType.PageArea:
                    return new XfaPageArea();

                case XfaLayoutElementType.ContentArea:
                    return new XfaContentArea();

                case XfaLayoutElementType.Subform:
                    return new XfaSubform();

                case XfaLayoutElementType.Field:
                    return new XfaField();

                case XfaLayoutElementType.Draw:
                    return new XfaDraw();

                case XfaLayoutElementType.Caption:
                    return new XfaCaption();

                case XfaLayoutElementType.Value:
                    return new XfaValue();

                case XfaLayoutElementType.ExData:
                    return new XfaExData();

                case XfaLayoutElementType.Medium:
                    return new XfaMedium();

                case XfaLayoutElementType.Text:
                    return new XfaText();

                default:
                    return new XfaLayoutElement(type);
            }
        }
    }
}
