using System;
using System.IO;

using BitMiracle.Quaralix.Pdf.Internal.Images.Png;
using BitMiracle.Quaralix.Streams;

namespace BitMiracle.Quaralix.Pdf.Internal.Codecs
{
    /// <summary>
    /// Decompresses image data compressed with the PNG Predictor algorithm.
    /// </summary>
    internal sealed class PngPredictorDecoder
    {
        #region Private data
        /// <summary>
        /// The number of color components in each sample.
        /// </summary>
        private int m_componentCount;

        /// <summary>
        /// The number of bits used to represent each color component in a sample.
        /// Valid values are 1, 2, 4, 8, and 16.
        /// </summary>
        private int m_bitsPerComponent;

        /// <summary>
        /// The number of bytes per pixel data.
        /// </summary>
        private int m_bytesPerPixel;

        /// <summary>
        /// The width of the image from which the predictor was created in pixels.
        /// </summary>
        private int m_width;
        #endregion
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="PngPredictorDecoder"/> class.
        /// </summary>
        ///
        /// <param name="componentCount">
        /// The number of color components in each sample.
        /// </param>
        ///
        /// <param name="bitsPerComponent">
        /// The number of bits used to represent each color component in a sample.
        /// Valid values are 1, 2, 4, 8, and 16.
        /// </param>
        ///
        /// <param name="width">
        /// The width of the image from which the predictor was created in pixels.
        /// </param>
        public PngPredictorDecoder(int componentCount, int bitsPerComponent, int width)
            :
            this(
                componentCount, bitsPerComponent,
                PngUtils.CalculateBytesPerRow(componentCount, bitsPerComponent, 1), width)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PngPredictorDecoder"/> class.
        /// </summary>
        ///
        /// <param name="componentCount">
        /// The number of color components in each sample.
        /// </param>
        ///
        /// <param name="bitsPerComponent">
        /// The number of bits used to represent each color component in a sample.
        /// Valid values are 1, 2, 4, 8, and 16.
        /// </param>
        ///
        /// <param name="bytesPerPixel">
        /// The number of bytes of data per pixel.
        /// </param>
        ///
        /// <param name="width">
        /// The width of the image from which the predictor was created in pixels.
        /// </param>
        public PngPredictorDecoder(int componentCount, int bitsPerComponent, int bytesPerPixel, int width)
        {
            // bytesPerPixel is stored apart from the component count and bit depth because the
            // Sub, Average and Paeth filters step back by whole bytes; the first constructor
            // passes the byte length of a one-pixel row for it.
            m_componentCount = componentCount;
            m_bitsPerComponent = bitsPerComponent;
            m_bytesPerPixel = bytesPerPixel;
            m_width = width;
        }
        #endregion
        #region Public properties
        /// <summary>
        /// Gets the number of bits used to represent each color component in a sample.
        /// </summary>
        ///
        /// <value>
        /// Valid values are 1, 2, 4, 8, and 16.
        /// </value>
        public int BitsPerComponent
        {
            get { return m_bitsPerComponent; }
        }

        /// <summary>
        /// Gets the number of color components in each sample.
        /// </summary>
        ///
        /// <value>
        /// For example if the color space is RGB, a value of 3 is required.
        /// </value>
        public int ComponentCount
        {
            get { return m_componentCount; }
        }
        #endregion
        #region Public properties
        /// <summary>
        /// Gets the width of the image from which the predictor was created in pixels.
        /// </summary>
        ///
        /// <value>
        /// The image width in pixels.
        /// </value>
        public int Width
        {
            get { return m_width; }
        }
        #endregion
        #region Public methods
        /// <summary>
        /// Creates the byte array used for row data based on the number of color components and the number of
        /// bits per component.
        /// </summary>
        ///
        /// <param name="width">
        /// The image width in pixels.
        /// </param>
        ///
        /// <returns>
        /// The created row.
        /// </returns>
        public byte[] CreateRow(int width)
        {
            int len = PngUtils.CalculateBytesPerRow(ComponentCount, BitsPerComponent, width);
            return new byte[len];
        }

