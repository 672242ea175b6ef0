// Stand-in for the TIFF library's TiffErrorHandler (namespace BitMiracle.LibTiff.Classic): receives
// the errors and warnings libtiff reports for one Tiff. The message arrives already formatted by
// libtiff, as format "{0}" with the message as its one argument. An exception thrown here is
// rethrown by the Tiff call during which libtiff reported the problem.
using System;
using System.Globalization;

namespace BitMiracle.LibTiff.Classic
{
    public class TiffErrorHandler
    {
        /// <summary>
        /// Writes the error to the standard error stream, as libtiff does by default.
        /// </summary>
        public virtual void ErrorHandler(Tiff tif, string module, string fmt, params object[] ap)
        {
            Console.Error.WriteLine(prefix(module) + string.Format(CultureInfo.InvariantCulture, fmt, ap));
        }

        /// <summary>
        /// Writes the warning to the standard error stream, as libtiff does by default.
        /// </summary>
        public virtual void WarningHandler(Tiff tif, string module, string fmt, params object[] ap)
        {
            Console.Error.WriteLine(prefix(module) + "Warning, " + string.Format(CultureInfo.InvariantCulture, fmt, ap));
        }

        private static string prefix(string module)
        {
            return string.IsNullOrEmpty(module) ? string.Empty : module + ": ";
        }
    }
}
