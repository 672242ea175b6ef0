/*
 * Gathers a table's definition in three sections (header, body and footer) that share one column
 * list. Header and footer cells are added through cell containers, and body cells one at a time by
 * AddRow. Build checks and places every section, then attaches them to the header, content and
 * footer slots of a new container.
 */
using BitMiracle.Quaralix.Pdf;
using BitMiracle.Quaralix.Pdf.Layout;
using System;

internal partial class TableModel
{
    private readonly DocumentContext context;
    private readonly TableSection header;
    private readonly TableSection body;
    private readonly TableSection footer;
    /// <summary>
    /// Created on the first read of Table.
    /// </summary>
    private readonly LazyValue<BitMiracle.Quaralix.Pdf.Layout.Table> table;
    internal TableModel(DocumentContext context)
    {
        this.header = new TableSection();
        this.body = new TableSection();
        this.footer = new TableSection();
        this.context = context;
        this.table = new LazyValue<BitMiracle.Quaralix.Pdf.Layout.Table>(new ValueFactory.Create<BitMiracle.Quaralix.Pdf.Layout.Table>(this.CreateTable));
    }

    public BitMiracle.Quaralix.Pdf.Layout.Table Table
    {
        get
        {
            return this.table.Value;
        }
    }

    /// <summary>
    /// The same Columns object goes to all three sections, so a later call replaces the columns of
    /// every section.
    /// </summary>
    public void DefineColumns(System.Action<BitMiracle.Quaralix.Pdf.Layout.TableColumnContainer> handler)
    {
        BitMiracle.Quaralix.Pdf.Layout.TableColumnContainer columns = new BitMiracle.Quaralix.Pdf.Layout.TableColumnContainer();
        handler(columns);
        this.header.Columns = columns.Columns;
        this.body.Columns = columns.Columns;
        this.footer.Columns = columns.Columns;
    }

    public void EnableBodyRepeat()
    {
        this.body.Repeat = true;
    }

    public void ConfigureHeader(System.Action<BitMiracle.Quaralix.Pdf.Layout.TableCellContainer> handler)
    {
        Guard.NotNull(handler, "handler");
        // The container writes into header.Cells directly, so cells appear in the order the
        // handler adds them.
        BitMiracle.Quaralix.Pdf.Layout.TableCellContainer cells = new BitMiracle.Quaralix.Pdf.Layout.TableCellContainer(this.context, this.header.Cells);
        handler(cells);
    }

    public void ConfigureFooter(System.Action<BitMiracle.Quaralix.Pdf.Layout.TableCellContainer> handler)
    {
        Guard.NotNull(handler, "handler");
        BitMiracle.Quaralix.Pdf.Layout.TableCellContainer cells = new BitMiracle.Quaralix.Pdf.Layout.TableCellContainer(this.context, this.footer.Cells);
        handler(cells);
    }

    /// <summary>
    /// Adds exactly one TableCell to the body after the optional handler has configured it, and
    /// returns it for further content.
    /// </summary>
    public ILayoutContainer AddRow(System.Action<TableCell> handler = null)
    {
        TableCell cell = new TableCell(this.context);
        if (handler != null)
        {
            handler(cell);
        }
        this.body.Cells.Add(cell);
        return cell;
    }
    private BitMiracle.Quaralix.Pdf.Layout.Table CreateTable()
    {
        return new BitMiracle.Quaralix.Pdf.Layout.Table(this);
    }

    internal LayoutNode Build()
    {
        ContainerNode container = new ContainerNode(this.context);
        // All three sections are checked before the container is configured, so an invalid section
        // throws before anything is attached.
        ValidateSection(this.header);
        ValidateSection(this.body);
        ValidateSection(this.footer);
        ScopedExtensions.Configure(container, new System.Action<ColumnSettings>(this.ConfigureSections));
        return container;
    }

    private static void ValidateSection(TableSection section)
    {
        if (section.Columns.Count == 0)
            throw new BitMiracle.Quaralix.Pdf.Layout.LayoutException("Table should have at least one column. Please call the 'Columns' method to define columns.");
        // Placement runs before validation, which checks the positions placement assigned. A
        // section without columns fails earlier, even one with no cells.
        CellPlacer.PlaceCells(section);
        CellValidator.Validate(section);
    }
    private void ConfigureSections(ColumnSettings settings)
    {
        LayoutExtensions.AttachChild(settings.Header(), this.header);
        LayoutExtensions.AttachChild(settings.Content(), this.body);
        LayoutExtensions.AttachChild(settings.Footer(), this.footer);
    }
}
