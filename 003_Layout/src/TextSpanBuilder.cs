/*
 * Builder for text spans: its element is created lazily from this builder, and its styles pass
 * through ElementBase.
 */
using System;

using BitMiracle.Quaralix.Pdf.Layout;

internal class TextSpanBuilder : ElementBase<TextSpan>
{
    public TextSpanBuilder(DocumentContext document, Action<TextStyleModel> styleAction)
        : base(document, styleAction)
    {
    }

    protected override TextSpan CreateElement()
    {
        return new TextSpan(this);
    }
}
