// Stand-in for the TIFF library's Tiff class (namespace BitMiracle.LibTiff.Classic): opening a TIFF
// over a TiffStream, directories, and scanline, strip, tile and RGBA reading and writing. Each call
// hands on to Debian's libtiff6: TIFFClientOpenExt with managed read/write/seek/close/size
// procedures over the TiffStream (a file opened for reading is mapped as a copy of the whole
// stream), and per-handle error and warning handlers that pass libtiff's
// formatted messages to the TiffErrorHandler given to ClientOpen. An exception thrown by that
// handler (or by the stream) is kept while libtiff unwinds and rethrown when the call returns.
using System;
using System.IO;
using System.Runtime.InteropServices;

using BitMiracle.LibTiff.Classic.Internal;

namespace BitMiracle.LibTiff.Classic
{
    public partial class Tiff : IDisposable
    {
        private static readonly LibTiffNative.ReadWriteProc ReadCallback = readProc;
        private static readonly LibTiffNative.ReadWriteProc WriteCallback = writeProc;
        private static readonly LibTiffNative.SeekProc SeekCallback = seekProc;
        private static readonly LibTiffNative.CloseProc CloseCallback = closeProc;
        private static readonly LibTiffNative.SizeProc SizeCallback = sizeProc;
        private static readonly LibTiffNative.MapProc MapCallback = mapProc;
        private static readonly LibTiffNative.UnmapProc UnmapCallback = unmapProc;
        private static readonly LibTiffNative.ErrorHandlerExtR ErrorCallback = errorProc;
        private static readonly LibTiffNative.ErrorHandlerExtR WarningCallback = warningProc;

        private IntPtr m_handle;
        private GCHandle m_self;
        private string m_name;
        private object m_clientData;
        private TiffStream m_stream;
        private TiffErrorHandler m_errorHandler;
        private Exception m_pendingException;
        private byte[] m_ioBuffer = new byte[0];

        /// <summary>
        /// When set, StripSize and ReadEncodedStrip give 8-bit RGB from libtiff's RGBA strip reader
        /// instead of the strip's decoded samples, which are what LibTiff.Net returns. Each pixel
        /// takes three bytes, and rows come top first. For example, width 10 with 16 rows per strip
        /// gives a strip size of 10 * 3 * 16 = 480, and a last strip with only 5 rows left yields
        /// 150 bytes.
        /// </summary>
        internal bool m_rgbStripOutput;

        private Tiff()
        {
        }

        /// <summary>
        /// Opens a TIFF over <paramref name="stream"/> in <paramref name="mode"/> ("r", "w", "a", with
        /// libtiff's modifiers). Returns null when libtiff can't open it.
        /// </summary>
        public static Tiff ClientOpen(string name, string mode, object clientData, TiffStream stream, TiffErrorHandler errorHandler)
        {
            Tiff tif = new Tiff();
            tif.m_name = name;
            tif.m_clientData = clientData;
            tif.m_stream = stream;
            tif.m_errorHandler = errorHandler ?? new TiffErrorHandler();
            tif.m_self = GCHandle.Alloc(tif);

            IntPtr self = GCHandle.ToIntPtr(tif.m_self);
            IntPtr options = LibTiffNative.TIFFOpenOptionsAlloc();
            try
            {
                LibTiffNative.TIFFOpenOptionsSetErrorHandlerExtR(options, ErrorCallback, self);
                LibTiffNative.TIFFOpenOptionsSetWarningHandlerExtR(options, WarningCallback, self);
                tif.m_handle = LibTiffNative.TIFFClientOpenExt(name, mode, self, ReadCallback, WriteCallback,
                    SeekCallback, CloseCallback, SizeCallback, MapCallback, UnmapCallback, options);
            }
            finally
            {
                LibTiffNative.TIFFOpenOptionsFree(options);
            }

            if (tif.m_handle == IntPtr.Zero)
            {
                tif.m_self.Free();
                tif.throwPending();
                return null;
            }

            tif.throwPending();
            return tif;
        }

