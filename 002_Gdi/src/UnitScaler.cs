/*
 * Converts a coordinate pair from a page unit to pixels by multiplying each axis by a factor
 * computed from that axis's dpi; units missing from the table leave values unchanged.
 */
using System.Collections.Generic;
using System.Drawing;

/// <summary>
/// Utility class to convert X and Y values into other units.
/// </summary>
internal class UnitScaler
{
    /// <summary>
    /// Each entry turns dpi into pixels per unit: Point gives dpi/72, so 10 points at 96 dpi become
    /// about 13.3 pixels.
    /// </summary>
    private static readonly Dictionary<GraphicsUnit, ScaleFunc> pageUnitsDictionary = new()
    {
        { GraphicsUnit.Document, i => i / 300f },
        { GraphicsUnit.Inch, i => i },
        { GraphicsUnit.Millimeter, i => i / 25.4f },
        { GraphicsUnit.Point, i => i / 72f }
    };

    private readonly GraphicsUnit pageUnit;
    private readonly float dpiX;
    private readonly float dpiY;

    public UnitScaler(GraphicsUnit pageUnit, float dpiX, float dpiY)
    {
        this.pageUnit = pageUnit;
        this.dpiX = dpiX;
        this.dpiY = dpiY;
    }

    private delegate float ScaleFunc(float value);

    public void ConvertToPixels(ref float x, ref float y)
    {
        if (pageUnitsDictionary.TryGetValue(pageUnit, out ScaleFunc? value))
        {
            x *= value(dpiX);
            y *= value(dpiY);
        }
    }
}
