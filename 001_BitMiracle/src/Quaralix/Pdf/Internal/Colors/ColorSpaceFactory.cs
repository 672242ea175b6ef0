/*
 * Turns a PDF color space object into a ColorSpaceImpl. A name is resolved through a static table
 * that pairs name checkers with parameterless creators. An array is resolved through a
 * per-instance table that pairs array checkers with creators; the creators receive the array and,
 * for most kinds, the document stored at construction. Each lookup walks its table and returns the
 * product of the first checker that accepts. When nothing matches, or parsing fails, the result is
 * null rather than an exception.
 */
using System.Collections.Generic;

using BitMiracle.Quaralix.Pdf.Internal.Objects;

namespace BitMiracle.Quaralix.Pdf.Internal.Colors
{
    internal class ColorSpaceFactory
    {
        private static readonly LogWrapper Log = new LogWrapper("ColorSpaceFactory");

        private delegate bool NameChecker(PdfNameImpl colorSpaceName);
        private delegate bool ArrayChecker(IDocument document, PdfArrayImpl colorSpaceArray);

        private delegate ColorSpaceImpl ColorSpaceCreator();
        private delegate ColorSpaceImpl ColorSpaceCreatorByArray(PdfArrayImpl colorSpaceArray);

        /// <summary>
        /// The keys are delegates, so these tables are never searched by key; they are only
        /// enumerated, and each key is called in turn.
        /// </summary>
        private static readonly Dictionary<NameChecker, ColorSpaceCreator> DeviceColorSpaces = new Dictionary<NameChecker, ColorSpaceCreator>
        {
            { GrayColorSpaceImpl.Match, () => new GrayColorSpaceImpl() },
            { RgbColorSpaceImpl.Match, () => new RgbColorSpaceImpl() },
            { CmykColorSpaceImpl.Match, () => new CmykColorSpaceImpl() },
            { PatternColorSpaceImpl.Match, () => new PatternColorSpaceImpl() },
        };
        /// <summary>
        /// Built per instance because most creators read m_document. Adding the same checker method
        /// twice would throw, because delegates to the same method compare equal.
        /// </summary>
        private readonly Dictionary<ArrayChecker, ColorSpaceCreatorByArray> m_supportedColorSpaces;

        private IDocument m_document;

        public ColorSpaceFactory(IDocument document)
        {
            m_document = document;

            var supportedColorSpaces = new Dictionary<ArrayChecker, ColorSpaceCreatorByArray>();

            // For device spaces written as arrays, the checker looks only at the first element's
            // name, and the creator ignores the array.
            supportedColorSpaces.Add(matchGrayColorSpace, arr => new GrayColorSpaceImpl());
            supportedColorSpaces.Add(matchRgbColorSpace, arr => new RgbColorSpaceImpl());
            supportedColorSpaces.Add(matchCmykColorSpace, arr => new CmykColorSpaceImpl());
            supportedColorSpaces.Add(CalRgbColorSpaceImpl.Match, arr => new CalRgbColorSpaceImpl(arr, m_document));
            supportedColorSpaces.Add(CalGrayColorSpaceImpl.Match, arr => new CalGrayColorSpaceImpl(arr, m_document));
            supportedColorSpaces.Add(IndexedColorSpaceImpl.Match, arr => new IndexedColorSpaceImpl(arr, m_document));
            supportedColorSpaces.Add(ColorProfileImpl.Match, arr => new ColorProfileImpl(m_document, arr));
            supportedColorSpaces.Add(DeviceNColorSpaceImpl.Match, arr => new DeviceNColorSpaceImpl(arr, m_document));
            supportedColorSpaces.Add(SeparationColorSpaceImpl.Match, arr => new SeparationColorSpaceImpl(arr, m_document));
            supportedColorSpaces.Add(LabColorSpaceImpl.Match, arr => new LabColorSpaceImpl(arr, m_document));
            supportedColorSpaces.Add(PatternColorSpaceImpl.Match, arr => new PatternColorSpaceImpl(arr, m_document));

            m_supportedColorSpaces = supportedColorSpaces;
        }

        /// <summary>
        /// Names are tried before arrays. An object that is neither, or a name or array that no
        /// checker accepts, gives null.
        /// </summary>
        public ColorSpaceImpl CreateColorSpace(PdfObjectImpl colorSpaceObj)
        {
            PdfNameImpl cpName = m_document.GetName(colorSpaceObj);
            if (cpName != null)
                return parseName(cpName);

            PdfArrayImpl colorSpaceArray = m_document.GetArray(colorSpaceObj);
            if (colorSpaceArray != null)
                return parseArray(colorSpaceArray);

            return null;
        }

        private static ColorSpaceImpl parseName(PdfNameImpl colorSpaceName)
        {
            foreach (var kvp in DeviceColorSpaces)
            {
                if (kvp.Key(colorSpaceName))
                    return kvp.Value();
            }

            return null;
        }

        /// <summary>
        /// Returns false for an empty array or for one whose first element does not resolve to a
        /// name. The name checker therefore only ever sees an actual first element.
        /// </summary>
        private static bool matchArray(
            ICore provider, PdfArrayImpl colorSpaceArray, NameChecker matchName)
        {
            if (colorSpaceArray.Count == 0)
                return false;

            PdfNameImpl name = provider.GetName(colorSpaceArray[0]);
            if (name == null)
                return false;

            return matchName(name);
        }

        private static bool matchGrayColorSpace(
            IDocument document, PdfArrayImpl colorSpaceArray)
        {
            return matchArray(document, colorSpaceArray, GrayColorSpaceImpl.Match);
        }

        private static bool matchRgbColorSpace(
            IDocument document, PdfArrayImpl colorSpaceArray)
        {
            return matchArray(document, colorSpaceArray, RgbColorSpaceImpl.Match);
        }

        private static bool matchCmykColorSpace(
            IDocument document, PdfArrayImpl colorSpaceArray)
        {
            return matchArray(document, colorSpaceArray, CmykColorSpaceImpl.Match);
        }

        /// <summary>
        /// Exceptions from both the checkers and the creators are covered here. Only PdfException
        /// is caught: it is logged with the array, reported to the document through OnError and
        /// turned into null. Any other exception reaches the caller.
        /// </summary>
        private ColorSpaceImpl parseArray(PdfArrayImpl colorSpaceArray)
        {
            try
            {
                foreach (var kvp in m_supportedColorSpaces)
                {
                    if (kvp.Key(m_document, colorSpaceArray))
                        return kvp.Value(colorSpaceArray);
                }

                // An unsupported but well-formed array only logs a warning, without calling
                // OnError.
                Log.Warn(colorSpaceArray, "Unsupported color space type.");
                return null;
            }
            catch (PdfException e)
            {
                const string msg = "Failed to parse color space array";
                Log.Error(colorSpaceArray, msg, e);
                m_document.OnError(msg);

                return null;
            }
        }
    }
}
