using System;
using System.Drawing;

namespace BitMiracle.Quaralix.Pdf
{
    /// <summary>
    /// GDI/GDI+-specific extension methods for <see cref="PdfBox"/> class.
    /// </summary>
    public static class PdfBoxGdiExtensions
    {
        /// <summary>
        /// Gets a copy of current <see cref="PdfBox"/> with Y coordinates recalculated relative to the upper
        /// left corner of a page.
        /// </summary>
        /// <param name="box">A PDF box.</param>
        /// <param name="pageHeight">Height of the page from the point of view of PDF space.</param>
        /// <returns>
        /// A new <see cref="PdfBox"/> containing a copy of the current box but with updated Y coordinates.
        /// </returns>
        /// <exception cref="ArgumentException">
        /// <para><paramref name="pageHeight"/> is less or equal to zero.</para>
        /// </exception>
        /// <remarks>
        /// <para>
        /// PDF coordinate system measures height from the bottom
        /// of a page. For example, a PDF box with <see cref="PdfBox.Top"/> equal 0 points is located in the
        /// bottom of a PDF page.
        /// </para>
        /// <para>
        /// This is not compatible with current .NET and Windows coordinate system. And this method helps with
        /// converting a PDF box to a rectangle with compatible coordinate system.
        /// </para>
        /// <para>
        /// Following code sample illustrates how to use this method to print all text lines bounding rectangles
        /// relative to the upper left corner of a page. 
        /// </para>
        /// <para>
        /// <code language="cs">
        /// <![CDATA[
        /// void PrintTextBoxes(PdfDocument doc, int pageOrJobIndex)
        /// {
        ///     PdfPage page = doc.Pages[pageOrJobIndex];
        ///     foreach (PdfTextBox tb in page.TextBoxes)
        ///     {
        ///         RectangleF bounds = tb.Bounds.ToRectangleF(page.Height);
        ///         Console.WriteLine(bounds);
        ///     }
        /// } ]]></code>
        /// </para>
        /// </remarks>
        /// <seealso cref="PdfRectangle"/>
        public static RectangleF ToRectangleF(this PdfBox box, double pageHeight)
        {
            // The Y flip is done on double PDF coordinates before narrowing to float, so precision
            // is lost only once, in the final conversion. The pageHeight check described above is
            // left to ToRectangle.
            return box.ToRectangle(pageHeight).ToRectangleF();
        }
    }
}
