using BitMiracle.Quaralix.Pdf.Internal.Objects;

namespace BitMiracle.Quaralix.Pdf.Internal
{
    internal partial class DocumentProblems
    {
        /// <summary>
        /// Adds a problem about the given object; its "id gen R" form leads the message.
        /// </summary>
        public void Add(PdfObjectImpl obj, string format, params object[] args)
        {
            string subject = obj != null ? obj.GetIdString() : "?";
            string message = args != null && args.Length != 0
                ? string.Format(System.Globalization.CultureInfo.InvariantCulture, format, args)
                : format;

            Add("{0} : {1}", subject, message);
        }
    }
}
