using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace BitMiracle.Quaralix.Pdf.Layout;

/// <summary>
/// A font installed in the system, found by its family name.
/// </summary>
/// <seealso cref="Document.TextStyleWithFont(SystemFont, FontEmbedMode?)"/>
public sealed class SystemFont
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    [SuppressMessage("StyleCop.CSharp.MaintainabilityRules", "SA1401:Fields should be private", Justification = "Performance.")]
    [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1600:Elements should be documented", Justification = "Reviewed.")]
    internal readonly FontSource Name;

    [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1600:Elements should be documented", Justification = "Reviewed.")]
    internal SystemFont(FontSource source)
    {
        Name = source;
    }

    /// <summary>
    /// Creates a regular font of the specified family.
    /// </summary>
    /// <param name="familyName">The font family name, for example "Arial".</param>
    /// <returns>A system font.</returns>
    /// <exception cref="System.ArgumentNullException"><paramref name="familyName"/> is <c>null</c>.</exception>
    /// <exception cref="System.ArgumentException"><paramref name="familyName"/> is empty.</exception>
    public static SystemFont Family(string familyName)
    {
        Guard.NotNull(familyName, nameof(familyName));
        return new FontSource(familyName).Font;
    }

    /// <summary>
    /// Returns the bold font of the same family.
    /// </summary>
    /// <returns>A system font.</returns>
    public SystemFont Bold()
    {
        return Name.Bold().Font;
    }

    /// <summary>
    /// Returns the italic font of the same family.
    /// </summary>
    /// <returns>A system font.</returns>
    public SystemFont Italic()
    {
        return Name.Italic().Font;
    }
}