        /// <summary>
        /// Reads the row of encoded data from the specified data stream and decodes it using the previous row.
        /// </summary>
        ///
        /// <param name="imageStream">
        /// The data stream of image bits.
        /// </param>
        ///
        /// <param name="previousRow">
        /// The previous row.
        /// </param>
        ///
        /// <returns>
        /// The row.
        /// </returns>
        public byte[] ReadDecodeRow(Stream imageStream, byte[] previousRow)
        {
            // The new row takes its length from previousRow, so the caller must pass a row as long
            // as the encoded data, for example one made by CreateRow; for the first row that is a
            // zero-filled array, which turns Up into None and Average into a half-weight Sub.
            byte[] currentRow = new byte[previousRow.Length];
            // The filter-type byte comes before the row data in the stream and is read first;
            // reading it after the data would shift every following row by one byte.
            PngPredictorFilter retval = readRowOfData(imageStream, currentRow);
            applyFilter(currentRow, previousRow, retval, m_bytesPerPixel);

            return currentRow;
        }
        #endregion
        #region Private methods
        /// <summary>
        /// Reads the row of encoded data from the specified data <paramref name="imageStream"/> into
        /// current row and returns the <see cref="PngPredictorFilter"/>.
        /// </summary>
        ///
        /// <param name="imageStream">
        /// The data stream of image bits.
        /// </param>
        ///
        /// <param name="currentRow">
        /// The current row being read from the <paramref name="imageStream"/>;
        /// </param>
        ///
        /// <returns>
        /// The filter type of the read row.
        /// </returns>
        private static PngPredictorFilter readRowOfData(Stream imageStream, byte[] currentRow)
        {
            // At end of stream ReadByte returns -1, which is no defined filter value, so
            // applyFilter throws for it.
            PngPredictorFilter retval = (PngPredictorFilter)imageStream.ReadByte();
            // If the stream ends before the row is full, the tail of the row stays zero and it is
            // still decoded.
            imageStream.ReadFully(currentRow);

            return retval;
        }

        /// <summary>
        /// Determines how to apply the filter as per the passed <paramref name="filter"/> to the row.
        /// </summary>
        ///
        /// <param name="currentRow">
        /// The row containing new data that must be updated.
        /// </param>
        ///
        /// <param name="previousRow">
        /// The the row containing previous data.
        /// </param>
        ///
        /// <param name="filter">
        /// Contains the name predictor to use when adding filter.
        /// </param>
        ///
        /// <param name="bytesPerPixel">
        /// The number of bytes per pixel data.
        /// </param>
        private static void applyFilter(byte[] currentRow, byte[] previousRow, PngPredictorFilter filter, int bytesPerPixel)
        {
            switch (filter)
            {
                case PngPredictorFilter.None:
                    break;
                case PngPredictorFilter.Sub:
                    applySubFilter(currentRow, bytesPerPixel);
                    break;
                case PngPredictorFilter.Up:
                    applyUpFilter(currentRow, previousRow);
                    break;
                case PngPredictorFilter.Average:
                    applyAverageFilter(currentRow, previousRow, bytesPerPixel);
                    break;
                case PngPredictorFilter.Paeth:
                    applyPaethFilter(currentRow, previousRow, bytesPerPixel);
                    break;
                default:
                    // Any filter-type byte outside None, Sub, Up, Average and Paeth means the data
                    // cannot be decoded, so the whole row is rejected.
                    throw new UnsupportedImageException("PNG image data is invalid.");
            }
        }

        #region Private methods
        /// <summary>
        /// Adds PNG Sub filter on the current row of supplied byte data.
        /// </summary>
        ///
        /// <param name="currentRow">
        /// The row containing new data that must be updated.
        /// </param>
        ///
        /// <param name="bytesPerPixel">
        /// The number of bytes per pixel data.
        /// </param>
        private static void applySubFilter(byte[] currentRow, int bytesPerPixel)
        {
            // The first bytesPerPixel bytes have no left neighbour, which counts as zero, so they
            // stay as read. The loop runs left to right because each byte adds the already decoded
            // byte one pixel before it.
            for (int index = bytesPerPixel; index < currentRow.Length; index++)
            {
                // Masking with 0xff keeps the sum as an unsigned int, and the cast to byte wraps
                // it modulo 256; for example 200 + 100 stores 44.
                int currentByte = currentRow[index] & 0xff;
                currentByte += currentRow[index - bytesPerPixel] & 0xff;
                currentRow[index] = (byte)currentByte;
            }
        }

