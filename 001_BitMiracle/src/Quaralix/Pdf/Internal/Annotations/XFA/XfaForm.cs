/*
 * Builds an XFA form from the PDF XFA array of alternating packet names and streams, decoding only
 * the template packet into an XfaTemplate whose text GetText returns; the other two constructors
 * leave the template empty.
 */
using System.Collections.Generic;
using System.Text;

using BitMiracle.Quaralix.Pdf.Internal.Objects;
using BitMiracle.Quaralix.Streams;

namespace BitMiracle.Quaralix.Pdf.Internal.Annotations.XFA
{
    internal class XfaForm
    {
        private XfaTemplate m_template;
        private const string Template = "template";

        public XfaForm()
        {
            m_template = new XfaTemplate();
        }

        public XfaForm(PdfStreamImpl xfaStream)
        {
            m_template = new XfaTemplate();
        }

        public XfaForm(ICore provider, PdfArrayImpl xfaArray)
        {
            m_template = new XfaTemplate();

            // Names sit at even indices and each stream at the following odd index, so there are
            // half as many pairs as array items.
            Dictionary<string, PdfStreamImpl> packets = new Dictionary<string, PdfStreamImpl>(xfaArray.Count / 2);

            for (int i = 0; i < xfaArray.Count; i += 2)
            {
                PdfStringImpl key = provider.GetString(xfaArray[i]);
                if (key == null)
                    continue;

                PdfStreamImpl value = provider.GetStream(xfaArray[i + 1]);
                if (value == null)
                    continue;                

                // Dictionary.Add throws when two packets share the same name.
                packets.Add(key.Value, value);
            }

            // Without a template packet, the template stays empty.
            if (packets.ContainsKey(Template))
            {
                PdfStreamImpl template = packets[Template];
                var stream = template.GetDecodedStream(provider);

                m_template.Load(StreamUtils.ToArray(stream), provider.OnError);                
            }            
        }

        public string GetText()
        {
            return m_template.GetText();
        }
    }
}
