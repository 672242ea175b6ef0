/*
 * Wraps the container in an aspect-ratio node chosen by the content mode and puts an ImageElement
 * inside it. The image is then stretched over whatever size that node gives it.
 */
using BitMiracle.Quaralix.Pdf;
using BitMiracle.Quaralix.Pdf.Layout;

static class ImageOps
{
    public static void AddImage(this ILayoutContainer self, PdfImage image, ImageContentMode mode)
    {
        ILayoutContainer target = self;
        // Width over height: 800 by 600 gives about 1.33. Modes not listed below add no wrapper,
        // and the image fills the container's own space.
        double ratio = (double)image.Width / image.Height;
        switch (mode)
        {
            case ImageContentMode.FitWidth:
                target = self.WithAspectRatio(ratio, AspectRatioMode.FitWidth);
                break;
            case ImageContentMode.FitHeight:
                target = self.WithAspectRatio(ratio, AspectRatioMode.FitHeight);
                break;
            case ImageContentMode.FitArea:
                target = self.WithAspectRatio(ratio, AspectRatioMode.FitArea);
                break;
        }

        target.AttachChild(new ImageElement(self.Context, image));
    }
}