        /// <summary>
        /// Adds PNG Up filter to the current byte array.
        /// </summary>
        ///
        /// <param name="currentRow">
        /// The row containing new data that must be updated.
        /// </param>
        ///
        /// <param name="previousRow">
        /// The the row containing previous data.
        /// </param>
        private static void applyUpFilter(byte[] currentRow, byte[] previousRow)
        {
            for (int index = 0; index < currentRow.Length; index++)
            {
                int b = currentRow[index] & 0xff;
                int c = previousRow[index] & 0xff;
                currentRow[index] = (byte)(b + c);
            }
        }

        /// <summary>
        /// Adds PNG Average filter to the current byte array.
        /// </summary>
        ///
        /// <param name="currentRow">
        /// The row containing new data that must be updated.
        /// </param>
        ///
        /// <param name="previousRow">
        /// The the row containing previous data.
        /// </param>
        ///
        /// <param name="bytesPerPixel">
        /// The number of bytes per pixel data.
        /// </param>
        private static void applyAverageFilter(byte[] currentRow, byte[] previousRow, int bytesPerPixel)
        {
            // With no left neighbour the prediction is just half of the byte above, for example c
            // = 9 gives 4, since integer division rounds down.
            for (int index = 0; index < bytesPerPixel; index++)
            {
                int b = currentRow[index] & 0xff;
                int c = previousRow[index] & 0xff;
                currentRow[index] = (byte)(b + (c / 2));
            }

            for (int index = bytesPerPixel; index < currentRow.Length; index++)
            {
                int b = currentRow[index] & 0xff;
                int a = currentRow[index - bytesPerPixel] & 0xff;
                int c = previousRow[index] & 0xff;
                // The sum a + c can reach 510 and is halved before the cast, so it must be added
                // in int; summing in byte would lose the carry.
                currentRow[index] = (byte)(b + ((a + c) / 2));
            }
        }

        /// <summary>
        /// Adds PNG Paeth filter to the current byte array.
        /// </summary>
        ///
        /// <param name="currentRow">
        /// The row containing new data that must be updated.
        /// </param>
        ///
        /// <param name="previousRow">
        /// The the row containing previous data.
        /// </param>
        ///
        /// <param name="bytesPerPixel">
        /// The number of bytes per pixel data.
        /// </param>
        private static void applyPaethFilter(byte[] currentRow, byte[] previousRow, int bytesPerPixel)
        {
            // For the first pixel the left and upper-left neighbours are zero, so the Paeth
            // predictor reduces to the byte above.
            for (int index = 0; index < bytesPerPixel; index++)
            {
                int b = currentRow[index] & 0xff;
                int c = previousRow[index] & 0xff;
                currentRow[index] = (byte)(b + c);
            }

            for (int index = bytesPerPixel; index < currentRow.Length; index++)
            {
                // Here a is the stored filtered byte and b, c and d are the left, above and
                // upper-left neighbours, which calcPaethPredictor receives in its own a, b, c
                // order.
                int a = currentRow[index] & 0xff;
                int b = currentRow[index - bytesPerPixel] & 0xff;
                int c = previousRow[index] & 0xff;
                int d = previousRow[index - bytesPerPixel] & 0xff;
                currentRow[index] = (byte)(a + calcPaethPredictor(b, c, d));
            }
        }

        /// <summary>
        /// Calculates predictor for Paeth filter.
        /// </summary>
        ///
        /// <param name="a">
        /// First coefficient.
        /// </param>
        ///
        /// <param name="b">
        /// Second coefficient.
        /// </param>
        ///
        /// <param name="c">
        /// Third coefficient..
        /// </param>
        ///
        /// <returns>
        /// Returns predictor value.
        /// </returns>
        private static int calcPaethPredictor(int a, int b, int c)
        {
            // The estimate p = left + above - upperLeft can fall outside 0 to 255, for example 10
            // + 250 - 5 = 255 or 0 + 0 - 9 = -9. Only distances to it are compared, and ties go to
            // left, then above, then upper-left; changing that order changes the decoded pixels.
            int p = a + b - c;
            int pa = Math.Abs(p - a);
            int pb = Math.Abs(p - b);
            int pc = Math.Abs(p - c);

            if ((pa <= pb) && (pa <= pc))
                return a;
            else if (pb <= pc)
                return b;
            else
                return c;
        }
        #endregion
        #endregion
    }
}
