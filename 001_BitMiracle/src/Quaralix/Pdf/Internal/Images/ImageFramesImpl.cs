using System;
using System.Collections.Generic;
using System.IO;

using BitMiracle.Quaralix.Pdf.Internal.Objects;

using BitMiracle.Quaralix.Pdf.Internal.Images.Jpeg;
using BitMiracle.Quaralix.Pdf.Internal.Images.Jpeg2000;
using BitMiracle.Quaralix.Pdf.Internal.Images.TiffRelated;
using BitMiracle.Quaralix.Pdf.Internal.Images.Png;

namespace BitMiracle.Quaralix.Pdf.Internal.Images
{
    /// <summary>
    /// The base of the image file readers (PNG, JPEG, JPEG 2000, TIFF), which turn the frames of
    /// an image file into images of a document.
    /// </summary>
    internal abstract partial class ImageFramesImpl
    {
        protected readonly IDocument m_document;

        /// <summary>
        /// The image file, a stream of the document; a reader may hand it on to an image as its
        /// encoded data.
        /// </summary>
        protected Stream m_stream;

        private readonly List<ImageFrame> m_frames = new List<ImageFrame>();
        private readonly Dictionary<int, ImageImpl> m_loaded = new Dictionary<int, ImageImpl>();
        private ImageFrame m_activeFrame;

        protected ImageFramesImpl(IDocument document)
        {
            m_document = document;
        }

        /// <summary>
        /// The frame being loaded by <see cref="LoadFrame"/>.
        /// </summary>
        public ImageFrame ActiveFrame
        {
            get { return m_activeFrame; }
        }

        /// <summary>
        /// The number of frames: those the reader lists, and one for a reader that lists none.
        /// </summary>
        public int FrameCount
        {
            get { return Math.Max(1, m_frames.Count); }
        }

        protected List<ImageFrame> Frames
        {
            get { return m_frames; }
        }

        /// <summary>
        /// Reads the frame into the image of <see cref="ActiveFrame"/>.
        /// </summary>
        public abstract void LoadFrame(int index);

        /// <summary>
        /// Lists the frames of the file in <see cref="Frames"/>.
        /// </summary>
        protected abstract void constructFrames();

        /// <summary>
        /// Reads an image file with the reader its first bytes call for (PNG, JPEG, TIFF, JPEG
        /// 2000, or else the system's decoder for BMP and GIF). The data is copied, so the caller
        /// keeps its stream.
        /// </summary>
        public static ImageFramesImpl Open(IDocument document, Stream stream)
        {
            if (stream == null)
                throw new ArgumentNullException("stream");

            Stream data = document.CreateStream(stream);
            byte[] marker = new byte[8];
            data.Position = 0;
            int read = data.Read(marker, 0, marker.Length);
            data.Position = 0;
            if (read < 2)
                throw new UnsupportedImageException("Unsupported or invalid image.");

            ImageFramesImpl frames;
            if (PngImage.ProbeFileMarker(marker))
                frames = new PngImage(document);
            else if (JpegImage.ProbeFileMarker(marker))
                frames = new JpegImage(document);
            else if (TiffImage.ProbeFileMarker(marker))
                frames = new TiffImage(document);
            else if (Jpeg2000Image.ProbeFileMarker(data))
                frames = new Jpeg2000Image(document);
            else
                frames = new BitmapImage(document);

            data.Position = 0;
            frames.m_stream = data;
            frames.constructFrames();
            return frames;
        }

        /// <summary>
        /// The image of the frame, loaded on first use and made an object of the document.
        /// </summary>
        public ImageImpl GetFrameImage(int index)
        {
            if (index < 0 || index >= FrameCount)
                throw new ArgumentOutOfRangeException("index");

            ImageImpl image;
            if (m_loaded.TryGetValue(index, out image))
                return image;

            image = new ImageImpl(m_document);
            m_activeFrame = index < m_frames.Count ? m_frames[index] : new ImageFrame();
            m_activeFrame.Image = image;
            m_stream.Position = 0;
            LoadFrame(index);

            image.Register();
            m_loaded[index] = image;
            return image;
        }

        /// <summary>
        /// A soft mask of the alpha values, or a stencil mask whose set bits are the fully
        /// transparent pixels.
        /// </summary>
        protected ImageImpl createAlphaMask(int width, int height, byte[] alpha, bool stencil)
        {
            ImageImpl mask = new ImageImpl(m_document);
            mask.Register();
            mask.Width = width;
            mask.Height = height;
            byte[] samples = alpha;
            if (stencil)
            {
                int rowLength = (width + 7) / 8;
                samples = new byte[rowLength * height];
                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        if (alpha[y * width + x] == 0)
                            samples[y * rowLength + (x >> 3)] |= (byte)(0x80 >> (x & 7));
                    }
                }

                mask.ConvertToMask();
            }
            else
            {
                mask.BitsPerComponent = 8;
                mask.ColorSpace = PdfNameImpl.CreateFromName("DeviceGray");
            }

            mask.DictionaryStream.SetStream(m_document, ImageCodecs.EncodeFlate(m_document, samples), Filter.FlateDecode);
            return mask;
        }
    }

    /// <summary>
    /// One frame of an image file and the image it is read into.
    /// </summary>
    internal partial class ImageFrame
    {
        public ImageImpl Image;
    }
}
