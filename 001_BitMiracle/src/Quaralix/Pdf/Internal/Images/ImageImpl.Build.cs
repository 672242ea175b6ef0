using BitMiracle.Quaralix.Pdf.Internal.Objects;

namespace BitMiracle.Quaralix.Pdf.Internal.Images
{
    /// <summary>
    /// The members the image file readers fill a new image with.
    /// </summary>
    internal partial class ImageImpl
    {
        private float m_dpiX;
        private float m_dpiY;
        private bool m_useMaskInverted;

        /// <summary>
        /// A new image XObject of the document, not yet registered as one of its objects.
        /// </summary>
        public ImageImpl(IDocument document)
            : this(document, createImageStream())
        {
        }

        /// <summary>
        /// The /ColorSpace entry as it is written (a name or an array), or null.
        /// </summary>
        public PdfObjectImpl ColorSpace
        {
            get
            {
                return m_stream[KnownNames.ColorSpace];
            }
            set
            {
                m_colorSpace = null;
                m_colorSpaceRead = false;
                if (value == null)
                    m_stream.RemoveItem(KnownNames.ColorSpace);
                else
                    m_stream.Add(KnownNames.ColorSpace, value);
            }
        }

        /// <summary>
        /// The /Decode entry as it is written, or null.
        /// </summary>
        public PdfArrayImpl DecodeArray
        {
            get
            {
                return m_document.GetArray(m_stream[KnownNames.Decode]);
            }
            set
            {
                if (value == null)
                    m_stream.RemoveItem(KnownNames.Decode);
                else
                    m_stream.Add(KnownNames.Decode, value);
            }
        }

        public float DpiX
        {
            get { return m_dpiX; }
            set { m_dpiX = value; }
        }

        public float DpiY
        {
            get { return m_dpiY; }
            set { m_dpiY = value; }
        }

        /// <summary>
        /// True when the samples of the image data are stored inverted, as CMYK JPEG files with
        /// an Adobe marker store them.
        /// </summary>
        public bool UseMaskInverted
        {
            get { return m_useMaskInverted; }
            set { m_useMaskInverted = value; }
        }

        /// <summary>
        /// Makes the image an object of the document.
        /// </summary>
        public void Register()
        {
            if (!m_stream.Indirect)
                m_document.Register(m_stream);
        }

        /// <summary>
        /// The decode array the data needs: inverted for the inverted CMYK samples of an Adobe
        /// JPEG, none otherwise.
        /// </summary>
        public PdfArrayImpl GetDefaultDecodeArray()
        {
            if (!m_useMaskInverted || ComponentCount != 4)
                return null;

            return PdfArrayImpl.FromDoubles(new double[] { 1, 0, 1, 0, 1, 0, 1, 0 });
        }

        /// <summary>
        /// Gives an image that has no colour space the device space of its component count.
        /// </summary>
        public void AddDefaultColorSpaceIfNeeded()
        {
            if (IsMask || m_stream[KnownNames.ColorSpace] != null)
                return;

            string name = null;
            switch (ComponentCount)
            {
                case 1:
                    name = "DeviceGray";
                    break;

                case 3:
                    name = "DeviceRGB";
                    break;

                case 4:
                    name = "DeviceCMYK";
                    break;
            }

            if (name != null)
                ColorSpace = PdfNameImpl.CreateFromName(name);
        }

        /// <summary>
        /// Makes the image a stencil mask: 1 bit per sample, no colour space.
        /// </summary>
        public void ConvertToMask()
        {
            ColorSpace = null;
            m_stream.Add(KnownNames.ImageMask, PdfBooleanImpl.True);
            m_stream.AddNumber(KnownNames.BitsPerComponent, 1);
        }

        private static PdfStreamImpl createImageStream()
        {
            PdfStreamImpl stream = new PdfStreamImpl();
            stream.AddName(KnownNames.Type, KnownNames.XObject);
            stream.AddName(KnownNames.Subtype, KnownNames.Image);
            return stream;
        }
    }
}
