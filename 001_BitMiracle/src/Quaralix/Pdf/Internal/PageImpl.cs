using System;

using BitMiracle.Quaralix.Pdf.Internal.Objects;
using BitMiracle.Quaralix.Pdf.PublicToInternal;

namespace BitMiracle.Quaralix.Pdf.Internal
{
    /// <summary>
    /// A page of the document over its page dictionary. MediaBox, CropBox, Rotate and Resources
    /// may be inherited from the ancestors in the page tree; reading looks them up through the
    /// Parent chain, writing always puts the value on the page itself.
    /// </summary>
    internal partial class PageImpl
    {
        /// <summary>
        /// US Letter, used when neither the page nor its ancestors have a MediaBox.
        /// </summary>
        public const double DefaultWidth = 612;
        public const double DefaultHeight = 792;

        private readonly IDocument m_document;
        private readonly PdfDictionaryImpl m_dictionary;
        private readonly PublicMapper<PdfPage> m_publicMapper;

        public PageImpl(IDocument document, PdfDictionaryImpl dictionary)
        {
            m_document = document;
            m_dictionary = dictionary;
            m_publicMapper = new PublicMapper<PdfPage>(delegate()
            {
                return new PdfPage(this);
            });
        }

        public IDocument Document
        {
            get { return m_document; }
        }

        public PdfDictionaryImpl Dictionary
        {
            get { return m_dictionary; }
        }

        public PdfPage Public
        {
            get { return m_publicMapper.Public; }
        }

        public PdfBox MediaBox
        {
            get
            {
                PdfBox box = getBox("MediaBox");
                if (box == null)
                    return new PdfBox(0, DefaultHeight, DefaultWidth, 0);

                return box;
            }
            set
            {
                m_dictionary.Add("MediaBox", PdfArrayImpl.FromBox(value));
            }
        }

        /// <summary>
        /// The visible region of the page. Without a CropBox it is the MediaBox.
        /// </summary>
        public PdfBox CropBox
        {
            get
            {
                PdfBox box = getBox("CropBox");
                if (box == null)
                    return MediaBox;

                return box;
            }
            set
            {
                m_dictionary.Add("CropBox", PdfArrayImpl.FromBox(value));
            }
        }

        /// <summary>
        /// The width of the visible region (the CropBox), in points, before rotation.
        /// </summary>
        public double Width
        {
            get { return CropBox.Width; }
            set
            {
                if (value <= 0)
                    throw new ArgumentOutOfRangeException("value", "Page width must be positive.");

                PdfBox media = MediaBox;
                setSize(new PdfBox(media.Left, media.Top, media.Left + value, media.Bottom));
            }
        }

        /// <summary>
        /// The height of the visible region (the CropBox), in points, before rotation.
        /// </summary>
        public double Height
        {
            get { return CropBox.Height; }
            set
            {
                if (value <= 0)
                    throw new ArgumentOutOfRangeException("value", "Page height must be positive.");

                PdfBox media = MediaBox;
                setSize(new PdfBox(media.Left, media.Bottom + value, media.Right, media.Bottom));
            }
        }

        /// <summary>
        /// The Rotate entry, inherited when the page has none. Values that are not a multiple of
        /// 90 count as no rotation; negative ones and those past 270 are brought into 0..270.
        /// </summary>
        public PdfRotation Rotation
        {
            get
            {
                PdfNumberImpl rotate = m_document.GetNumber(GetInheritable("Rotate"));
                if (rotate == null)
                    return PdfRotation.None;

                long degrees = rotate.IntValue % 360;
                if (degrees < 0)
                    degrees += 360;

                switch (degrees)
                {
                    case 90:
                        return PdfRotation.Rotate90;
                    case 180:
                        return PdfRotation.Rotate180;
                    case 270:
                        return PdfRotation.Rotate270;
                    default:
                        return PdfRotation.None;
                }
            }
            set
            {
                int degrees;
                switch (value)
                {
                    case PdfRotation.Rotate90:
                        degrees = 90;
                        break;
                    case PdfRotation.Rotate180:
                        degrees = 180;
                        break;
                    case PdfRotation.Rotate270:
                        degrees = 270;
                        break;
                    default:
                        degrees = 0;
                        break;
                }

                m_dictionary.Add("Rotate", new PdfIntNumberImpl(degrees));
            }
        }

        /// <summary>
        /// The page resources, possibly inherited from an ancestor; null when there are none.
        /// </summary>
        public ResourceDictionary Resources
        {
            get { return ResourceDictionary.Create(m_document, m_dictionary); }
        }

        /// <summary>
        /// The Contents entry as it is stored: a stream, an array of streams, or null.
        /// </summary>
        public PdfObjectImpl Contents
        {
            get
            {
                PdfObjectImpl contents = m_dictionary["Contents"];
                if (contents == null)
                    return null;

                return m_document.GetDirectObject(contents);
            }
        }

        /// <summary>
        /// Returns the value of an inheritable page attribute: from the page, or else from the
        /// nearest ancestor in the page tree that has it. Returns null when none has it.
        /// </summary>
        public PdfObjectImpl GetInheritable(string key)
        {
            PdfDictionaryImpl node = m_dictionary;
            // The depth limit stops a Parent chain that loops back on itself.
            for (int depth = 0; node != null && depth < DocumentCatalog.MaxTreeDepth; ++depth)
            {
                PdfObjectImpl value = node[key];
                if (value != null)
                {
                    value = m_document.GetDirectObject(value);
                    if (value != null && !value.IsNull)
                        return value;
                }

                node = m_document.GetDictionary(node["Parent"]);
            }

            return null;
        }

        private PdfBox getBox(string key)
        {
            PdfArrayImpl array = m_document.GetArray(GetInheritable(key));
            if (array == null || array.Count != 4)
                return null;

            // Any two opposite corners may be given; PdfBox puts them in order.
            return array.ToRectangle(m_document);
        }

        /// <summary>
        /// Sets a new MediaBox on the page. A CropBox the page has or inherits is replaced by the
        /// same box, so the new size is what shows.
        /// </summary>
        private void setSize(PdfBox media)
        {
            MediaBox = media;
            if (GetInheritable("CropBox") != null)
                CropBox = media;
        }
    }
}
