using System.Drawing;
using System.Drawing.Drawing2D;

/// <summary>
/// Holds a snapshot of the Graphics settings that can be restored together as a group.
/// </summary>
internal class GraphicsStateSnapshot
{
    #region Fields

    private readonly SmoothingMode smoothingMode;

    private readonly PixelOffsetMode pixelOffsetMode;

    private readonly GraphicsUnit pageUnit;

    private readonly Matrix transform;

    #endregion

    #region Constructors

    //! \brief This constructor fills all the properties by its arguments.
    public GraphicsStateSnapshot(SmoothingMode smoothingMode, PixelOffsetMode pixelOffsetMode, GraphicsUnit pageUnit, Matrix transform)
    {
        this.smoothingMode = smoothingMode;
        this.pixelOffsetMode = pixelOffsetMode;
        this.pageUnit = pageUnit;
        // The matrix reference is stored as given, so whoever passes it in decides when it gets
        // disposed.
        this.transform = transform;
    }

    #endregion

    #region Properties

    //! \brief Specifies the smoothing mode of the <c>GdiCanvas</c>.
    public SmoothingMode SmoothingMode => this.smoothingMode;

    //! \brief Specifies how pixels are offset during rendering of the <c>GdiCanvas</c>.
    public PixelOffsetMode PixelOffsetMode => this.pixelOffsetMode;

    public GraphicsUnit PageUnit => this.pageUnit;

    public Matrix Transform => this.transform;

    #endregion
}