        /// <summary>
        /// Gives the native libtiff's version text, whereas LibTiff.Net's GetVersion describes the
        /// managed library itself.
        /// </summary>
        public static string GetVersion()
        {
            return Marshal.PtrToStringAnsi(LibTiffNative.TIFFGetVersion());
        }

        /// <summary>
        /// Reports an error that belongs to no open Tiff, on the standard error stream.
        /// </summary>
        public static void Error(string module, string fmt, params object[] ap)
        {
            // Always writes through a new default handler to standard error, unlike LibTiff.Net,
            // where this goes through the library-wide handler set with SetErrorHandler.
            new TiffErrorHandler().ErrorHandler(null, module, fmt, ap);
        }

        public string FileName()
        {
            return m_name;
        }

        /// <summary>
        /// The codec of the current directory where the callers need one: an
        /// <see cref="OJpegCodec"/> for old-style JPEG data, otherwise null.
        /// </summary>
        public object m_currentCodec
        {
            get
            {
                // Each read builds a new OJpegCodec, and every other compression gives null. In
                // LibTiff.Net, m_currentCodec is a field that holds the current directory's codec
                // for whatever compression it uses.
                FieldValue[] compression = GetField(TiffTag.COMPRESSION);
                if (compression != null && compression[0].ToInt() == (int)Compression.OJPEG)
                    return new OJpegCodec(this);

                return null;
            }
        }

        public bool IsTiled()
        {
            return LibTiffNative.TIFFIsTiled(handle()) != 0;
        }

        public int NumberOfStrips()
        {
            return (int)LibTiffNative.TIFFNumberOfStrips(handle());
        }

        public int StripSize()
        {
            if (m_rgbStripOutput)
            {
                int width, rowsPerStrip, height;
                getRgbStripLayout(out width, out height, out rowsPerStrip);
                return width * 3 * rowsPerStrip;
            }

            int size = (int)LibTiffNative.TIFFStripSize(handle());
            throwPending();
            return size;
        }

        public int ScanlineSize()
        {
            int size = (int)LibTiffNative.TIFFScanlineSize(handle());
            throwPending();
            return size;
        }

        public bool ReadScanline(byte[] buffer, int row)
        {
            byte[] line = buffer;
            int size = ScanlineSize();
            if (buffer.Length < size)
                line = new byte[size];

            int result;
            unsafe
            {
                fixed (byte* p = line)
                    result = LibTiffNative.TIFFReadScanline(handle(), (IntPtr)p, (uint)row, 0);
            }

            throwPending();
            if (line != buffer)
                Buffer.BlockCopy(line, 0, buffer, 0, buffer.Length);

            return result == 1;
        }

        public bool WriteScanline(byte[] buffer, int row)
        {
            byte[] line = buffer;
            int size = ScanlineSize();
            if (buffer.Length < size)
            {
                line = new byte[size];
                Buffer.BlockCopy(buffer, 0, line, 0, buffer.Length);
            }

            int result;
            unsafe
            {
                fixed (byte* p = line)
                    result = LibTiffNative.TIFFWriteScanline(handle(), (IntPtr)p, (uint)row, 0);
            }

            throwPending();
            return result == 1;
        }

        /// <summary>
        /// Reads and decodes a strip; a negative <paramref name="count"/> reads the whole strip.
        /// Returns the number of bytes read, or -1.
        /// </summary>
        public int ReadEncodedStrip(int strip, byte[] buffer, int offset, int count)
        {
            if (m_rgbStripOutput)
                return readRgbStrip(strip, buffer, offset, count);

            return transfer(LibTiffNative.TIFFReadEncodedStrip, strip, buffer, offset, count);
        }

