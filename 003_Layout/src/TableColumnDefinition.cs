/// <summary>
/// A table column: a constant width, or a share of the width the constant columns leave.
/// </summary>
internal sealed class TableColumnDefinition
{
    public TableColumnDefinition(double constantWidth, double relativeWidth)
    {
        ConstantWidth = constantWidth;
        RelativeWidth = relativeWidth;
    }

    public double ConstantWidth { get; }

    public double RelativeWidth { get; }
}
