using BitMiracle.Quaralix.Pdf.Internal.Images;
using BitMiracle.Quaralix.Pdf.Internal.PageOperations;

namespace BitMiracle.Quaralix.Pdf.Internal
{
    /// <summary>
    /// The device the content painter draws on. The painter keeps the graphics state itself
    /// (PageOperationContext.State) and tells the device where q and Q fall, so a device that
    /// keeps its own state can follow. The essential state is the part a device needs to draw
    /// (transform, clip), the full state adds everything else it keeps.
    /// </summary>
    internal partial interface IDrawOutput
    {
        void SaveGraphicsState();
        void RestoreGraphicsState();
        void SaveEssentialState();
        void RestoreEssentialState();

        /// <summary>
        /// An image (XObject or inline) painted into the unit square of context.State.Ctm.
        /// </summary>
        void DrawImage(ImageImpl image, PageOperationContext context);
    }
}
