using System;

/// <summary>
/// Argument checks and messages shared by the layout code.
/// </summary>
internal static class Guard
{
    /// <summary>
    /// Throws <see cref="ArgumentNullException"/> when the value is null.
    /// </summary>
    public static void NotNull(object value, string name)
    {
        if (value == null)
            throw new ArgumentNullException(name);
    }

    /// <summary>
    /// The message for a section name that no section in the document has.
    /// </summary>
    public static string FormatMissingAnchor(string name)
    {
        return "The section '" + name + "' is not found. Use LayoutContainer.Section to create a section with this name.";
    }
}
