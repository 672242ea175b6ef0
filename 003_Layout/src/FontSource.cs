/*
 * Describes a font by family name plus bold and italic flags, and resolves it into a PdfFont for a
 * given PdfDocument. Bold and Italic never modify the receiver; they return altered copies made
 * through the private copy constructor. CreateFont asks the document to add the matching font and
 * throws UnsupportedFontException when the document returns null. Equality and hashing compare the
 * type, family name and both flags, so two separately built sources with the same settings are
 * equal.
 */
using System;
using System.Runtime.CompilerServices;
using System.Text;
using BitMiracle.Quaralix.Pdf;
using BitMiracle.Quaralix.Pdf.Layout;

internal sealed class FontSource : IEquatable<FontSource>
{
    /// <summary>
    /// Equals requires both sides to report the same value here; because the class is sealed, every
    /// instance returns typeof(FontSource).
    /// </summary>
    private Type EqualityContract
    {
        get
        {
            return typeof(FontSource);
        }
    }

    #region Constructors

    public FontSource(string familyName)
    {
        // Only the empty string is rejected; any other name is stored as given.
        if (familyName.Length == 0)
        {
            throw new ArgumentException("Family name must not be empty", "familyName");
        }

        this.familyName = familyName;
    }

    #endregion

    #region Public Properties

    public SystemFont Font
    {
        get
        {
            return new SystemFont(this);
        }
    }

    #endregion

    private readonly string familyName;

    /// <summary>
    /// Both flags start false and are set only on copies made by Bold or Italic.
    /// </summary>
    private bool bold;

    private bool italic;

    #region Public Methods

    public FontSource Bold()
    {
        FontSource copy = Clone();
        // Setting the flag on the clone leaves the receiver unchanged, so new
        // FontSource("Arial").Bold().Italic() produces a third object with both flags set.
        copy.bold = true;
        return copy;
    }

    public FontSource Italic()
    {
        FontSource copy = Clone();
        copy.italic = true;
        return copy;
    }

    public PdfFont CreateFont(PdfDocument document)
    {
        // Only the family name and the two flags vary between calls; the last two arguments are
        // always false.
        PdfFont font = document.AddFont(familyName, bold, italic, false, false);
        if (font != null)
        {
            return font;
        }

        // For family "Arial" with both flags set, the exception names "Arial Bold Italic".
        string fullName = familyName + (bold ? " Bold" : string.Empty) + (italic ? " Italic" : string.Empty);
        throw new UnsupportedFontException("Unable to load font '" + fullName + "'");
    }

    public override string ToString()
    {
        StringBuilder builder = new StringBuilder();
        builder.Append("SystemFontImpl");
        builder.Append(" { ");
        // PrintMembers always returns true, so a space always comes before the closing brace.
        if (PrintMembers(builder))
        {
            builder.Append(' ');
        }

        builder.Append('}');
        return builder.ToString();
    }

    private bool PrintMembers(StringBuilder builder)
    {
        RuntimeHelpers.EnsureSufficientExecutionStack();

        builder.Append("Public = ");
        builder.Append(Font);
        return true;
    }

    #endregion

    public static bool operator !=(FontSource left, FontSource right)
    {
        return !(left == right);
    }

    public static bool operator ==(FontSource left, FontSource right)
    {
        // The reference check makes two nulls equal; a null left with a non-null right gives false
        // without calling Equals.
        return ReferenceEquals(left, right) || (!ReferenceEquals(left, null) && left.Equals(right));
    }

    public override int GetHashCode()
    {
        // Hashes the same four values that Equals compares, so equal sources always produce equal
        // hash codes.
        return (((((global::System.Collections.Generic.EqualityComparer<global::System.Type>.Default.GetHashCode(
            EqualityContract) * -1521134295) + global::System.Collections.Generic.EqualityComparer<global::System.String>.Default
            .GetHashCode(familyName)) * -1521134295) +
            global::System.Collections.Generic.EqualityComparer<global::System.Boolean>.Default.GetHashCode(bold)) *
            -1521134295) + global::System.Collections.Generic.EqualityComparer<global::System.Boolean>.Default
            .GetHashCode(italic);
    }

    public override bool Equals(object obj)
    {
        return Equals(obj as FontSource);
    }

    public bool Equals(FontSource other)
    {
        return ReferenceEquals(this, other) ||
            (!ReferenceEquals(other, null) && EqualityContract == other.EqualityContract &&
            global::System.Collections.Generic.EqualityComparer<global::System.String>.Default.Equals(familyName, other.familyName) &&
            global::System.Collections.Generic.EqualityComparer<global::System.Boolean>.Default.Equals(bold, other.bold) &&
            global::System.Collections.Generic.EqualityComparer<global::System.Boolean>.Default.Equals(italic, other.italic));
    }

    public FontSource Clone()
    {
        return new FontSource(this);
    }

    private FontSource(FontSource other)
    {
        // The empty-name check is skipped here because the source object already passed it.
        familyName = other.familyName;
        bold = other.bold;
        italic = other.italic;
    }
}
