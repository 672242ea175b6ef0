/*
 * Holds a set of optional text formatting values for PDF layout, each field null until set, and
 * hands out modified copies rather than changing an instance. Create fills every field, Default
 * leaves all of them unset, and each With method clones through the copy constructor before
 * writing one or two fields. The Get and Is methods turn unset fields into fixed fallbacks at read
 * time, while Merge combines two styles field by field through PickValue, with the caller choosing
 * which side wins. Equality, hashing and ToString cover the fields and recurse into the fallback
 * style chain.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using BitMiracle.Quaralix.Pdf;
using BitMiracle.Quaralix.Pdf.Layout;

/// <summary>
/// Fields are written only in constructors, in Create's initializer and on freshly cloned results,
/// so shared instances such as Default stay unchanged when other styles are derived from them.
/// </summary>
internal sealed class TextStyleModel : IEquatable<TextStyleModel>
{
    /// <summary>
    /// Built by the private parameterless constructor, so every field is null, including the font.
    /// Calling GetFont on it throws, and GetScaledFontSize also throws because no script position
    /// is set.
    /// </summary>
    private static readonly TextStyleModel defaultInstance = new TextStyleModel();
    private PdfColor? fillColor;
    private int? fillOpacity;
    private PdfColor? strokeColor;
    private int? strokeOpacity;
    private PdfFont? font;
    private double? lineSpacing;
    private double? characterSpacing;
    private bool? underline;
    private bool? strikeout;
    private TextDirection? alignment;
    private ScriptPosition? scriptPosition;
    private bool? kerning;
    private double? fontSize;
    /// <summary>
    /// Next style in a chain that IsValidFor walks link by link; cloning copies only the reference,
    /// so clones share the same fallback object.
    /// </summary>
    private TextStyleModel? fallbackStyle;

    /// <summary>
    /// Compared in Equals and mixed first into GetHashCode; because the class is sealed, it is the
    /// same Type for every instance.
    /// </summary>
    private Type EqualityContract { get { return typeof(TextStyleModel); } }

    public TextStyleModel(PdfFont font)
    {
        this.font = font;
    }

    private TextStyleModel()
    {
    }

    public static TextStyleModel Default
    {
        get { return defaultInstance; }
    }

    /// <summary>
    /// Builds a new TextStyle around this instance on every read, so two reads give two distinct
    /// objects.
    /// </summary>
    public TextStyle LayoutStyle
    {
        get { return new TextStyle(this); }
    }

    /// <summary>
    /// The setter is private and is used only on clones, in Create's initializer and on Merge
    /// results.
    /// </summary>
    public double? FontSize
    {
        get { return fontSize; }
        private set { fontSize = value; }
    }

    /// <summary>
    /// True when the style sets a font.
    /// </summary>
    public bool HasFont
    {
        get { return font != null; }
    }

    public TextStyleModel? FallbackStyle
    {
        get { return fallbackStyle; }
        private set { fallbackStyle = value; }
    }

    /// <summary>
    /// Sets every field explicitly, so later reads never fall back to the getters' defaults. Stroke
    /// opacity starts at 0 here, while GetStrokeColor reports 100 for an unset value; line spacing
    /// is 1.2 here, against 1 when unset.
    /// </summary>
    public static TextStyleModel Create(PdfFont font)
    {
        return new TextStyleModel(font)
        {
            fillColor = PdfDefaults.DefaultColor,
            fillOpacity = 100,
            strokeColor = PdfDefaults.DefaultColor,
            strokeOpacity = 0,
            FontSize = 12,
            lineSpacing = 1.2F,
            characterSpacing = 0,
            scriptPosition = ScriptPosition.Normal,
            underline = false,
            strikeout = false,
            kerning = false,
            alignment = TextDirection.Auto,
            FallbackStyle = null
        };
    }

    /// <summary>
    /// Each With method returns a new style and leaves the receiver with its old values, so callers
    /// must use the returned object. Opacity is 100 when not passed.
    /// </summary>
    public TextStyleModel WithStrokeColor(PdfColor strokeColor, int opacity = 100)
    {
        TextStyleModel result = Clone();
        result.strokeColor = strokeColor;
        result.strokeOpacity = opacity;
        return result;
    }

    public TextStyleModel WithFillColor(PdfColor fillColor, int opacity = 100)
    {
        TextStyleModel result = Clone();
        result.fillColor = fillColor;
        result.fillOpacity = opacity;
        return result;
    }

    public TextStyleModel WithFontSize(double size)
    {
        TextStyleModel result = Clone();
        result.FontSize = size;
        return result;
    }

    public TextStyleModel WithLineSpacing(double lineSpacing)
    {
        TextStyleModel result = Clone();
        result.lineSpacing = lineSpacing;
        return result;
    }

    public TextStyleModel WithCharacterSpacing(double characterSpacing)
    {
        TextStyleModel result = Clone();
        result.characterSpacing = characterSpacing;
        return result;
    }

    public TextStyleModel WithUnderline(bool enabled = true)
    {
        TextStyleModel result = Clone();
        result.underline = enabled;
        return result;
    }

    public TextStyleModel WithStrikeout(bool enabled = true)
    {
        TextStyleModel result = Clone();
        result.strikeout = enabled;
        return result;
    }

    public TextStyleModel WithNormalScript()
    {
        return WithScriptPosition(ScriptPosition.Normal);
    }

    public TextStyleModel WithSubscript()
    {
        return WithScriptPosition(ScriptPosition.Subscript);
    }

    public TextStyleModel WithSuperscript()
    {
        return WithScriptPosition(ScriptPosition.Superscript);
    }

    /// <summary>
    /// Left, center and right store TextDirection Auto, LtR and RtL respectively, and GetAlignment
    /// later returns that stored value.
    /// </summary>
    public TextStyleModel WithLeftAlignment()
    {
        return WithAlignment(TextDirection.Auto);
    }

    public TextStyleModel WithCenterAlignment()
    {
        return WithAlignment(TextDirection.LtR);
    }

    public TextStyleModel WithRightAlignment()
    {
        return WithAlignment(TextDirection.RtL);
    }

    public TextStyleModel WithKerning(bool enabled = true)
    {
        TextStyleModel result = Clone();
        result.kerning = enabled;
        return result;
    }

    /// <summary>
    /// Passing null, or no argument, clears the fallback on the copy; a fallback that is passed is
    /// stored by reference, not cloned.
    /// </summary>
    public TextStyleModel WithFallbackStyle(TextStyleModel? fallback = null)
    {
        TextStyleModel result = Clone();
        result.FallbackStyle = fallback;
        return result;
    }

    /// <summary>
    /// Multiplies the size by 0.625 for subscript or superscript and by 1 for normal script. For
    /// example, a 16 point subscript style yields 10, and an unset size counts as 12, which gives
    /// 7.5 in the same case.
    /// </summary>
    [SuppressMessage("Design", "CA1024:Use properties where appropriate")]
    public double GetScaledFontSize()
    {
        float factor;
        switch (scriptPosition)
        {
            case ScriptPosition.Normal:
                factor = 1;
                break;
            case ScriptPosition.Subscript:
                factor = 0.625F;
                break;
            case ScriptPosition.Superscript:
                factor = 0.625F;
                break;
            // An unset script position is null, matches none of the cases and lands here, so
            // styles that never set it, such as Default, throw instead of returning a size.
            default:
                throw new ArgumentOutOfRangeException();
        }

        return FontSize.GetValueOrDefault(12) * factor;
    }

    /// <summary>
    /// The out value receives the stored fill opacity, or 100 when unset; the color falls back to
    /// PdfDefaults.DefaultColor.
    /// </summary>
    public PdfColor GetFillColor(out int transparency)
    {
        transparency = fillOpacity.GetValueOrDefault(100);
        return fillColor ?? PdfDefaults.DefaultColor;
    }

    /// <summary>
    /// Uses the same fallbacks as GetFillColor, so an unset stroke opacity reads as 100 even though
    /// Create stores 0.
    /// </summary>
    public PdfColor GetStrokeColor(out int transparency)
    {
        transparency = strokeOpacity.GetValueOrDefault(100);
        return strokeColor ?? PdfDefaults.DefaultColor;
    }

    /// <summary>
    /// Unset values resolve to 1 for line spacing, and to the type's zero value for character
    /// spacing, script position, alignment and the three flags: 0, the enum's zero member and
    /// false.
    /// </summary>
    [SuppressMessage("Design", "CA1024:Use properties where appropriate")]
    public double GetLineSpacing()
    {
        return lineSpacing.GetValueOrDefault(1);
    }

    [SuppressMessage("Design", "CA1024:Use properties where appropriate")]
    public double GetCharacterSpacing()
    {
        return characterSpacing.GetValueOrDefault();
    }

    [SuppressMessage("Design", "CA1024:Use properties where appropriate")]
    public ScriptPosition GetScriptPosition()
    {
        return scriptPosition.GetValueOrDefault();
    }

    [SuppressMessage("Design", "CA1024:Use properties where appropriate")]
    public TextDirection GetAlignment()
    {
        return alignment.GetValueOrDefault();
    }

    public bool IsStrikeout()
    {
        return strikeout.GetValueOrDefault();
    }

    public bool IsUnderline()
    {
        return underline.GetValueOrDefault();
    }

    public bool IsKerning()
    {
        return kerning.GetValueOrDefault();
    }

    /// <summary>
    /// A font is set only through the public constructor, which Create uses, through copies and
    /// through Merge. Check HasFont first when a style may be Default or derived from it.
    /// </summary>
    public PdfFont GetFont()
    {
        return font ?? throw new InvalidOperationException("Inconsistent state of TextStyleImpl");
    }

    /// <summary>
    /// Values already set on this style win, and the other style only fills fields left null.
    /// MergeOverriding reverses the priority, so values set in other replace these.
    /// </summary>
    public TextStyleModel MergeKeepingThis(TextStyleModel other)
    {
        return Merge(other, false);
    }

    public TextStyleModel MergeOverriding(TextStyleModel other)
    {
        return Merge(other, true);
    }

    /// <summary>
    /// Succeeds when this style and every style down the fallback chain either has no font or has a
    /// font whose DocumentId equals the document's. The loop ends only at a null fallback, so the
    /// chain must not loop back on itself.
    /// </summary>
    public bool IsValidFor(DocumentContext context)
    {
        PdfDocument doc = context.Pdf;
        if (!BelongsTo(doc))
            return false;

        for (TextStyleModel? fb = FallbackStyle; fb != null; fb = fb.FallbackStyle)
        {
            if (!fb.BelongsTo(doc))
                return false;
        }

        return true;
    }

    /// <summary>
    /// Starts from a clone but then overwrites all fourteen fields, so the result depends only on
    /// the two inputs and the flag. Example with fromDefault false: this has size 10 and no
    /// underline, other has size 14 and underline true. The result has size 10 and underline true.
    /// With fromDefault true, the result has size 14 and underline true.
    /// </summary>
    private TextStyleModel Merge(TextStyleModel other, bool fromDefault)
    {
        TextStyleModel result = Clone();
        result.fillColor = PickValue(fillColor, other.fillColor, fromDefault);
        result.fillOpacity = PickValue(fillOpacity, other.fillOpacity, fromDefault);
        result.strokeColor = PickValue(strokeColor, other.strokeColor, fromDefault);
        result.strokeOpacity = PickValue(strokeOpacity, other.strokeOpacity, fromDefault);
        result.font = PickValue(font, other.font, fromDefault);
        result.FontSize = PickValue(FontSize, other.FontSize, fromDefault);
        result.lineSpacing = PickValue(lineSpacing, other.lineSpacing, fromDefault);
        result.characterSpacing = PickValue(characterSpacing, other.characterSpacing, fromDefault);
        result.scriptPosition = PickValue(scriptPosition, other.scriptPosition, fromDefault);
        result.underline = PickValue(underline, other.underline, fromDefault);
        result.strikeout = PickValue(strikeout, other.strikeout, fromDefault);
        result.kerning = PickValue(kerning, other.kerning, fromDefault);
        result.alignment = PickValue(alignment, other.alignment, fromDefault);
        // The fallback style is picked as a whole reference; the two chains are not merged into
        // each other.
        result.FallbackStyle = PickValue(FallbackStyle, other.FallbackStyle, fromDefault);
        return result;
    }

    private TextStyleModel WithScriptPosition(ScriptPosition position)
    {
        TextStyleModel result = Clone();
        result.scriptPosition = position;
        return result;
    }

    private TextStyleModel WithAlignment(TextDirection align)
    {
        TextStyleModel result = Clone();
        result.alignment = align;
        return result;
    }

    /// <summary>
    /// A style without a font belongs to any document.
    /// </summary>
    private bool BelongsTo(PdfDocument doc)
    {
        return font == null || font.DocumentId == doc.DocumentId;
    }

    /// <summary>
    /// Produces text of the form TextStyleImpl { Public = ..., Size = ..., FontFallback = ... },
    /// where a null size or a null fallback appends nothing after its equals sign.
    /// </summary>
    public override string? ToString()
    {
        StringBuilder s = new StringBuilder();

        s.Append("TextStyleImpl");
        s.Append(" { ");
        if (AppendMembers(s))
            s.Append(' ');

        s.Append('}');

        return s.ToString();
    }

    private bool AppendMembers(StringBuilder s)
    {
        // The fallback style's ToString calls back into this method, so a long chain recurses.
        // This check throws InsufficientExecutionStackException before the stack runs out.
        System.Runtime.CompilerServices.RuntimeHelpers.EnsureSufficientExecutionStack();

        s.Append("Public");
        s.Append(" = ");
        s.Append(LayoutStyle);
        s.Append(", ");

        s.Append("Size");
        s.Append(" = ");
        s.Append(FontSize);
        s.Append(", ");

        s.Append("FontFallback");
        s.Append(" = ");
        s.Append(FallbackStyle);

        return true;
    }

    public static bool operator !=(TextStyleModel? left, TextStyleModel? right) => !(left == right);

    /// <summary>
    /// The reference check makes two nulls equal and skips the field comparison for the same
    /// object; otherwise a null left side is unequal.
    /// </summary>
    public static bool operator ==(TextStyleModel? left, TextStyleModel? right) => ReferenceEquals(left, right) || (left is not null && left.Equals(right));

    /// <summary>
    /// Combines the fields in a fixed order and calls into the fallback style's hash recursively.
    /// Adding a field means updating this, Equals, the copy constructor and Merge together.
    /// </summary>
    public override int GetHashCode()
    {
        int hashCode = System.Collections.Generic.EqualityComparer<Type>.Default.GetHashCode(EqualityContract);
        hashCode = hashCode * -1521134295 + System.Collections.Generic.EqualityComparer<PdfColor?>.Default.GetHashCode(fillColor);
        hashCode = hashCode * -1521134295 + System.Collections.Generic.EqualityComparer<int?>.Default.GetHashCode(fillOpacity);
        hashCode = hashCode * -1521134295 + System.Collections.Generic.EqualityComparer<PdfColor?>.Default.GetHashCode(strokeColor);
        hashCode = hashCode * -1521134295 + System.Collections.Generic.EqualityComparer<int?>.Default.GetHashCode(strokeOpacity);
        hashCode = hashCode * -1521134295 + System.Collections.Generic.EqualityComparer<PdfFont?>.Default.GetHashCode(font);
        hashCode = hashCode * -1521134295 + System.Collections.Generic.EqualityComparer<double?>.Default.GetHashCode(lineSpacing);
        hashCode = hashCode * -1521134295 + System.Collections.Generic.EqualityComparer<double?>.Default.GetHashCode(characterSpacing);
        hashCode = hashCode * -1521134295 + System.Collections.Generic.EqualityComparer<bool?>.Default.GetHashCode(underline);
        hashCode = hashCode * -1521134295 + System.Collections.Generic.EqualityComparer<bool?>.Default.GetHashCode(strikeout);
        hashCode = hashCode * -1521134295 + System.Collections.Generic.EqualityComparer<TextDirection?>.Default.GetHashCode(alignment);
        hashCode = hashCode * -1521134295 + System.Collections.Generic.EqualityComparer<ScriptPosition?>.Default.GetHashCode(scriptPosition);
        hashCode = hashCode * -1521134295 + System.Collections.Generic.EqualityComparer<bool?>.Default.GetHashCode(kerning);
        hashCode = hashCode * -1521134295 + System.Collections.Generic.EqualityComparer<double?>.Default.GetHashCode(fontSize);
        hashCode = hashCode * -1521134295 + System.Collections.Generic.EqualityComparer<TextStyleModel?>.Default.GetHashCode(fallbackStyle);
        return hashCode;
    }

    public override bool Equals(object? obj)
    {
        return Equals(obj as TextStyleModel);
    }

    /// <summary>
    /// Compares fields by value through the default comparers, so fallback styles are compared
    /// recursively with this same method rather than by reference.
    /// </summary>
    public bool Equals(TextStyleModel? other)
    {
        return other is not null
            && EqualityContract == other.EqualityContract
            && System.Collections.Generic.EqualityComparer<PdfColor?>.Default.Equals(fillColor, other.fillColor)
            && System.Collections.Generic.EqualityComparer<int?>.Default.Equals(fillOpacity, other.fillOpacity)
            && System.Collections.Generic.EqualityComparer<PdfColor?>.Default.Equals(strokeColor, other.strokeColor)
            && System.Collections.Generic.EqualityComparer<int?>.Default.Equals(strokeOpacity, other.strokeOpacity)
            && System.Collections.Generic.EqualityComparer<PdfFont?>.Default.Equals(font, other.font)
            && System.Collections.Generic.EqualityComparer<double?>.Default.Equals(lineSpacing, other.lineSpacing)
            && System.Collections.Generic.EqualityComparer<double?>.Default.Equals(characterSpacing, other.characterSpacing)
            && System.Collections.Generic.EqualityComparer<bool?>.Default.Equals(underline, other.underline)
            && System.Collections.Generic.EqualityComparer<bool?>.Default.Equals(strikeout, other.strikeout)
            && System.Collections.Generic.EqualityComparer<TextDirection?>.Default.Equals(alignment, other.alignment)
            && System.Collections.Generic.EqualityComparer<ScriptPosition?>.Default.Equals(scriptPosition, other.scriptPosition)
            && System.Collections.Generic.EqualityComparer<bool?>.Default.Equals(kerning, other.kerning)
            && System.Collections.Generic.EqualityComparer<double?>.Default.Equals(fontSize, other.fontSize)
            && System.Collections.Generic.EqualityComparer<TextStyleModel?>.Default.Equals(fallbackStyle, other.fallbackStyle);
    }

    public TextStyleModel Clone()
    {
        return new TextStyleModel(this);
    }

    /// <summary>
    /// Makes a shallow copy: the font and fallback style references are shared with the source.
    /// </summary>
    private TextStyleModel(TextStyleModel other)
    {
        fillColor = other.fillColor;
        fillOpacity = other.fillOpacity;
        strokeColor = other.strokeColor;
        strokeOpacity = other.strokeOpacity;
        font = other.font;
        lineSpacing = other.lineSpacing;
        characterSpacing = other.characterSpacing;
        underline = other.underline;
        strikeout = other.strikeout;
        alignment = other.alignment;
        scriptPosition = other.scriptPosition;
        kerning = other.kerning;
        fontSize = other.fontSize;
        fallbackStyle = other.fallbackStyle;
    }

    /// <summary>
    /// Returns from unless it is null, in which case it returns to; with fromDefault true the roles
    /// swap and to is preferred. When both are null the result is null, because the null-forgiving
    /// operator only silences the compiler.
    /// </summary>
    internal static T PickValue<T>(T? from, T? to, bool fromDefault)
    {
        T? result;
        if (!fromDefault)
        {
            result = from;
            if (result == null)
                return to!;

            return result;
        }

        result = to;
        if (result == null)
            return from!;

        return result;
    }
}
