/*
 * Routes LibTiff diagnostics. Errors stop processing by throwing PdfException with the formatted
 * message, while warnings are appended to the shared DocumentProblems list and processing
 * continues.
 */
using System.Globalization;
using BitMiracle.LibTiff.Classic;

namespace BitMiracle.Quaralix.Pdf.Internal.Images.TiffRelated
{
    internal class LibTiffErrorHandler : TiffErrorHandler
    {
        private DocumentProblems m_problems;

        public LibTiffErrorHandler(DocumentProblems problems)
        {
            m_problems = problems;
        }

        public override void ErrorHandler(Tiff tif, string module, string fmt, params object[] ap)
        {
            // The leading space separates the formatted detail from the fixed prefix.
            string errorMessage = " " + string.Format(CultureInfo.CurrentCulture, fmt, ap);
            throw new PdfException("Failed to load TIFF page." + errorMessage);
        }

        public override void WarningHandler(Tiff tif, string module, string fmt, params object[] ap)
        {
            // Warnings are stored as their raw format string and arguments.
            m_problems.Add(fmt, ap);
        }
    }
}
