/// <summary>
/// Gives its content a name that shows in the debug trace.
/// </summary>
internal sealed class NamedNode : LayoutComponentBase
{
    public NamedNode(DocumentContext context, string name, bool isElement)
        : base(context)
    {
        Name = name;
        IsElement = isElement;
    }

    public string Name { get; }

    /// <summary>
    /// True for names given through the public API, false for names the layout gives.
    /// </summary>
    public bool IsElement { get; }

    public override string ToString()
    {
        return Name;
    }
}