        /// <summary>
        /// Reads a strip's data as stored; a negative <paramref name="count"/> reads the whole strip.
        /// Returns the number of bytes read, or -1.
        /// </summary>
        public int ReadRawStrip(int strip, byte[] buffer, int offset, int count)
        {
            return transfer(LibTiffNative.TIFFReadRawStrip, strip, buffer, offset, count);
        }

        public int WriteEncodedStrip(int strip, byte[] buffer, int count)
        {
            return WriteEncodedStrip(strip, buffer, 0, count);
        }

        /// <summary>
        /// Encodes and writes a strip. Returns the number of bytes taken, or -1.
        /// </summary>
        public int WriteEncodedStrip(int strip, byte[] buffer, int offset, int count)
        {
            return transfer(LibTiffNative.TIFFWriteEncodedStrip, strip, buffer, offset, count);
        }

        public int ReadEncodedTile(int tile, byte[] buffer, int offset, int count)
        {
            return transfer(LibTiffNative.TIFFReadEncodedTile, tile, buffer, offset, count);
        }

        public int WriteEncodedTile(int tile, byte[] buffer, int count)
        {
            return transfer(LibTiffNative.TIFFWriteEncodedTile, tile, buffer, 0, count);
        }

        /// <summary>
        /// Reads the image as packed ABGR pixels (red in the low byte), the bottom row first.
        /// </summary>
        public bool ReadRGBAImage(int width, int height, int[] raster)
        {
            return ReadRGBAImageOriented(width, height, raster, (Orientation)4, false);
        }

        /// <summary>
        /// Reads the image as packed ABGR pixels (red in the low byte), rows in the order
        /// <paramref name="orientation"/> gives.
        /// </summary>
        public bool ReadRGBAImageOriented(int width, int height, int[] raster, Orientation orientation, bool stopOnError)
        {
            if (width <= 0 || height <= 0 || raster.Length < (long)width * height)
                return false;

            int result;
            unsafe
            {
                fixed (int* p = raster)
                {
                    result = LibTiffNative.TIFFReadRGBAImageOriented(handle(), (uint)width, (uint)height,
                        (IntPtr)p, (int)orientation, stopOnError ? 1 : 0);
                }
            }

            throwPending();
            return result != 0;
        }

        public bool WriteDirectory()
        {
            int result = LibTiffNative.TIFFWriteDirectory(handle());
            throwPending();
            return result != 0;
        }

        public bool SetDirectory(short number)
        {
            int result = LibTiffNative.TIFFSetDirectory(handle(), (uint)number);
            throwPending();
            return result != 0;
        }

        public short NumberOfDirectories()
        {
            short count = (short)LibTiffNative.TIFFNumberOfDirectories(handle());
            throwPending();
            return count;
        }

        public bool Flush()
        {
            int result = LibTiffNative.TIFFFlush(handle());
            throwPending();
            return result != 0;
        }

        /// <summary>
        /// Writes what is pending and closes the TIFF; the TiffStream's Close is called.
        /// </summary>
        public void Dispose()
        {
            if (m_handle == IntPtr.Zero)
                return;

            LibTiffNative.TIFFClose(m_handle);
            m_handle = IntPtr.Zero;
            m_self.Free();
            throwPending();
        }

        private IntPtr handle()
        {
            if (m_handle == IntPtr.Zero)
                throw new ObjectDisposedException("Tiff");

            return m_handle;
        }

        private void throwPending()
        {
            Exception pending = m_pendingException;
            m_pendingException = null;
            if (pending != null)
                throw pending;
        }

        private delegate IntPtr BufferCall(IntPtr tif, uint index, IntPtr buffer, IntPtr size);

        private int transfer(BufferCall call, int index, byte[] buffer, int offset, int count)
        {
            if (offset < 0 || offset > buffer.Length)
                throw new ArgumentOutOfRangeException("offset");

            int room = buffer.Length - offset;
            if (count < 0 || count > room)
                count = room;

            long result;
            unsafe
            {
                fixed (byte* p = buffer)
                    result = (long)call(handle(), (uint)index, (IntPtr)(p + offset), (IntPtr)count);
            }

            throwPending();
            return (int)result;
        }

