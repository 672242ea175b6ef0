/*
 * Wraps a page-number piece in the ElementBase style path, and lets callers replace how the number
 * becomes text through formatterSetter.
 */
using System;
using System.Globalization;

using BitMiracle.Quaralix.Pdf.Layout;

internal class PageNumberElement : ElementBase<TextPageNumber>
{
    private readonly Action<PageNumberFormatter> formatterSetter;

    public PageNumberElement(DocumentContext document, Action<TextStyleModel> styleAction, Action<PageNumberFormatter> formatterAction)
        : base(document, styleAction)
    {
        formatterSetter = formatterAction;
        // The default formatter is installed at once: null gives an empty string, and 7 gives "7"
        // in the current culture.
        formatterSetter(FormatNumber);
    }

    public void SetFormatter(PageNumberFormatter value)
    {
        formatterSetter(value);
    }

    protected override TextPageNumber CreateElement()
    {
        return new TextPageNumber(this);
    }

    private static string FormatNumber(int? cntr)
    {
        return (cntr == null) ? string.Empty : cntr.Value.ToString(CultureInfo.CurrentCulture);
    }
}
