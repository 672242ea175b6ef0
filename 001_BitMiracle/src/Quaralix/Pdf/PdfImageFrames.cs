using System;
using System.Collections;
using System.Collections.Generic;

using BitMiracle.Quaralix.Pdf.Internal.Images;

namespace BitMiracle.Quaralix.Pdf
{
    /// <summary>
    /// The frames of an image file opened in a document (the pages of a multi-page TIFF; one
    /// frame for the other formats). Each frame becomes an image of the document when it is
    /// first read.
    /// </summary>
    public sealed partial class PdfImageFrames : IEnumerable<PdfImage>
    {
        private readonly ImageFramesImpl m_frames;

        internal PdfImageFrames(ImageFramesImpl frames)
        {
            if (frames == null)
                throw new ArgumentNullException(nameof(frames));

            m_frames = frames;
        }

        /// <summary>
        /// The number of frames.
        /// </summary>
        public int Count
        {
            get { return m_frames.FrameCount; }
        }

        /// <summary>
        /// The image of the frame with the given index.
        /// </summary>
        public PdfImage this[int index]
        {
            get { return m_frames.GetFrameImage(index).Public; }
        }

        /// <summary>
        /// Returns the images of the frames in order.
        /// </summary>
        public IEnumerator<PdfImage> GetEnumerator()
        {
            for (int i = 0; i < Count; i++)
                yield return this[i];
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
