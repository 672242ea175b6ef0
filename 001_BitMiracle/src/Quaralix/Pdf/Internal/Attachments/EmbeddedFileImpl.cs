using System;
using System.IO;

using BitMiracle.Quaralix.Streams;
using BitMiracle.Quaralix.Pdf.Internal.Objects;

namespace BitMiracle.Quaralix.Pdf.Internal.Attachments
{
    /// <summary>
    /// Represents an embedded file.
    /// </summary>
    internal sealed class EmbeddedFileImpl
    {
        private ICore m_provider;
        private PdfStreamImpl m_stream;

        /// <summary>
        /// Initializes a new instance of the <see cref="EmbeddedFileImpl"/> class.
        /// </summary>
        ///
        /// <param name="provider">
        /// Internal object that provides access to core PDF services.
        /// Cannot be a <c>null</c> reference (<c>Nothing</c> in Visual Basic).
        /// </param>
        ///
        /// <param name="stream">
        /// The stream of embedded file content.
        /// Cannot be a <c>null</c> reference (<c>Nothing</c> in Visual Basic).
        /// </param>
        ///
        /// <param name="mimeType">
        /// The mime type of the embedded file.
        /// </param>
        ///
        /// <param name="creationDate">
        /// The raw data and time this file created.
        /// </param>
        ///
        /// <param name="modifiedDate">
        /// The raw date and time of the last modification.
        /// </param>
        ///
        /// <param name="addChecksum">
        /// A value indicated whether needed to add a checksum.
        /// </param>
        public EmbeddedFileImpl(
            ICore provider, Stream stream, string mimeType,
            DateTime? creationDate, DateTime? modifiedDate, bool addChecksum)
        {
            if (provider == null)
                throw new ArgumentNullException("provider");

            if (stream == null)
                throw new ArgumentNullException("stream", " cannot be a null reference (Nothing in Visual Basic).");

            m_provider = provider;

            // The stream is rewound before it is wrapped so the whole content is embedded;
            // PdfStreamImpl.FromStream and StreamUtils.ToArray below both read this same stream.
            stream.Position = 0L;
            m_stream = PdfStreamImpl.FromStream(stream);

            m_stream.AddName("Type", "EmbeddedFile");

            // Size is the raw stream length, which is written to Params even when it is zero.
            Size = stream.Length;
            CreationDate = creationDate;
            ModifiedDate = modifiedDate;
            MimeType = mimeType;

            if (addChecksum)
            {
                byte[] data = StreamUtils.ToArray(stream);
                Checksum = PDFUtils.MD5HashRaw(data);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EmbeddedFileImpl"/> class.
        /// </summary>
        ///
        /// <param name="provider">
        /// Internal object that provides access to core PDF services.
        /// Cannot be a <c>null</c> reference (<c>Nothing</c> in Visual Basic).
        /// </param>
        ///
        /// <param name="stream">
        /// The dictionary representing the embedded file.
        /// Cannot be a <c>null</c> reference (<c>Nothing</c> in Visual Basic).
        /// </param>
        public EmbeddedFileImpl(ICore provider, PdfStreamImpl stream)
        {
            if (provider == null)
                throw new ArgumentNullException("provider");

            if (stream == null)
                throw new ArgumentNullException("stream");

            m_provider = provider;
            m_stream = stream;
        }

        public PdfStreamImpl DictionaryStream
        {
            get { return m_stream; }
        }

        /// <summary>
        /// Gets or sets the expected size of this file.
        /// </summary>
        /// <value>The expected size.</value>
        public long Size
        {
            get
            {
                // A stored Size is preferred; without one the stream is decoded just to take its
                // length, which can be costly. IntValue also limits a stored size to the int
                // range.
                PdfNumberImpl number = m_provider.GetNumber(getParameter("Size"));
                if (number != null)
                    return number.IntValue;

                System.IO.Stream rawStream = m_stream.GetDecodedStream(m_provider);

                return rawStream.Length;
            }

            private set
            {
                setParameter("Size", new PdfIntNumberImpl(value));
            }
        }

        public string MimeType
        {
            get
            {
                return ObjectUtils.GetName(m_provider, m_stream["Subtype"]);
            }

            private set
            {
                // An unchanged value returns early, so setting the same value does not touch the
                // dictionary. Null removes Subtype instead of writing an empty name.
                if (value == MimeType)
                    return;

                if (value == null)
                    m_stream.RemoveItem("Subtype");
                else
                    m_stream.AddName("Subtype", value);
            }
        }

        /// <summary>
        /// Gets or sets the raw data and time this file created.
        /// </summary>
        /// <returns>
        /// <para>The raw data and time this file created.</para>
        /// <para><c>null</c> if information not available.</para>
        /// </returns>
        public DateTime? CreationDate
        {
            get
            {
                PdfStringImpl date = m_provider.GetString(getParameter("CreationDate"));
                if (date == null)
                    return null;

                return StringUtils.DecodeInfoTime(date.Value);
            }

            private set
            {
                // Null removes CreationDate, and setting a value equal to the current one leaves
                // Params untouched.
                if (value == CreationDate)
                    return;

                string val;
                if (value == null)
                {
                    removeParameter("CreationDate");
                }
                else
                {
                    val = StringUtils.EncodeTimeForInfo(value.Value);
                    setParameter("CreationDate", new PdfStringImpl(val));
                }
            }
        }

        /// <summary>
        /// Gets or sets the raw date and time of the last modification of this file.
        /// </summary>
        /// <returns>
        /// <para>The raw date and time of the last modification of this file.</para>
        /// <para><c>null</c> if information not available.</para>
        /// </returns>
        public DateTime? ModifiedDate
        {
            get
            {
                PdfStringImpl date = m_provider.GetString(getParameter("ModDate"));
                if (date == null)
                    return null;

                return StringUtils.DecodeInfoTime(date.Value);
            }

            private set
            {
                if (value == ModifiedDate)
                    return;

                string val;
                if (value == null)
                {
                    removeParameter("ModDate");
                }
                else
                {
                    val = StringUtils.EncodeTimeForInfo(value.Value);
                    setParameter("ModDate", new PdfStringImpl(val));
                }
            }
        }

        /// <summary>
        /// Gets or sets the MD5 checksum of the uncompressed embedded file.
        /// </summary>
        /// <value>The checksum of the uncompressed embedded file.</value>
        public byte[] Checksum
        {
            get
            {
                PdfStringImpl ds = m_provider.GetString(getParameter("CheckSum"));
                if (ds == null)
                    return null;

                return ds.UnescapedBytes;
            }

            private set
            {
                // Arrays are compared by reference here, so an equal but separate array is still
                // written again.
                if (value == Checksum)
                    return;

                if (value == null)
                {
                    removeParameter("CheckSum");
                }
                else
                    setParameter("CheckSum", new PdfStringImpl(value, false, false));
            }
        }

        /// <summary>
        /// Creates the specified provider.
        /// </summary>
        ///
        /// <param name="provider">
        /// Internal object that provides access to core PDF services.
        /// </param>
        ///
        /// <param name="fileName">
        /// File name.
        /// </param>
        ///
        /// <returns>
        /// Embedded file instance.
        /// </returns>
        public static EmbeddedFileImpl Create(ICore provider, string fileName)
        {
            if (fileName == null)
                throw new ArgumentNullException("fileName", " cannot be a null reference (Nothing in Visual Basic).");

            // The file system dates are passed in UTC; no checksum is computed for files added by
            // name.
            Stream stream = provider.CreateStream(fileName);
            FileInfo info = new FileInfo(fileName);

            return new EmbeddedFileImpl(provider, stream, null, info.CreationTimeUtc, info.LastWriteTimeUtc, false);
        }

        public static EmbeddedFileImpl Create(ICore provider, byte[] buffer, bool addChecksum)
        {
            if (buffer == null)
                throw new ArgumentNullException("buffer", " cannot be a null reference (Nothing in Visual Basic).");

            Stream stream = provider.CreateStream(buffer);
            return new EmbeddedFileImpl(provider, stream, null, null, null, addChecksum);
        }

        /// <summary>
        /// Saves the specified stream.
        /// </summary>
        ///
        /// <param name="stream">
        /// The stream to store this item serialized.
        /// </param>
        public void Save(Stream stream)
        {
            // Save writes the decoded content, not the filtered stream bytes held in the document.
            Stream rawStream = m_stream.GetDecodedStream(m_provider);
            StreamUtils.WriteTo(m_provider.GetCopyBuffer(), rawStream, stream);
        }

        private PdfObjectImpl getParameter(string key)
        {
            // Size, dates and checksum all live in the optional Params sub-dictionary. Reading or
            // removing never creates it; only setParameter adds it on first write.
            PdfDictionaryImpl dict = m_provider.GetDictionary(m_stream["Params"]);
            if (dict == null)
                return null;

            return dict[key];
        }

        private void setParameter(string key, PdfObjectImpl value)
        {
            PdfDictionaryImpl dict = m_provider.GetDictionary(m_stream["Params"]);
            if (dict == null)
                m_stream.Add("Params", dict = new PdfDictionaryImpl());

            // Add is called even when the key exists, so any old value is expected to be replaced.
            dict.Add(key, value);
        }

        private void removeParameter(string key)
        {
            PdfDictionaryImpl dict = m_provider.GetDictionary(m_stream["Params"]);
            if (dict == null)
                return;

            dict.RemoveItem(key);
        }
    }
}
