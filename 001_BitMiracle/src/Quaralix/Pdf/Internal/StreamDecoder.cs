using System;
using System.Collections.Generic;
using System.IO;

using BitMiracle.Quaralix.Pdf.Internal.Codecs;
using BitMiracle.Quaralix.Pdf.Internal.Objects;

namespace BitMiracle.Quaralix.Pdf.Internal
{
    /// <summary>
    /// Decodes the data of a PDF stream through its chain of filters, each with its own
    /// parameter dictionary.
    /// </summary>
    /// <remarks>
    /// The image filters (DCTDecode, CCITTFaxDecode, JPXDecode, JBIG2Decode) are not decoded
    /// here: the chain stops at the first of them, and after <see cref="Decode"/> the
    /// <see cref="Filters"/> and <see cref="DecodeParams"/> lists hold the filters still applied
    /// to <see cref="Stream"/>. A filter this class does not know, and a Crypt filter other than
    /// Identity, stop the chain the same way.
    /// </remarks>
    internal partial class StreamDecoder
    {
        private readonly ICore m_provider;
        private Stream m_stream;
        private List<PdfNameImpl> m_filters = new List<PdfNameImpl>();
        private List<PdfObjectImpl> m_decodeParams = new List<PdfObjectImpl>();

        public StreamDecoder(ICore provider, Stream stream)
        {
            m_provider = provider;
            m_stream = stream;
        }

        /// <summary>
        /// Gets or sets the filters in the order they are applied when decoding. After
        /// <see cref="Decode"/>, the filters that are left on the decoded data.
        /// </summary>
        public List<PdfNameImpl> Filters
        {
            get { return m_filters; }
            set { m_filters = value; }
        }

        /// <summary>
        /// Gets or sets the parameter dictionaries of the filters, by index (null entries, or a
        /// shorter list, mean default parameters). After <see cref="Decode"/>, the parameters of
        /// the filters that are left.
        /// </summary>
        public List<PdfObjectImpl> DecodeParams
        {
            get { return m_decodeParams; }
            set { m_decodeParams = value; }
        }

        /// <summary>
        /// Gets the data: the source data before <see cref="Decode"/>, the decoded data after it.
        /// </summary>
        public Stream Stream
        {
            get { return m_stream; }
        }

        /// <summary>
        /// Decodes the data through the filters, up to the first one that is left (see the
        /// remarks on the class).
        /// </summary>
        public void Decode()
        {
            Stream source = m_stream;
            Stream current = source ?? m_provider.CreateStream(0);

            int index = 0;
            for (; index < m_filters.Count; index++)
            {
                PdfDictionaryImpl parameters = getParameters(index);
                Stream decoded = decodeOne(m_filters[index].Value, parameters, current);
                if (decoded == null)
                    break;

                if (decoded != current)
                {
                    // Data between two filters of the chain is needed no more.
                    if (current != source)
                        current.Dispose();

                    current = decoded;
                    current.Position = 0;
                }
            }

            m_filters = m_filters.GetRange(index, m_filters.Count - index);
            if (index < m_decodeParams.Count)
                m_decodeParams = m_decodeParams.GetRange(index, m_decodeParams.Count - index);
            else
                m_decodeParams = new List<PdfObjectImpl>();

            current.Position = 0;
            m_stream = current;
        }

        /// <summary>
        /// Returns the decoded data, the same stream for a filter that does not change it, or
        /// null for a filter that is left on the data.
        /// </summary>
        private Stream decodeOne(string filterName, PdfDictionaryImpl parameters, Stream data)
        {
            Stream decoded;
            switch (filterName)
            {
                case "FlateDecode":
                case "Fl":
                    decoded = m_provider.CreateStream(0);
                    FlateCodec.Decode(data, decoded);
                    return applyPredictor(decoded, parameters);

                case "LZWDecode":
                case "LZW":
                    decoded = m_provider.CreateStream(0);
                    LzwCodec.Decode(data, decoded, parameters.GetOptionalInteger("EarlyChange", 1, m_provider));
                    return applyPredictor(decoded, parameters);

                case "ASCIIHexDecode":
                case "AHx":
                    decoded = m_provider.CreateStream(0);
                    AsciiHexCodec.Decode(data, decoded);
                    return decoded;

                case "ASCII85Decode":
                case "A85":
                    decoded = m_provider.CreateStream(0);
                    Ascii85Codec.Decode(data, decoded);
                    return decoded;

                case "RunLengthDecode":
                case "RL":
                    decoded = m_provider.CreateStream(0);
                    RunLengthCodec.Decode(data, decoded);
                    return decoded;

                case "Crypt":
                    // The document's default crypt filter is applied when the stream is read;
                    // only the Identity filter, which changes nothing, can be passed over here.
                    if ((parameters.GetNameValue("Name", m_provider) ?? "Identity") == "Identity")
                        return data;

                    return null;

                default:
                    // DCTDecode, CCITTFaxDecode, JPXDecode, JBIG2Decode (DCT, CCF) and unknown
                    // filters stay on the data.
                    return null;
            }
        }

        /// <summary>
        /// Undoes the predictor of the parameters, if any, from <paramref name="data"/>, which is
        /// disposed when a new stream is returned.
        /// </summary>
        private Stream applyPredictor(Stream data, PdfDictionaryImpl parameters)
        {
            int predictor = parameters.GetOptionalInteger("Predictor", 1, m_provider);
            if (predictor < 2)
                return data;

            int colors = parameters.GetOptionalInteger("Colors", 1, m_provider);
            int bitsPerComponent = parameters.GetOptionalInteger("BitsPerComponent", 8, m_provider);
            int columns = parameters.GetOptionalInteger("Columns", 1, m_provider);

            data.Position = 0;
            Stream result = m_provider.CreateStream(0);
            if (predictor == 2)
            {
                new TiffPredictorDecoder(colors, bitsPerComponent, columns).Decode(data, result);
                data.Dispose();
                return result;
            }

            // Predictor values 10 to 15 all mean PNG prediction; each row carries its own
            // filter type byte.
            PngPredictorDecoder decoder = new PngPredictorDecoder(colors, bitsPerComponent, columns);
            byte[] previousRow = decoder.CreateRow(columns);
            long length = data.Length;
            while (data.Position < length)
            {
                byte[] row = decoder.ReadDecodeRow(data, previousRow);
                result.Write(row, 0, row.Length);
                previousRow = row;
            }

            data.Dispose();
            return result;
        }

        /// <summary>
        /// The parameters of the filter at the index; an empty dictionary where it has none.
        /// </summary>
        private PdfDictionaryImpl getParameters(int index)
        {
            PdfObjectImpl obj = index < m_decodeParams.Count ? m_decodeParams[index] : null;
            PdfDictionaryImpl parameters = obj != null && !obj.IsNull ? m_provider.GetDictionary(obj) : null;
            return parameters ?? new PdfDictionaryImpl();
        }
    }
}
