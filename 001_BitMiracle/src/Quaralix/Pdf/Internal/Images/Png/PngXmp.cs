/*
 * Parses an XMP packet as XML and groups the properties on its rdf:Description elements by
 * namespace prefix. XmpReader.ReadMetadata loads the bytes and appends every Description element
 * in the RDF namespace to Elements. XmpParser.ProcessMetadataElements then walks those elements
 * and treats prefixed attributes and prefixed child elements outside RDF as properties. Each
 * distinct prefix gets one XmpSchemaImpl, kept in first-seen order, whose XmpPropertyCollection
 * maps local names to values. Elements is never cleared, so calling ReadMetadata twice gathers the
 * elements of both packets.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace BitMiracle.Quaralix.Pdf.Internal.Xmp
{
    /// <summary>
    /// Reads an XMP packet (as PNG images carry in an iTXt chunk) into XML elements.
    /// </summary>
    internal partial class XmpReader
    {
        private readonly List<XmlElement> m_elements = new List<XmlElement>();

        /// <summary>
        /// The rdf:Description elements of the packet.
        /// </summary>
        public List<XmlElement> Elements
        {
            get { return m_elements; }
        }

        public void ReadMetadata(byte[] packet)
        {
            XmlDocument document = new XmlDocument();
            // With no resolver set, loading does not fetch external DTDs or entities that the
            // packet refers to.
            document.XmlResolver = null;
            try
            {
                using (MemoryStream stream = new MemoryStream(packet, false))
                    document.Load(stream);
            }
            catch (XmlException e)
            {
                // Malformed XML comes out as UnsupportedMetadataException carrying the parser's
                // message, not as an XmlException.
                throw new UnsupportedMetadataException("XMP metadata is not valid XML: " + e.Message);
            }

            // The match is by local name plus namespace, so any prefix bound to the RDF namespace
            // counts, and Description elements nested at any depth are found.
            foreach (XmlNode node in document.GetElementsByTagName("Description", XmpParser.RdfNamespace))
            {
                XmlElement element = node as XmlElement;
                if (element != null)
                    m_elements.Add(element);
            }
        }
    }

    /// <summary>
    /// Groups the properties of rdf:Description elements by schema.
    /// </summary>
    internal static partial class XmpParser
    {
        public const string RdfNamespace = "http://www.w3.org/1999/02/22-rdf-syntax-ns#";

        public static List<XmpSchemaImpl> ProcessMetadataElements(List<XmlElement> elements)
        {
            Dictionary<string, XmpSchemaImpl> schemas = new Dictionary<string, XmpSchemaImpl>();
            List<XmpSchemaImpl> result = new List<XmpSchemaImpl>();
            foreach (XmlElement element in elements)
            {
                foreach (XmlAttribute attribute in element.Attributes)
                {
                    // Unprefixed attributes, namespace declarations and RDF attributes such as
                    // rdf:about are skipped; for example dc:format="image/png" becomes property
                    // format with value image/png in schema dc.
                    if (attribute.Prefix.Length != 0 && attribute.Prefix != "xmlns" && attribute.NamespaceURI != RdfNamespace)
                        getSchema(schemas, result, attribute.Prefix).Properties.Add(attribute.LocalName, attribute.Value);
                }

                foreach (XmlNode child in element.ChildNodes)
                {
                    XmlElement property = child as XmlElement;
                    // The value is the trimmed text of the whole child subtree, so a structured
                    // value such as an rdf:Seq list joins the text of all its items into one
                    // string.
                    if (property != null && property.Prefix.Length != 0 && property.NamespaceURI != RdfNamespace)
                        getSchema(schemas, result, property.Prefix).Properties.Add(property.LocalName, property.InnerText.Trim());
                }
            }

            return result;
        }

        /// <summary>
        /// Schemas are keyed by prefix, not namespace URI, so two prefixes for one namespace give
        /// two schemas, and one prefix used for different namespaces shares one schema.
        /// </summary>
        private static XmpSchemaImpl getSchema(Dictionary<string, XmpSchemaImpl> schemas, List<XmpSchemaImpl> list, string prefix)
        {
            XmpSchemaImpl schema;
            if (!schemas.TryGetValue(prefix, out schema))
            {
                schema = new XmpSchemaImpl(prefix);
                schemas.Add(prefix, schema);
                list.Add(schema);
            }

            return schema;
        }
    }

    /// <summary>
    /// The properties of one XMP schema, by name.
    /// </summary>
    internal partial class XmpSchemaImpl
    {
        private readonly string m_prefix;
        private readonly XmpPropertyCollection m_properties = new XmpPropertyCollection();

        public XmpSchemaImpl(string prefix)
        {
            m_prefix = prefix;
        }

        public string Prefix
        {
            get { return m_prefix; }
        }

        public XmpPropertyCollection Properties
        {
            get { return m_properties; }
        }
    }

    /// <summary>
    /// Properties by name; an absent name gives null.
    /// </summary>
    internal partial class XmpPropertyCollection
    {
        private readonly Dictionary<string, XmpPropertyImpl> m_properties = new Dictionary<string, XmpPropertyImpl>();

        public XmpPropertyImpl this[string name]
        {
            get
            {
                XmpPropertyImpl property;
                // On a miss TryGetValue leaves property null, which is what the indexer then
                // returns.
                m_properties.TryGetValue(name, out property);
                return property;
            }
        }

        public void Add(string name, object value)
        {
            // A repeated name replaces the earlier value instead of throwing, so the last
            // occurrence wins.
            m_properties[name] = new XmpPropertyImpl(value);
        }
    }

    internal partial class XmpPropertyImpl
    {
        private readonly object m_value;

        public XmpPropertyImpl(object value)
        {
            m_value = value;
        }

        public object Value
        {
            get { return m_value; }
        }
    }
}
