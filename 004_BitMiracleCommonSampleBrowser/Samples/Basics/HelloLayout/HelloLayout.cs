/*
 * Generates HelloLayout.pdf with a single page. First it sets the document text style from a
 * system font, then a padded column stacks a large coloured title, a line with its own style, a
 * line in several scripts and a centred image 120 wide.
 */
using System.IO;
using BitMiracle.Quaralix.Pdf;
using BitMiracle.Quaralix.Pdf.Layout;

namespace BitMiracle.Quaralix.Samples
{
    public sealed class HelloLayout
    {
        public static void Main()
        {
            PdfDocumentBuilder builder = PdfDocumentBuilder.Create();
            builder.Generate("HelloLayout.pdf", document =>
            {
                TextStyle textStyle = createTextStyle(document);
                document.Typography(typography => typography.Document = textStyle);

                Image image = document.Image(new FileInfo(@"Sample Data/image.png"));
                document.Pages(page =>
                {
                    page.Content().Padding(40).Column(column =>
                    {
                        // Puts 12 units of space between consecutive items of the column.
                        column.Spacing(12);
                        column.Item().Text("Hello, layout!")
                            .Style(TextStyle.Parent.FontSize(28).FontColor(new PdfRgbColor(20, 60, 160)));
                        column.Item().Text("Text with a style of its own: underlined, spaced, 14 points.")
                            .Style(TextStyle.Parent.FontSize(14).Underline().LetterSpacing(0.05));
                        column.Item().Text("Grüße · Καλημέρα · Привет");
                        column.Item().AlignCenter().Width(120).Image(image);
                    });
                });
            });
        }

        // Arial covers the scripts of the sample; where it is not installed, its metric twin
        // Liberation Sans does.
        private static TextStyle createTextStyle(Document document)
        {
            try
            {
                return document.TextStyleWithFont(SystemFont.Family("Arial"));
            }
            catch (UnsupportedFontException)
            {
                // This call is outside the try, so if this font is missing too, its exception
                // escapes the method.
                return document.TextStyleWithFont(SystemFont.Family("Liberation Sans"));
            }
        }
    }
}
