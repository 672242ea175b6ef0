/*
 * Turns a color space description, given either as a bare name or as an array, into a color space
 * object. Parse resolves the object and sends names to parseName and arrays to parseArray. Each of
 * those walks a static table of checker/creator pairs and builds the color space from the first
 * pair whose checker accepts the input. Unmatched names give null silently. Unmatched or failing
 * arrays also give null, but are logged to the document's problem list.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

using BitMiracle.Quaralix.Pdf.Internal.Objects;

namespace BitMiracle.Quaralix.Pdf.Internal.Colors
{
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
    internal static class ColorSpaceParser
    {
        /// <summary>
        /// Tests whether a resolved name identifies one particular color space family.
        /// </summary>
        private delegate bool NameChecker(PdfNameImpl colorSpaceName);
        /// <summary>
        /// Name-only color spaces, built with no extra data. Pattern is also listed in the array
        /// table, so it is recognized in both forms.
        /// </summary>
        private static readonly Dictionary<NameChecker, ColorSpaceCreator> DeviceColorSpaces =
            new Dictionary<NameChecker, ColorSpaceCreator>
            {
                { GrayColorSpaceImpl.Match, () => new GrayColorSpaceImpl() },
                { RgbColorSpaceImpl.Match, () => new RgbColorSpaceImpl() },
                { CmykColorSpaceImpl.Match, () => new CmykColorSpaceImpl() },
                { PatternColorSpaceImpl.Match, () => new PatternColorSpaceImpl() },
            };

        private delegate ColorSpaceImpl ColorSpaceCreator();
        /// <summary>
        /// Tests a whole color space array; the document is passed so that elements that are
        /// references can be resolved.
        /// </summary>
        private delegate bool ArrayChecker(IDocument document, PdfArrayImpl colorSpaceArray);
        private delegate ColorSpaceImpl ColorSpaceCreatorByArray(IDocument document, PdfArrayImpl colorSpaceArray);

        /// <summary>
        /// Array forms. The first three entries accept an array that merely starts with a device
        /// name, such as [/DeviceRGB], through matchArray. The other entries use each type's own
        /// checker and build from the array contents.
        /// </summary>
        private static readonly Dictionary<ArrayChecker, ColorSpaceCreatorByArray> SupportedColorSpaces =
            new Dictionary<ArrayChecker, ColorSpaceCreatorByArray>
            {
                { matchGrayColorSpace, (doc, arr) => new GrayColorSpaceImpl() },
                { matchRgbColorSpace, (doc, arr) => new RgbColorSpaceImpl() },
                { matchCmykColorSpace, (doc, arr) => new CmykColorSpaceImpl() },
                { CalRgbColorSpaceImpl.Match, (doc, arr) => new CalRgbColorSpaceImpl(arr) },
                { IndexedColorSpaceImpl.Match, (doc, arr) => new IndexedColorSpaceImpl(arr, doc) },
                { ColorProfileImpl.Match, (doc, arr) => new ColorProfileImpl(arr, doc) },
                { DeviceNColorSpaceImpl.Match, (doc, arr) => new DeviceNColorSpaceImpl(arr, doc) },
                { SeparationColorSpaceImpl.Match, (doc, arr) => new SeparationColorSpaceImpl(arr, doc) },
                { LabColorSpaceImpl.Match, (doc, arr) => new LabColorSpaceImpl(arr) },
                { PatternColorSpaceImpl.Match, (doc, arr) => new PatternColorSpaceImpl(arr, doc) },
            };

        /// <summary>
        /// Tries the name form first, then the array form. Any other object type, or a reference
        /// that resolves to neither, returns null without recording a problem.
        /// </summary>
        public static ColorSpaceImpl Parse(PdfObjectImpl colorSpaceObj, IDocument document)
        {
            PdfNameImpl colorSpaceName = document.GetName(colorSpaceObj);
            if (colorSpaceName != null)
                return parseName(colorSpaceName);

            PdfArrayImpl colorSpaceArray = document.GetArray(colorSpaceObj);
            if (colorSpaceArray != null)
                return parseArray(document, colorSpaceArray);

            return null;
        }

        /// <summary>
        /// Returns the first matching creator's new instance, or null when no checker accepts the
        /// name.
        /// </summary>
        private static ColorSpaceImpl parseName(PdfNameImpl colorSpaceName)
        {
            foreach (KeyValuePair<NameChecker, ColorSpaceCreator> kvp in DeviceColorSpaces)
            {
                NameChecker checker = kvp.Key;
                if (!checker(colorSpaceName))
                    continue;

                ColorSpaceCreator creator = kvp.Value;
                return creator();
            }

            return null;
        }

        /// <summary>
        /// Only a PdfException, thrown by a checker or a creator, is caught and turned into a
        /// logged problem plus a null result. Any other exception still reaches the caller.
        /// </summary>
        private static ColorSpaceImpl parseArray(IDocument document, PdfArrayImpl colorSpaceArray)
        {
            try
            {
                foreach (KeyValuePair<ArrayChecker, ColorSpaceCreatorByArray> kvp in SupportedColorSpaces)
                {
                    ArrayChecker checker = kvp.Key;
                    if (!checker(document, colorSpaceArray))
                        continue;

                    ColorSpaceCreatorByArray creator = kvp.Value;
                    return creator(document, colorSpaceArray);
                }

                // Reached when no checker matched. The array's own text goes into the message so
                // that the rejected input can be seen.
                document.Problems.Add(colorSpaceArray, "Can not parse color space array: " + colorSpaceArray);
                return null;
            }
            catch (PdfException ex)
            {
                document.Problems.Add(colorSpaceArray, "Can not parse color space array: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// An empty array, or one whose first element does not resolve to a name, is rejected
        /// before the name checker runs. For example, [/DeviceGray] matches the gray checker, and
        /// [] or [5] matches none.
        /// </summary>
        private static bool matchArray(ICore provider, PdfArrayImpl colorSpaceArray, NameChecker matchName)
        {
            if (colorSpaceArray.Count == 0)
                return false;

            PdfNameImpl colorSpaceName = provider.GetName(colorSpaceArray[0]);
            if (colorSpaceName == null)
                return false;

            return matchName(colorSpaceName);
        }

        /// <summary>
        /// These adapters let the device name checkers serve as array checkers.
        /// </summary>
        private static bool matchGrayColorSpace(ICore provider, PdfArrayImpl colorSpaceArray)
        {
            return matchArray(provider, colorSpaceArray, GrayColorSpaceImpl.Match);
        }

        private static bool matchRgbColorSpace(ICore provider, PdfArrayImpl colorSpaceArray)
        {
            return matchArray(provider, colorSpaceArray, RgbColorSpaceImpl.Match);
        }

        private static bool matchCmykColorSpace(ICore provider, PdfArrayImpl colorSpaceArray)
        {
            return matchArray(provider, colorSpaceArray, CmykColorSpaceImpl.Match);
        }
    }
}
