/*
 * Splits text into text elements (grapheme clusters from StringInfo), measures each with the font,
 * and gives each a cumulative offset to produce a TextRun.
 */
using System.Collections.Generic;
using System.Globalization;
using BitMiracle.Quaralix.Pdf;

static class TextLayoutHelper
{
    public static TextRun LayoutText(string text, PdfFont font, double fontSize, TextDirection direction, double spacing, DocumentContext context)
    {
        // Auto lets TextMetrics detect the direction; otherwise only LtR counts as left-to-right.
        bool isLeftToRight = direction == TextDirection.Auto ? TextMetrics.IsLeftToRight(text) : direction == TextDirection.LtR;

        PdfMissingGlyphMapper systemMissingGlyphMapper = context.SystemMissingGlyphMapper;
        System.Func<string, PdfMissingGlyphMapper, double> widthHandler = TextMetrics.CreateWidthCalculator(font, fontSize);

        var items = new List<TextElement>();
        var enumerator = StringInfo.GetTextElementEnumerator(text);
        while (enumerator.MoveNext())
        {
            string element = enumerator.GetTextElement();
            double width = widthHandler(element, systemMissingGlyphMapper);

            var item = new TextElement(element, width);
            // Right-to-left elements are inserted at the front, which reverses them. Example:
            // elements a (width 5) then b (width 7) with spacing 1 give the list [b, a] with
            // offsets 0 and 8.
            if (isLeftToRight)
                items.Add(item);
            else
                items.Insert(0, item);
        }

        double pos = 0;
        foreach (TextElement item in items)
        {
            item.Offset = pos;
            // Spacing is also added after the last element, but that only changes pos, never a
            // stored offset.
            pos += (item.Width + spacing);
        }

        return new TextRun(isLeftToRight, items.ToArray());
    }
}