        private void getRgbStripLayout(out int width, out int height, out int rowsPerStrip)
        {
            width = GetField(TiffTag.IMAGEWIDTH)[0].ToInt();
            height = GetField(TiffTag.IMAGELENGTH)[0].ToInt();
            rowsPerStrip = getFieldDefaulted(TiffTag.ROWSPERSTRIP);
            if (rowsPerStrip <= 0 || rowsPerStrip > height)
                rowsPerStrip = height;
        }

        private int readRgbStrip(int strip, byte[] buffer, int offset, int count)
        {
            int width, height, rowsPerStrip;
            getRgbStripLayout(out width, out height, out rowsPerStrip);

            int firstRow = strip * rowsPerStrip;
            int rows = Math.Min(rowsPerStrip, height - firstRow);
            if (rows <= 0)
                return -1;

            int[] raster = new int[width * rowsPerStrip];
            int result;
            unsafe
            {
                fixed (int* p = raster)
                    result = LibTiffNative.TIFFReadRGBAStrip(handle(), (uint)firstRow, (IntPtr)p);
            }

            throwPending();
            if (result == 0)
                return -1;

            // The strip's rows come bottom row first.
            int room = buffer.Length - offset;
            if (count < 0 || count > room)
                count = room;

            int written = 0;
            for (int row = 0; row < rows; row++)
            {
                int source = (rows - 1 - row) * width;
                for (int col = 0; col < width && written + 3 <= count; col++)
                {
                    int pixel = raster[source + col];
                    buffer[offset + written++] = (byte)pixel;
                    buffer[offset + written++] = (byte)(pixel >> 8);
                    buffer[offset + written++] = (byte)(pixel >> 16);
                }
            }

            return written;
        }

        private static Tiff fromHandle(IntPtr self)
        {
            return (Tiff)GCHandle.FromIntPtr(self).Target;
        }

        /// <summary>
        /// Only the first exception raised during a native call is kept and later ones are dropped.
        /// It surfaces only after libtiff has returned its own failure value. In LibTiff.Net, an
        /// exception from a handler or stream propagates at once from where it was thrown.
        /// </summary>
        private void keep(Exception e)
        {
            if (m_pendingException == null)
                m_pendingException = e;
        }

        private byte[] ioBuffer(int size)
        {
            if (m_ioBuffer.Length < size)
                m_ioBuffer = new byte[size];

            return m_ioBuffer;
        }

        /// <summary>
        /// Reads from the stream until <paramref name="count"/> bytes are in or it ends; returns
        /// the number read, or -1 when the stream failed before giving any.
        /// </summary>
        private int readFully(byte[] data, int count)
        {
            int total = 0;
            while (total < count)
            {
                int read = m_stream.Read(m_clientData, data, total, count - total);
                if (read <= 0)
                    return total == 0 && read < 0 ? -1 : total;

                total += read;
            }

            return total;
        }

        private static IntPtr readProc(IntPtr self, IntPtr buffer, IntPtr size)
        {
            Tiff tif = fromHandle(self);
            try
            {
                int count = (int)size;
                byte[] data = tif.ioBuffer(count);
                int total = tif.readFully(data, count);
                if (total > 0)
                    Marshal.Copy(data, 0, buffer, total);

                return (IntPtr)total;
            }
            catch (Exception e)
            {
                tif.keep(e);
                return (IntPtr)(-1);
            }
        }

        private static IntPtr writeProc(IntPtr self, IntPtr buffer, IntPtr size)
        {
            Tiff tif = fromHandle(self);
            try
            {
                int count = (int)size;
                byte[] data = tif.ioBuffer(count);
                Marshal.Copy(buffer, data, 0, count);
                tif.m_stream.Write(tif.m_clientData, data, 0, count);
                return size;
            }
            catch (Exception e)
            {
                tif.keep(e);
                return (IntPtr)(-1);
            }
        }

