using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace BitMiracle.Quaralix.Pdf.Layout;

/// <summary>
/// Text styles used throughout a document.
/// </summary>
/// <seealso cref="Document.Typography(Typography)"/>
public sealed class Typography
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    [SuppressMessage("StyleCop.CSharp.MaintainabilityRules", "SA1401:Fields should be private", Justification = "Performance.")]
    [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1600:Elements should be documented", Justification = "Reviewed.")]
    internal readonly TypographyModel Typo;

    [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1600:Elements should be documented", Justification = "Reviewed.")]
    internal Typography(TypographyModel typography)
    {
        Typo = typography;
    }

    /// <summary>
    /// Gets or sets the style of all text in the document.
    /// </summary>
    /// <exception cref="System.ArgumentNullException">The value is <c>null</c>.</exception>
    public TextStyle Document
    {
        get { return Typo.DocumentStyle.LayoutStyle; }
        set
        {
            Guard.NotNull(value, nameof(value));
            Typo.DocumentStyle = value.State;
        }
    }

    /// <summary>
    /// Gets or sets the style of hyperlink text.
    /// </summary>
    /// <exception cref="System.ArgumentNullException">The value is <c>null</c>.</exception>
    public TextStyle Hyperlink
    {
        get { return Typo.bry.LayoutStyle; }
        set
        {
            Guard.NotNull(value, nameof(value));
            Typo.bry = value.State;
        }
    }
}
