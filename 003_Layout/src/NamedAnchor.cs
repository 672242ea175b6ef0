/// <summary>
/// Page range for the specified layout element.
/// </summary>
class NamedAnchor
{
    private readonly string name;
    /// <summary>
    /// Fixed at creation; only the last page moves forward as layout proceeds.
    /// </summary>
    private readonly int firstPage; // first page range
    private int lastPage; // last page range

    /// <summary>
    /// Initializes a new <see cref="NamedAnchor"/> instance.
    /// </summary>
    /// <param name="type">Reserved name of the element.</param>
    /// <param name="startPageRange">Start page range.</param>
    public NamedAnchor(string type, int startPageRange)
    {
        name = type;
        firstPage = startPageRange;
        // A new anchor covers one page until it is updated.
        LastPage = startPageRange;
    }

    /// <summary>
    /// Gets reserved name of this layout element.
    /// </summary>
    public string Name
    {
        get { return name; }
    }

    /// <summary>
    /// Gets index of the starting page range.
    /// </summary>
    public int FirstPage
    {
        get { return firstPage; }
    }

    /// <summary>
    /// Gets or sets index of the ending page range.
    /// </summary>
    public int LastPage
    {
        get { return lastPage; }
        set { lastPage = value; }
    }

    /// <summary>
    /// Gets number of involved page ranges.
    /// </summary>
    public int PageCount
    {
        // Inclusive range: pages 3 through 5 give 5 - 3 + 1 = 3.
        get { return (LastPage - FirstPage) + 1; }
    }
}
