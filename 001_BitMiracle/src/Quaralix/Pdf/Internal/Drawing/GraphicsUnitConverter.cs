/*
 * Converts x and y lengths from a GraphicsUnit to pixels by multiplying each by a factor computed
 * from that axis's DPI. The unit and both DPI values are fixed at construction, and the static
 * table supplies the factor for each supported unit.
 */
using System.Collections.Generic;
using System.Drawing;

namespace BitMiracle.Quaralix.Pdf.Internal.Drawing
{
    internal class GraphicsUnitConverter
    {
        private delegate float ScaleFactorFunction(float dpi);
        #region Private static fields

        private static readonly Dictionary<GraphicsUnit, ScaleFactorFunction> ScaleFactors =
         new Dictionary<GraphicsUnit, ScaleFactorFunction>()
         {
             { GraphicsUnit.Document, (dpi) => dpi / 300 },
             { GraphicsUnit.Inch, (dpi) => dpi },
             { GraphicsUnit.Millimeter, (dpi) => dpi / 25.4f },
             { GraphicsUnit.Point, (dpi) => dpi / 72 },
         };
        #endregion

        private GraphicsUnit m_unit;
        private float m_dpiX;
        private float m_dpiY;

        public GraphicsUnitConverter(GraphicsUnit unit, float dpiX, float dpiY)
        {
            m_unit = unit;
            m_dpiX = dpiX;
            m_dpiY = dpiY;
        }

        public void UnitsToPixels(ref float xUnits, ref float yUnits)
        {
            ScaleFactorFunction f;
            // Units missing from the table, such as Pixel, leave both values unchanged. Example:
            // 36 points at 96 dpi becomes 36 * 96 / 72 = 48 pixels.
            if (ScaleFactors.TryGetValue(m_unit, out f))
            {
                xUnits = xUnits * f(m_dpiX);
                yUnits = yUnits * f(m_dpiY);
            }
        }
    }
}
