using BitMiracle.Quaralix.Pdf;
using BitMiracle.Quaralix.Pdf.Layout;

/// <summary>
/// The document-wide text styles: the style of all text and the style of hyperlink text.
/// </summary>
internal sealed class TypographyModel
{
    private readonly DocumentContext context;
    private readonly LazyValue<Typography> rawTypography;
    private PdfFont defaultFont;

    public TypographyModel(DocumentContext context)
    {
        this.context = context;
        rawTypography = new LazyValue<Typography>(CreateTypography);
        DocumentStyle = TextStyleModel.Default;
        bry = TextStyleModel.Default.WithFillColor(new PdfRgbColor(0, 0, 238)).WithUnderline();
    }

    public Typography RawTypography => rawTypography.Value;

    /// <summary>
    /// The style of all text in the document.
    /// </summary>
    public TextStyleModel DocumentStyle { get; set; }

    /// <summary>
    /// The style hyperlink text starts with.
    /// </summary>
    public TextStyleModel bry { get; set; }

    /// <summary>
    /// The style at the root of the layout: every value set, with the document style over the
    /// defaults. Without a font of its own, text uses the built-in Helvetica.
    /// </summary>
    public TextStyleModel ToTextStyle()
    {
        if (!DocumentStyle.HasFont && defaultFont == null)
            defaultFont = context.AddBuiltInFont(PdfBuiltInFont.Helvetica);

        return TextStyleModel.Create(defaultFont).MergeOverriding(DocumentStyle);
    }

    private Typography CreateTypography()
    {
        return new Typography(this);
    }
}