        private static ulong seekProc(IntPtr self, ulong offset, int whence)
        {
            Tiff tif = fromHandle(self);
            try
            {
                SeekOrigin origin = whence == 1 ? SeekOrigin.Current : (whence == 2 ? SeekOrigin.End : SeekOrigin.Begin);
                return (ulong)tif.m_stream.Seek(tif.m_clientData, (long)offset, origin);
            }
            catch (Exception e)
            {
                tif.keep(e);
                return ulong.MaxValue;
            }
        }

        private static int closeProc(IntPtr self)
        {
            Tiff tif = fromHandle(self);
            try
            {
                tif.m_stream.Close(tif.m_clientData);
                return 0;
            }
            catch (Exception e)
            {
                tif.keep(e);
                return -1;
            }
        }

        private static ulong sizeProc(IntPtr self)
        {
            Tiff tif = fromHandle(self);
            try
            {
                return (ulong)tif.m_stream.Size(tif.m_clientData);
            }
            catch (Exception e)
            {
                tif.keep(e);
                return ulong.MaxValue;
            }
        }

        private static int mapProc(IntPtr self, IntPtr basePointer, IntPtr size)
        {
            // libtiff reads a file opened for reading from a copy of the whole stream: read
            // through readProc, uncompressed tiles of less than a few kilobytes fail in libtiff.
            Tiff tif = fromHandle(self);
            try
            {
                int length = checked((int)tif.m_stream.Size(tif.m_clientData));
                byte[] data = new byte[length];
                tif.m_stream.Seek(tif.m_clientData, 0, SeekOrigin.Begin);
                int total = Math.Max(tif.readFully(data, length), 0);

                IntPtr memory = Marshal.AllocHGlobal(Math.Max(total, 1));
                Marshal.Copy(data, 0, memory, total);
                Marshal.WriteIntPtr(basePointer, memory);
                Marshal.WriteInt64(size, total);
                return 1;
            }
            catch (Exception e)
            {
                tif.keep(e);
                return 0;
            }
        }

        private static void unmapProc(IntPtr self, IntPtr basePointer, ulong size)
        {
            Marshal.FreeHGlobal(basePointer);
        }

        private static int errorProc(IntPtr tifHandle, IntPtr self, IntPtr module, IntPtr format, IntPtr argumentList)
        {
            return report(self, module, format, argumentList, false);
        }

        private static int warningProc(IntPtr tifHandle, IntPtr self, IntPtr module, IntPtr format, IntPtr argumentList)
        {
            return report(self, module, format, argumentList, true);
        }

        private static int report(IntPtr self, IntPtr module, IntPtr format, IntPtr argumentList, bool warning)
        {
            Tiff tif = fromHandle(self);
            try
            {
                string text = formatMessage(format, argumentList);
                if (warning)
                    tif.m_errorHandler.WarningHandler(tif, Marshal.PtrToStringAnsi(module), "{0}", text);
                else
                    tif.m_errorHandler.ErrorHandler(tif, Marshal.PtrToStringAnsi(module), "{0}", text);
            }
            catch (Exception e)
            {
                tif.keep(e);
            }

            return 1;
        }

        private static string formatMessage(IntPtr format, IntPtr argumentList)
        {
            const int Size = 2048;
            IntPtr text = Marshal.AllocHGlobal(Size);
            try
            {
                int length = LibTiffNative.vsnprintf(text, (UIntPtr)Size, format, argumentList);
                if (length < 0)
                    return Marshal.PtrToStringAnsi(format);

                return Marshal.PtrToStringAnsi(text);
            }
            finally
            {
                Marshal.FreeHGlobal(text);
            }
        }
    }
}
