using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace BitMiracle.Quaralix.Pdf.Layout;

/// <summary>
/// Defines visual appearance of text placed using <see cref="WordPart"/> or <see cref="Word"/> class.
/// </summary>
/// <remarks>
/// <para>This class is immutable and its methods return a modified copy of an object.</para>
/// </remarks>
public sealed class TextStyle
{
    /// <summary>
    /// Returns a <see cref="TextStyle"/> instance with default style settings.
    /// </summary>
    public static TextStyle Parent
    {
        get { return _parent; }
    }

    /// <summary>
    /// One shared default instance, built once when the type is first used, so every read of Parent
    /// returns the same object.
    /// </summary>
    private static readonly TextStyle _parent = TextStyleModel.Default.LayoutStyle;

    /// <summary>
    /// Hidden from debugger views.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    [SuppressMessage("StyleCop.CSharp.MaintainabilityRules", "SA1401:Fields should be private")]
    [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1600:Elements should be documented")]
    internal readonly TextStyleModel State;

    [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1600:Elements should be documented")]
    internal TextStyle(TextStyleModel style)
    {
        this.State = style;
    }

    /// <summary>
    /// Indicates whether two <see cref="TextStyle"/> objects are equal.
    /// </summary>
    public static bool operator ==(TextStyle left, TextStyle right)
    {
        // This also handles both sides being null, which count as equal.
        if (ReferenceEquals(left, right))
            return true;

        // Exactly one side is null here, and a null never equals an instance.
        if (left is null || right is null)
            return false;

        // Otherwise equality is by value of the underlying model, not by reference.
        return left.Equals(right);
    }

    /// <summary>
    /// Indicates whether two <see cref="TextStyle"/> objects are not equal.
    /// </summary>
    public static bool operator !=(TextStyle left, TextStyle right)
    {
        // Defined through == so the two operators can never disagree.
        return !(left == right);
    }

    /// <summary>
    /// Sets the background color for the text.
    /// </summary>
    /// <param name="color">The background color.</param>
    /// <param name="opacity">The opacity of the background as a percentage between 0 and 100.</param>
    /// <returns>New style based on the current style with specified background color.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="color"/> is <c>null</c>.</exception>
    public TextStyle BackgroundColor(PdfColor color, int opacity = 100)
    {
        // A null color is rejected before any new style is built. Opacity is passed through
        // unchanged.
        Guard.NotNull(color, nameof(color));
        // The current instance is left as it is. The changed model supplies a new TextStyle, which
        // the caller must use.
        return State.WithStrokeColor(color, opacity).LayoutStyle;
    }

    /// <summary>
    /// Sets the font color for the text.
    /// </summary>
    /// <param name="color">The font color.</param>
    /// <param name="opacity">The opacity of the font as a percentage between 0 and 100.</param>
    /// <returns>New style based on the current style with specified font color.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="color"/> is <c>null</c>.</exception>
    public TextStyle FontColor(PdfColor color, int opacity = 100)
    {
        // A null color is rejected before any new style is built. Opacity is passed through
        // unchanged.
        Guard.NotNull(color, nameof(color));
        return State.WithFillColor(color, opacity).LayoutStyle;
    }

    /// <summary>
    /// Sets the font size for the text.
    /// </summary>
    /// <param name="size">Font size, in points.</param>
    /// <returns>New style based on the current style with specified font size.</returns>
    public TextStyle FontSize(double size)
    {
        return State.WithFontSize(size).LayoutStyle;
    }

    /// <summary>
    /// Sets the line height for the text.
    /// </summary>
    /// <param name="lineHeight">Line height as a factor of the font size. Must be greater than zero.</param>
    /// <returns>New style based on the current style with specified line height.</returns>
    public TextStyle LineHeight(double lineHeight)
    {
        return State.WithLineSpacing(lineHeight).LayoutStyle;
    }

    /// <summary>
    /// Sets the letter spacing for the text.
    /// </summary>
    /// <param name="letterSpacing">The space added after each character, as a fraction of the font size; 0.1 at 12 points adds 1.2 points.</param>
    /// <returns>New style based on the current style with specified letter spacing.</returns>
    public TextStyle LetterSpacing(double letterSpacing)
    {
        return State.WithCharacterSpacing(letterSpacing).LayoutStyle;
    }

    /// <summary>
    /// Sets a strikethrough rule for the text.
    /// </summary>
    /// <param name="strikethrough"><c>true</c> to strike the text out; <c>false</c> otherwise.</param>
    /// <returns>New style based on the current style with specified strikethrough.</returns>
    public TextStyle Strikethrough(bool strikethrough = true)
    {
        return State.WithStrikeout(strikethrough).LayoutStyle;
    }

    /// <summary>
    /// Sets an underline rule for the text.
    /// </summary>
    /// <param name="underline"><c>true</c> to underline the text; <c>false</c> otherwise.</param>
    /// <returns>New style based on the current style with specified underline.</returns>
    public TextStyle Underline(bool underline = true)
    {
        return State.WithUnderline(underline).LayoutStyle;
    }

    /// <summary>
    /// Returns the text to its normal position. The baseline is unchanged relative to the surrounding text.
    /// </summary>
    /// <returns>New style based on the current style with no superscript.</returns>
    public TextStyle NormalPosition()
    {
        return State.WithNormalScript().LayoutStyle;
    }

    /// <summary>
    /// Returns the subscript style of a text.
    /// </summary>
    /// <returns>New style based on the current style with specified subscript position.</returns>
    public TextStyle Subscript()
    {
        return State.WithSubscript().LayoutStyle;
    }

    /// <summary>
    /// Returns the superscript style of a text.
    /// </summary>
    /// <returns>New style based on the current style with specified superscript position.</returns>
    public TextStyle Superscript()
    {
        return State.WithSuperscript().LayoutStyle;
    }

    /// <summary>
    /// Specifies that the text direction is determined by the first strong directional character of the text.
    /// </summary>
    /// <returns>New style based on the current style with specified text direction.</returns>
    public TextStyle DirectionAuto()
    {
        return State.WithLeftAlignment().LayoutStyle;
    }

    /// <summary>
    /// Specifies the text direction is left-to-right, such as in English.
    /// </summary>
    /// <returns>New style based on the current style with specified text direction.</returns>
    public TextStyle DirectionLeftToRight()
    {
        return State.WithCenterAlignment().LayoutStyle;
    }

    /// <summary>
    /// Specifies the text direction is right-to-left, such as in Arabic.
    /// </summary>
    /// <returns>New style based on the current style with specified text direction.</returns>
    public TextStyle DirectionRightToLeft()
    {
        return State.WithRightAlignment().LayoutStyle;
    }

    /// <summary>
    /// Specifies whether to break long words inside these words.
    /// </summary>
    /// <param name="wrap"><c>true</c> to wrap long words; <c>false</c> otherwise.</param>
    /// <returns>New style based on the current style with specified word wrap rule.</returns>
    public TextStyle WrapAnywhere(bool wrap = true)
    {
        return State.WithKerning(wrap).LayoutStyle;
    }

    /// <summary>
    /// Sets a style that is used for a fallback glyph, which might be inserted instead of the glyph
    /// that is not found in the used font.
    /// </summary>
    /// <param name="fallbackStyle">
    /// The fallback text style.
    /// If it is <c>null</c>, existing fallback style is removed from the current style.
    /// </param>
    /// <returns>New style based on the current style with specified fallback style.</returns>
    public TextStyle Fallback(TextStyle? fallbackStyle = null)
    {
        // The null-conditional lets a null argument through as a null model, which removes the
        // fallback instead of throwing.
        return State.WithFallbackStyle(fallbackStyle?.State).LayoutStyle;
    }

    /// <summary>
    /// Determines whether the specified <see cref="object"/> is equal to the current object.
    /// </summary>
    /// <param name="obj">The object to compare with the current object.</param>
    /// <returns><c>true</c> if the specified object is equal to the current object; <c>false</c> otherwise.</returns>
    public override bool Equals(object? obj)
    {
        // The as-cast gives null both for a null argument and for any other type, so both return
        // false. The class is sealed, so no subclass can make this comparison one-sided.
        TextStyle? other = obj as TextStyle;
        if (other is null)
            return false;

        // Two separately built styles with equal models are equal, even though they are different
        // objects.
        return this.State.Equals(other.State);
    }

    /// <summary>
    /// Returns the hash code for the current object.
    /// </summary>
    /// <returns>The hash code for the current object.</returns>
    public override int GetHashCode()
    {
        // The hash comes from the same model that Equals compares, so equal styles always hash
        // alike and work as dictionary or set keys.
        return State.GetHashCode();
    }
}
