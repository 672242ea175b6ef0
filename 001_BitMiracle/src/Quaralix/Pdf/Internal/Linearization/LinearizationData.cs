using System;
using System.Collections.Generic;
using System.IO;

using BitMiracle.Quaralix.Pdf.Internal.Core;
using BitMiracle.Quaralix.Pdf.Internal.Objects;

namespace BitMiracle.Quaralix.Pdf.Internal.Linearization
{
    /// <summary>
    /// The linearization parameter dictionary: the first object of a linearized file, with
    /// /Linearized, the file length /L, the first page's object /O and the page count /N.
    /// </summary>
    internal partial class LinearizationData
    {
        private static readonly LogWrapper Log = new LogWrapper("LinearizationData");

        private readonly ICore m_provider;
        private long m_fileLength;
        private int m_firstPageObjectNumber;
        private int m_pageCount;

        public LinearizationData(ICore provider)
        {
            m_provider = provider;
        }

        /// <summary>
        /// True when the first object of the file is a linearization dictionary whose /L equals
        /// the length of the file. A file updated incrementally after linearization is longer than
        /// its /L and is not linearized any more.
        /// </summary>
        public bool IsLinearized { get; private set; }

        public void TryRead(Stream stream)
        {
            IsLinearized = false;

            long header = PdfFileImpl.FindPdfHeader(stream);
            if (header < 0)
                return;

            var parser = new PdfParserImpl(stream, header, m_provider.OnError);
            parser.IgnoreComments = true;

            // Skips the "%PDF-1.x" line; the comment that may follow is ignored by the parser.
            parser.SkipUntilNewLine();
            parser.SkipWhitespaces();
            PdfObjectImpl obj;
            try
            {
                obj = ObjectBuilder.CreateObject(parser, parser.Position, null);
            }
            catch (PdfException e)
            {
                Log.Error("Failed to read the first object", e);
                return;
            }

            PdfDictionaryImpl dict = obj as PdfDictionaryImpl;
            if (dict == null || obj.IsStream || dict["Linearized"] == null)
                return;

            m_fileLength = getInteger(dict, "L");
            m_firstPageObjectNumber = (int)getInteger(dict, "O");
            m_pageCount = (int)getInteger(dict, "N");

            IsLinearized = m_fileLength == stream.Length;
            if (!IsLinearized)
                Log.Warn("Linearization dictionary found, but /L {0} differs from the file length {1}", m_fileLength, stream.Length);
        }

        /// <summary>
        /// Checks the linearization parameters against the parsed pages: the page count, the
        /// first page's object, and that no page dictionary is stored in an object stream.
        /// </summary>
        public bool Validate(IEnumerable<PageImpl> pages, Func<PdfObjectImpl, bool> objectIsCompressed)
        {
            if (!IsLinearized)
                return false;

            int count = 0;
            foreach (PageImpl page in pages)
            {
                PdfDictionaryImpl pageDict = page.Dictionary;
                if (count == 0 && pageDict.ID != m_firstPageObjectNumber)
                    return false;

                if (objectIsCompressed(pageDict))
                    return false;

                count++;
            }

            return count == m_pageCount;
        }

        private long getInteger(PdfDictionaryImpl dict, string key)
        {
            PdfNumberImpl number = m_provider.GetNumber(dict[key]);
            return number == null ? -1 : number.IntValue;
        }
    }
}
