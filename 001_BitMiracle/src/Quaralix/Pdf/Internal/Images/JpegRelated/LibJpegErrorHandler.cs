/*
 * Connects libjpeg error reporting to the document: fatal errors become exceptions, while other
 * messages are recorded as problems.
 */
using System.Globalization;
using BitMiracle.LibJpeg.Classic;

namespace BitMiracle.Quaralix.Pdf.Internal.Images.JpegRelated
{
    internal class LibJpegErrorHandler : jpeg_error_mgr
    {
        private DocumentProblems m_problems;

        public LibJpegErrorHandler(DocumentProblems problems)
        {
            m_problems = problems;
        }

        /// <summary>
        /// Throwing here stops libjpeg processing at once. The formatted libjpeg text is included
        /// in the PdfException message.
        /// </summary>
        public override void error_exit()
        {
            string errMsg = format_message();
            string ex = string.Format(CultureInfo.CurrentCulture, "Failed to process JPEG image: {0}", errMsg);
            throw new PdfException(ex);
        }

        /// <summary>
        /// Non-fatal libjpeg messages are recorded in the problem list instead of being printed.
        /// </summary>
        public override void output_message()
        {
            string message = format_message();
            m_problems.Add(message);
        }
    }
}
