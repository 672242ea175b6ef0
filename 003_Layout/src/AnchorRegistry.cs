/*
 * Tracks, for each name, the range of pages it was marked on, plus a built-in "document" anchor
 * that grows with every AdvancePage call. AdvancePage sets the current page, Mark creates or
 * stretches a named anchor, and CaptureTotalPages copies the document anchor's page count into
 * TotalPages. Before that capture, an unknown name yields null results; afterwards it throws.
 */
using System.Collections.Generic;
using BitMiracle.Quaralix.Pdf.Layout;

class AnchorRegistry
{
    private readonly NamedAnchor documentAnchor;
    private readonly List<NamedAnchor> anchors = new List<NamedAnchor>();
    private int currentPage;
    private int? totalPages;

    public AnchorRegistry()
    {
        // Starts on page 1, so after advancing to page 4 its PageCount is 4.
        documentAnchor = new NamedAnchor("document", 1);
    }

    public bool HasTotalPages
    {
        get { return TotalPages.HasValue; }
    }

    public int CurrentPage
    {
        get { return currentPage; }
        private set { currentPage = value; }
    }

    public int? TotalPages
    {
        get { return totalPages; }
        private set { totalPages = value; }
    }

    public void AdvancePage(int pageRange)
    {
        CurrentPage = pageRange;
        Update(documentAnchor);
    }

    public void Mark(string type)
    {
        var item = Find(type);
        if (item == null)
        {
            item = new NamedAnchor(type, CurrentPage);
            anchors.Add(item);
        }

        // A newly created anchor already starts at CurrentPage, so the update matters only for an
        // anchor found again on a later page.
        Update(item);
    }

    public NamedAnchor GetAnchor(string type)
    {
        NamedAnchor item = Find(type);
        if (item == null && HasTotalPages)
            throw new LayoutException(Guard.FormatMissingAnchor(type));

        return item;
    }

    public int? GetFirstPage(string type)
    {
        return GetAnchor(type)?.FirstPage;
    }

    public int? GetLastPage(string type)
    {
        return GetAnchor(type)?.LastPage;
    }

    public int? GetPagesBefore(string type)
    {
        int currentPageRange = CurrentPage + 1;
        // Example: current page 5 and an anchor first marked on page 3 give 6 - 3 = 3; a missing
        // anchor before totals are known lifts the result to null.
        return currentPageRange - GetAnchor(type)?.FirstPage;
    }

    public int? GetPageCount(string type)
    {
        return GetAnchor(type)?.PageCount;
    }

    public void CaptureTotalPages()
    {
        TotalPages = documentAnchor.PageCount;
    }

    private NamedAnchor Find(string type)
    {
        return anchors.Find(item => item.Name == type);
    }

    private void Update(NamedAnchor item)
    {
        // Only moves LastPage forward, so calling it again on an earlier or the same page changes
        // nothing.
        if (item.LastPage < CurrentPage)
            item.LastPage = CurrentPage;
    }
}
