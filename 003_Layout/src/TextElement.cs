/// <summary>
/// A single text element.
/// </summary>
class TextElement
{
    private readonly string text;
    private readonly double width;
    /// <summary>
    /// Left edge of this element within its run, assigned after measuring; zero until the layout
    /// pass sets it.
    /// </summary>
    private double offset;

    /// <summary>
    /// Creates a new <see cref="TextElement"/> instance.
    /// </summary>
    /// <param name="text">Text for this element.</param>
    /// <param name="width">Element's width.</param>
    public TextElement(string text, double width)
    {
        // The element is immutable except for its offset, so one measured string keeps its width
        // for the whole run.
        this.text = text;
        this.width = width;
    }

    /// <summary>
    /// Text for this element.
    /// </summary>
    public string Text
    {
        get { return text; }
    }

    /// <summary>
    /// Element's width.
    /// </summary>
    public double Width
    {
        get { return width; }
    }

    /// <summary>
    /// Element's position.
    /// </summary>
    public double Offset
    {
        get { return offset; }
        set { offset = value; }
    }
}
