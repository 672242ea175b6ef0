/// <summary>
/// Ordered collection of text elements.
/// </summary>
class TextRun
{
    private readonly TextElement[] items;
    private readonly bool isForward;

    /// <summary>
    /// Creates new <see cref="TextRun"/> instance.
    /// </summary>
    /// <param name="isLeftToRight"><b>True</b> if items are ordered from left to right.</param>
    /// <param name="items">Array with items.</param>
    public TextRun(bool isLeftToRight, TextElement[] items)
    {
        isForward = isLeftToRight;
        this.items = items;
    }

    /// <summary>
    /// Total number of items in this collection.
    /// </summary>
    public int Count
    {
        get { return items.Length; }
    }

    /// <summary>
    /// <b>True</b> if items in this collection are ordered from left to right.
    /// </summary>
    public bool IsForward
    {
        get { return isForward; }
    }

    /// <summary>
    /// Gets the element at the specified index.
    /// </summary>
    /// <param name="index">Element's index.</param>
    /// <returns>Element at the specified index.</returns>
    public TextElement this[int index]
    {
        get
        { 
            // Logical index maps straight onto storage for forward runs and from the end for
            // reversed runs, so callers always walk in reading order.
            if (IsForward)
                return items[index];

            return items[items.Length - 1 - index];
        }
    }

    /// <summary>
    /// Finds the last element that fits given width.
    /// </summary>
    /// <param name="start">Line's start index.</param>
    /// <param name="width">Line's width.</param>
    /// <returns>Index of the last element that fits given width.</returns>
    public int IndexAtOffset(int start, double width)
    {
        // Returns start - 1 when even the first element does not fit, so callers must handle an
        // index below start. Start must be a valid index.
        int i = start;
        if (IsForward)
        {
            // Shifts the limit by the start offset so the comparison measures width from the line
            // start, not from zero.
            width += items[start].Offset;
            for (; i < items.Length; ++i)
            {
                TextElement item = items[i];
                // The small tolerance keeps rounding error from pushing out an element that fits
                // exactly.
                if (item.Offset + item.Width > (width + 0.001 /* epsilon */))
                    break;
            }
        }
        else
        {
            // Reversed runs measure leftward from the right edge of the start element, using
            // logical indexing throughout.
            double rightEdge = this[start].Offset + this[start].Width;
            for (; i < items.Length; ++i)
            {
                if (rightEdge - this[i].Offset > (width + 0.001 /* epsilon */))
                    break;
            }
        }

        return i - 1;
    }

    /// <summary>
    /// Returns the width of a substring.
    /// </summary>
    /// <param name="start">Start position.</param>
    /// <param name="end">Substring's end index.</param>
    /// <returns>Substring's width.</returns>
    public double MeasureSpan(int start, int end)
    {
        // An empty run has width zero; otherwise start and end must be valid logical indexes.
        if (items.Length == 0)
            return 0;

        TextElement firstItem = this[start];
        TextElement lastItem = this[end];
        if (IsForward)
            return lastItem.Offset - firstItem.Offset + lastItem.Width;

        return firstItem.Offset - lastItem.Offset + firstItem.Width;
    }
}
