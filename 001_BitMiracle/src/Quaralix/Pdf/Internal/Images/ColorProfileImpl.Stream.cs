using System.IO;

using BitMiracle.Quaralix.Pdf.Internal.Objects;

namespace BitMiracle.Quaralix.Pdf.Internal.Colors
{
    internal partial class ColorProfileImpl
    {
        /// <summary>
        /// An ICCBased colour space for the ICC profile data (as image files embed it); the
        /// profile becomes a stream of the document.
        /// </summary>
        public ColorProfileImpl(IDocument document, Stream profile)
            : this(document, createColorSpaceArray(document, profile))
        {
        }

        private static PdfArrayImpl createColorSpaceArray(IDocument document, Stream profile)
        {
            byte[] header = new byte[20];
            profile.Position = 0;
            int read = profile.Read(header, 0, header.Length);
            profile.Position = 0;

            // The data colour space signature of the profile header, at offset 16.
            string signature = read == header.Length ? StringUtils.Latin1Encoding.GetString(header, 16, 4) : string.Empty;
            int components = 0;
            if (signature == "GRAY")
                components = 1;
            else if (signature == "RGB " || signature == "Lab ")
                components = 3;
            else if (signature == "CMYK")
                components = 4;

            PdfStreamImpl stream = new PdfStreamImpl();
            stream.SetStream(document, profile, Filter.None);
            stream.AddNumber("N", components);
            document.Register(stream);

            PdfArrayImpl array = new PdfArrayImpl();
            array.AddName(FamilyName);
            array.Add(stream);
            return array;
        }
    }
}
