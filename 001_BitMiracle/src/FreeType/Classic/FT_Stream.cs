/*
 * Reads bytes and big- or little-endian integers from a font source that is a file, a .NET Stream,
 * or a byte array in memory. The read callback picks the mode: when set, every access seeks the
 * descriptor and reads through it; when null, bytes come from data at its offset plus the
 * position. currentPosition is the read position moved by Seek, Read, TryRead and the Read*
 * methods. EnterFrame loads or marks count bytes and sets cursor and limit, the Get* methods
 * consume that block, and ExitFrame must follow to reset them.
 */
using System;
using System.IO;

using BitMiracle.FreeType.Classic.Utilities;
using BitMiracle.FreeType.Classic.Modules.Base;

namespace BitMiracle.FreeType.Classic
{
    internal class FT_Stream
    {
        #region Stream kind

        /// <summary>
        /// A callback used to read data from the stream.
        /// </summary>
        internal FT_Stream_IoFunc read;

        /// <summary>
        /// A callback used to close an external stream.
        /// </summary>
        internal FT_Stream_CloseFunc close;

        #endregion

        #region Read data from original source

        /// <summary>
        /// The 8-bit data/glyph buffer pointer.
        /// </summary>
        internal ArrayOffset<byte> data = new ArrayOffset<byte>();

        #endregion

        #region Positions and sizes

        /// <summary>
        /// The start position within the resource.
        /// </summary>
        internal long startOffset;

        /// <summary>
        /// The current position within the resource.
        /// Set and read by i/o routines.
        /// </summary>
        internal long currentPosition;

        /// <summary>
        /// The total size within the resource.
        /// </summary>
        internal long size;

        /// <summary>
        /// The current cursor.
        /// </summary>
        internal int cursor = -1;

        /// <summary>
        /// The current limit.
        /// </summary>
        internal int limit = -1;

        #endregion

        /// <summary>
        /// A generic pointer to a system-specific file structure or
        /// object.
        /// </summary> 
        internal object descriptor;

        public static int FT_Stream_Open(FT_Stream stream, string filePath)
        {
            if (stream == null)
                return (int)FT_Error.FT_Err_Invalid_Stream_Handle;

            FileInfo finfo = new FileInfo(filePath);
            // Fails before touching the stream's fields when the file does not exist.
            if (!finfo.Exists)
            {
                FreeTypeDebug.FT_ERROR("FT_Stream.FT_Stream_Open: could not open '{0}'\n", filePath);
                return (int)FT_Error.FT_Err_Cannot_Open_Resource;
            }

            stream.startOffset = 0;
            stream.currentPosition = 0;
            // The length is cast to uint, so size keeps only its low 32 bits.
            stream.size = unchecked((uint)finfo.Length);
            if (stream.size == 0)
            {
                FreeTypeDebug.FT_ERROR("FT_Stream.FT_Stream_Open:");
                FreeTypeDebug.FT_ERROR(" opened `{0}' but zero-sized\n", filePath);
                return (int)FT_Error.FT_Err_Cannot_Open_Stream;
            }

            // Callbacks and the file handle are set only after the size check, so a zero-length
            // file leaves no open handle behind.
            stream.read = ft_ansi_stream_io;
            stream.close = ft_ansi_stream_close;
            stream.descriptor = finfo.OpenRead();
            return (int)FT_Error.FT_Err_Ok;
        }
        /// <summary>
        /// Wraps a caller's Stream. startOffset records its current Position, and ft_stream_io adds
        /// it back on every seek, so position 0 here is wherever the caller left the source.
        /// </summary>
        public static int FT_Stream_Open(FT_Stream stream, Stream source)
        {
            if (stream == null)
                 return (int)FT_Error.FT_Err_Invalid_Stream_Handle;

            if (source == null)
                throw new ArgumentNullException("source");

            stream.descriptor = source;
            // Callbacks are cleared before the size check, so on a zero-length source close stays
            // null and FT_Stream_Close will not dispose the source.
            stream.read = null;
            stream.close = null;
            stream.startOffset = source.Position;
            stream.currentPosition = 0;
            // Size is taken from the whole Length, not from what remains after Position.
            stream.size = unchecked((uint)source.Length);
            if (stream.size == 0)
            {
                FreeTypeDebug.FT_ERROR("FT_Stream.FT_Stream_Open:");
                FreeTypeDebug.FT_ERROR(" opened stream but zero-sized\n");
                return (int)FT_Error.FT_Err_Cannot_Open_Stream;
            }

            stream.read = ft_stream_io;
            stream.close = ft_stream_close;
            return (int)FT_Error.FT_Err_Ok;
        }
        public static int FT_Stream_New(FT_Library library, FT_Open_Args args, out FT_Stream resultStream)
        {
            resultStream = null;
            if (library == null)
                return (int)FT_Error.FT_Err_Invalid_Library_Handle;

            if (args == null)
                return (int)FT_Error.FT_Err_Invalid_Argument;

            FT_Stream stream = new FT_Stream();
            int error = 0;
            // Flags are tested in order: memory, then pathname, then stream. The first match wins,
            // and the memory branch never sets an error.
            if ((args.Flags & FT_OpenFlags.FT_OPEN_MEMORY) != 0)
            {
                FT_Stream_OpenMemory(stream, args.memory_base, 0, unchecked((uint)args.memory_size));
            }
            else if ((args.Flags & FT_OpenFlags.FT_OPEN_PATHNAME) != 0)
            {
                error = FT_Stream_Open( stream, args.pathname );
            }
            else if ((args.Flags & FT_OpenFlags.FT_OPEN_STREAM) != 0 && args.Stream != null)
            {
                // The caller's own FT_Stream is used as given, and the one created above is
                // dropped.
                stream = args.Stream;
            }
            else
                error = (int)FT_Error.FT_Err_Invalid_Argument;

            // On any error resultStream stays null.
            if (error == 0)
                resultStream = stream;

            return error;
        }

        public static void FT_Stream_Free(FT_Stream stream)
        {
            if (stream == null)
                return;

            // Freeing only closes; a stream without a close callback is left as it is.
            FT_Stream_Close(stream);
        }
        /// <summary>
        /// Sets up in-memory mode with no callbacks, so every read takes the data branch. Positions
        /// count from offset inside data, and size is not checked against the array length.
        /// </summary>
        public static void FT_Stream_OpenMemory(FT_Stream stream, byte[] data, int offset, long size)
        {
            if (stream == null)
                throw new ArgumentNullException("stream");

            stream.size = size;
            stream.startOffset = 0;
            stream.currentPosition = 0;
            stream.data = new ArrayOffset<byte>(data, offset);
            // A cursor of -1 marks that no frame is active.
            stream.cursor = -1;
            stream.read = null;
            stream.close = null;
        }

        public static void FT_Stream_Close(FT_Stream stream)
        {
            if (stream != null && stream.close!=null)
                stream.close(stream);
        }

        public static int FT_Stream_Seek(FT_Stream stream, long pos)
        {
            if (stream == null)
                throw new ArgumentNullException("stream");

            // In callback mode a zero-count read acts as a probe: both io functions return 1 when
            // the position is past the size, and a zero-byte Read returns 0 otherwise.
            if( stream.read != null )
            {
                if( stream.read( stream, pos, null, 0, 0 ) != 0 )
                {
                    FreeTypeDebug.FT_ERROR("FT_Stream.FT_Stream_Seek: invalid i/o; pos = 0x{0:X}, size = 0x{1:X}\n", pos, stream.size);
                    return (int)FT_Error.FT_Err_Invalid_Stream_Operation;
                }
            }
            else if( pos > stream.size )
            {
                FreeTypeDebug.FT_ERROR("FT_Stream.FT_Stream_Seek: invalid i/o; pos = 0x{0:X}, size = 0x{1:X}\n", pos, stream.size );
                return (int)FT_Error.FT_Err_Invalid_Stream_Operation;
            }

            // currentPosition changes only after the checks above pass.
            stream.currentPosition = pos;
            return (int)FT_Error.FT_Err_Ok;
        }

        public static int FT_Stream_Skip(FT_Stream stream, int distance)
        {
            if (stream == null)
                throw new ArgumentNullException("stream");

            // Only forward skips are allowed. From position 100, a distance of 20 seeks to 120.
            if (distance < 0)
                return (int)FT_Error.FT_Err_Invalid_Stream_Operation;

            return FT_Stream_Seek(stream, unchecked((uint)(stream.currentPosition + distance)));
        }

        public static int FT_Stream_Pos(FT_Stream stream)
        {
            if (stream == null)
                throw new ArgumentNullException("stream");

            // Truncates the 64-bit position to int.
            return unchecked((int)stream.currentPosition);
        }

        public static int FT_Stream_Read(FT_Stream stream, byte[] buffer, int offset, int count)
        {
            if (stream == null)
                throw new ArgumentNullException("stream");

            return FT_Stream_ReadAt(stream, stream.currentPosition, buffer, offset, count);
        }

        public static int FT_Stream_ReadAt(FT_Stream stream, long pos, byte[] buffer, int offset, int count)
        {
            if (stream == null)
                throw new ArgumentNullException("stream");

            // Checked before any read, so reading at the end fails even with count 0.
            if (pos >= stream.size)
            {
                FreeTypeDebug.FT_ERROR("FT_Stream.FT_Stream_ReadAt: invalid i/o; pos = 0x{0:X}, size = 0x{1:X}\n", pos, stream.size);
                return (int)FT_Error.FT_Err_Invalid_Stream_Operation;
            }

            int bytesCount;
            if (stream.read != null)
            {
                bytesCount = stream.read(stream, pos, buffer, offset, count);
            }
            else
            {
                // Memory mode clamps to what remains: size 100, pos 90, count 16 copies 10 bytes.
                bytesCount = unchecked((int)(stream.size - pos));
                if (bytesCount > count)
                    bytesCount = count;

                long index = stream.data.offset + pos;
                System.Array.Copy(stream.data.buffer, index, buffer, offset, bytesCount);
            }

            // The position advances by the bytes actually read, even when the read then fails as
            // short.
            stream.currentPosition = pos + (uint)bytesCount;

            // A short read is an error here; FT_Stream_TryRead is the variant that accepts one.
            if (bytesCount < count)
            {
                FreeTypeDebug.FT_ERROR("FT_Stream.FT_Stream_ReadAt: invalid read; expected {0:D} bytes, got {1:D}\n", count, bytesCount);
                return (int)FT_Error.FT_Err_Invalid_Stream_Operation;
            }

            return (int)FT_Error.FT_Err_Ok;
        }

        public static long FT_Stream_FTell(FT_Stream stream)
        {
            if (stream == null)
                throw new ArgumentNullException("stream");

            // Returns the frame cursor, not currentPosition.
            return stream.cursor;
        }

        public static void FT_Stream_SeekSet(FT_Stream stream, long off)
        {
            if (stream == null)
                throw new ArgumentNullException("stream");

            stream.cursor = unchecked((int)off);
        }

        /// <summary>
        /// Reads up to count bytes at currentPosition and returns how many arrived. It returns 0 at
        /// or past the end and reports no error for a short read.
        /// </summary>
        public static int FT_Stream_TryRead(FT_Stream stream, byte[] buffer, int offset, int count)
        {
            if (stream == null)
                throw new ArgumentNullException("stream");

            if (stream.currentPosition >= stream.size)
                return 0;

            int bytesCount = 0;

            if (stream.read != null)
            {
                bytesCount = stream.read(stream, stream.currentPosition, buffer, offset, count);
            }
            else
            {
                bytesCount = unchecked((int)(stream.size - stream.currentPosition));
                if (bytesCount > count)
                    bytesCount = count;

                long index = stream.data.offset + stream.currentPosition;
                System.Array.Copy(stream.data.buffer, index, buffer, offset, bytesCount);
            }

            // Advances by the count actually read.
            stream.currentPosition += bytesCount;

            return bytesCount;
        }

        /// <summary>
        /// Prepares a frame of count bytes at currentPosition for the Get* methods. In callback
        /// mode the bytes are copied into a new heap buffer with cursor 0. In memory mode cursor
        /// points into the existing data: at position 40 with count 8, cursor is 40, limit 48 and
        /// currentPosition becomes 48.
        /// </summary>
        public static int FT_Stream_EnterFrame(FT_Stream stream, int count)
        {
            if (stream == null)
                throw new ArgumentNullException("stream");

            int error = 0;

            if (stream.read != null)
            {
                /* this is not an in-memory stream, we need to allocate */
                /* a buffer in the heap to store the frame content      */
                if (count > stream.size)
                {
                    FreeTypeDebug.FT_ERROR("FT_Stream.FT_Stream_EnterFrame: frame size ({0:D}) larger than stream size ({1:D})\n", count, stream.size);
                    return (int)FT_Error.FT_Err_Invalid_Stream_Operation;
                }

                // Replaces data with the new frame buffer, so data holds only this frame until
                // ExitFrame.
                stream.data = new ArrayOffset<byte>(new byte[count], 0);
                int bytesCount = stream.read(stream, stream.currentPosition, stream.data.buffer, stream.data.offset, count);
                if (bytesCount < count)
                {
                    FreeTypeDebug.FT_ERROR("FT_Stream.FT_Stream_EnterFrame: invalid read; expected {0:D} bytes, got {1:D}\n", count, bytesCount);
                    // After a short read no frame is left active: data is null and cursor and
                    // limit are -1.
                    stream.data = null;
                    error = (int)FT_Error.FT_Err_Invalid_Stream_Operation;
                    stream.cursor = -1;
                    stream.limit = -1;
                }
                else
                {
                    stream.cursor = 0;
                    stream.limit = stream.cursor + count;
                }

                // The position moves by the bytes read even when the frame failed.
                stream.currentPosition += bytesCount;
            }
            else
            {
                /* check current and remaining size */
                if (stream.currentPosition >= stream.size ||
                    (stream.size - stream.currentPosition < count))
                {
                    FreeTypeDebug.FT_ERROR("FT_Stream.FT_Stream_EnterFrame: invalid i/o; pos = 0x{0:X}, count = {1:D}, size = 0x{2:X}\n", stream.currentPosition, count, stream.size);
                    return (int)FT_Error.FT_Err_Invalid_Stream_Operation;
                }

                /* set cursor */
                stream.cursor = unchecked((int)stream.currentPosition);
                // limit is exclusive; the Get* methods read only while cursor stays below it.
                stream.limit = stream.cursor + count;
                stream.currentPosition += count;
            }

            return error;
        }

        public static void FT_Stream_ExitFrame(FT_Stream stream)
        {
            if (stream == null)
                throw new ArgumentNullException("stream");

            if (stream.read != null)
            {
                // Only a heap frame is dropped; in memory mode data is the source itself and must
                // stay.
                stream.data = null;
            }

            stream.cursor = -1;
            stream.limit = -1;
        }

        /// <summary>
        /// Enters a frame and hands it to the caller as a buffer and an absolute index (data offset
        /// plus cursor). It then clears cursor and limit so the Get* methods cannot consume it. In
        /// callback mode data still refers to that buffer until the next frame replaces it.
        /// </summary>
        public static int FT_Stream_ExtractFrame(FT_Stream stream, int count, ref byte[] buffer, ref int cursor)
        {
            if (stream == null)
                throw new ArgumentNullException("stream");

            int error = FT_Stream_EnterFrame(stream, count);
            if (error == (int)FT_Error.FT_Err_Ok)
            {
                buffer = stream.data.buffer;
                cursor = stream.data.offset + stream.cursor;

                stream.cursor = -1;
                stream.limit = -1;
            }

            return error;
        }

        /// <summary>
        /// This function is only used to release a frame extracted with FT_Stream_ExtractFrame.
        /// Arrays, extracted frame can not be nulls.
        /// </summary>
        /// <param name="arr">A pointer to the frame buffer.</param>
        internal static void FT_Stream_ReleaseFrame(ArrayOffset<byte> arr)
        {
            if (arr == null)
                throw new ArgumentNullException("arr");

            // Clears only the wrapper's fields; the stream's own state is not touched.
            arr.buffer = null;
            arr.offset = 0;
        }

        public static short FT_Stream_GetChar(FT_Stream stream)
        {
            if (stream == null)
                throw new ArgumentNullException("stream");

            short result = 0;
            // Past the limit it returns 0 with no error and leaves the cursor unchanged.
            if (stream.cursor < stream.limit)
            {
                result = stream.data[stream.cursor];
                stream.cursor++;
            }

            return result;
        }

        public static int FT_Stream_GetUShort(FT_Stream stream)
        {
            if (stream == null)
                throw new ArgumentNullException("stream");

            // Needs two bytes before limit: with limit 8, cursor 6 reads bytes 6 and 7, and cursor
            // 7 returns 0.
            if (stream.cursor + 1 < stream.limit)
                return ByteArrayUtils.FT_NEXT_USHORT(stream.data, ref stream.cursor);

            return 0;
        }

        public static long FT_Stream_GetUOffset(FT_Stream stream)
        {
            if (stream == null)
                throw new ArgumentNullException("stream");

            // Needs three bytes before limit.
            if (stream.cursor + 2 < stream.limit)
                return ByteArrayUtils.FT_NEXT_UOFF3(stream.data, ref stream.cursor);

            return 0;
        }

        public static long FT_Stream_GetULong(FT_Stream stream)
        {
            if (stream == null)
                throw new ArgumentNullException("stream");

            // Needs four bytes before limit.
            if (stream.cursor + 3 < stream.limit)
                return ByteArrayUtils.FT_NEXT_ULONG(stream.data, ref stream.cursor);

            return 0;
        }

        public static int FT_Stream_GetUShortLE(FT_Stream stream)
        {
            if (stream == null)
                throw new ArgumentNullException("stream");

            if (stream.cursor + 1 < stream.limit)
                return ByteArrayUtils.FT_NEXT_USHORT_LE(stream.data, ref stream.cursor);

            return 0;
        }

        public static long FT_Stream_GetULongLE(FT_Stream stream)
        {
            if (stream == null)
                throw new ArgumentNullException("stream");

            if (stream.cursor + 3 < stream.limit)
                return ByteArrayUtils.FT_NEXT_ULONG_LE(stream.data, ref stream.cursor);

            return 0;
        }

        /// <summary>
        /// Reads one byte at currentPosition with no frame, reporting failure through error instead
        /// of throwing.
        /// </summary>
        public static byte FT_Stream_ReadChar(FT_Stream stream, out int error)
        {
            if (stream == null)
                throw new ArgumentNullException("stream");

            error = 0;

            byte[] reads = new byte[1];
            if (stream.read != null)
            {
                if (stream.read(stream, stream.currentPosition, reads, 0, 1) != 1)
                {
                    error = (int)FT_Error.FT_Err_Invalid_Stream_Operation;
                    FreeTypeDebug.FT_ERROR("FT_Stream.FT_Stream_ReadChar: invalid i/o; pos = 0x{0:X}, size = 0x{1:X}\n", stream.currentPosition, stream.size);
                    return 0;
                }
            }
            else
            {
                if (stream.currentPosition < stream.size)
                    reads[0] = stream.data[unchecked((int)stream.currentPosition)];
                else
                {
                    error = (int)FT_Error.FT_Err_Invalid_Stream_Operation;
                    FreeTypeDebug.FT_ERROR("FT_Stream.FT_Stream_ReadChar: invalid i/o; pos = 0x{0:X}, size = 0x{1:X}\n", stream.currentPosition, stream.size);
                    return 0;
                }
            }
            // Reached only on success, so a failed read leaves the position unchanged.
            stream.currentPosition++;
            return reads[0];
        }

        public static int FT_Stream_ReadUShort(FT_Stream stream, out int error)
        {
            if (stream == null)
                throw new ArgumentNullException("stream");

            error = 0;

            ushort result = 0;
            // Needs two bytes before the end: with size 10, position 8 reads and position 9 fails.
            if ((stream.currentPosition + 1) < stream.size)
            {
                byte[] reads = null;
                int offset = 0;
                byte[] fetch = new byte[2];
                if (stream.read != null)
                {
                    if (stream.read(stream, stream.currentPosition, fetch, 0, 2) != 2)
                    {
                        error = (int)FT_Error.FT_Err_Invalid_Stream_Operation;
                        FreeTypeDebug.FT_ERROR("FT_Stream.FT_Stream_ReadUShort: invalid i/o; pos = 0x{0:X}, size = 0x{1:X}\n", stream.currentPosition, stream.size);
                        return 0;
                    }

                    reads = fetch;
                }
                else
                {
                    // Memory mode reads the two bytes straight from the backing buffer at data's
                    // offset plus the position, without copying.
                    reads = stream.data.buffer;
                    offset = stream.data.offset + unchecked((int)stream.currentPosition);
                }

                if (reads != null)
                    result = ByteArrayUtils.FT_PEEK_USHORT(reads, offset);
            }
            else
            {
                error = (int)FT_Error.FT_Err_Invalid_Stream_Operation;
                FreeTypeDebug.FT_ERROR("FT_Stream.FT_Stream_ReadUShort: invalid i/o; pos = 0x{0:X}, size = 0x{1:X}\n", stream.currentPosition, stream.size);
                return 0;
            }

            // The position advances only after a successful read.
            stream.currentPosition += 2;

            return result;
        }

        public static long FT_Stream_ReadUOffset(FT_Stream stream, out int error)
        {
            if (stream == null)
                throw new ArgumentNullException("stream");

            error = 0;

            uint result = 0;
            // Needs three bytes before the end. The 24-bit result is returned as a long and is
            // never negative.
            if ((stream.currentPosition + 2) < stream.size)
            {
                byte[] reads = null;
                int offset = 0;
                byte[] fetch = new byte[3];
                if (stream.read != null)
                {
                    if (stream.read(stream, stream.currentPosition, fetch, 0, 3) != 3)
                    {
                        error = (int)FT_Error.FT_Err_Invalid_Stream_Operation;
                        FreeTypeDebug.FT_ERROR("FT_Stream.FT_Stream_ReadUOffset: invalid i/o; pos = 0x{0:X}, size = 0x{1:X}\n", stream.currentPosition, stream.size);
                        return 0;
                    }

                    reads = fetch;
                }
                else
                {
                    reads = stream.data.buffer;
                    offset = stream.data.offset + unchecked((int)stream.currentPosition);
                }

                if (reads != null)
                    result = ByteArrayUtils.FT_PEEK_UOFF3(reads, offset);
            }
            else
            {
                error = (int)FT_Error.FT_Err_Invalid_Stream_Operation;
                FreeTypeDebug.FT_ERROR("FT_Stream.FT_Stream_ReadUOffset: invalid i/o; pos = 0x{0:X}, size = 0x{1:X}\n", stream.currentPosition, stream.size);
                return 0;
            }

            stream.currentPosition += 3;

            return result;
        }

        public static long FT_Stream_ReadULong(FT_Stream stream, out int error)
        {
            if (stream == null)
                throw new ArgumentNullException("stream");

            error = 0;

            uint result = 0;
            // Needs four bytes before the end. The uint result widens to a non-negative long.
            if ((stream.currentPosition + 3) < stream.size)
            {
                byte[] reads = null;
                int offset = 0;
                byte[] fetch = new byte[4];
                if (stream.read != null)
                {
                    if (stream.read(stream, stream.currentPosition, fetch, 0, 4) != 4)
                    {
                        error = (int)FT_Error.FT_Err_Invalid_Stream_Operation;
                        FreeTypeDebug.FT_ERROR("FT_Stream.FT_Stream_ReadULong: invalid i/o; pos = 0x{0:X}, size = 0x{1:X}\n", stream.currentPosition, stream.size);
                        return 0;
                    }

                    reads = fetch;
                }
                else
                {
                    reads = stream.data.buffer;
                    offset = stream.data.offset + unchecked((int)stream.currentPosition);
                }

                if (reads != null)
                    result = ByteArrayUtils.FT_PEEK_ULONG(reads, offset);
            }
            else
            {
                error = (int)FT_Error.FT_Err_Invalid_Stream_Operation;
                FreeTypeDebug.FT_ERROR("FT_Stream.FT_Stream_ReadULong: invalid i/o; pos = 0x{0:X}, size = 0x{1:X}\n", stream.currentPosition, stream.size);
                return 0;
            }

            stream.currentPosition += 4;

            return result;
        }

        public static int FT_Stream_ReadUShortLE(FT_Stream stream, out int error)
        {
            if (stream == null)
                throw new ArgumentNullException("stream");

            error = 0;

            ushort result = 0;

            // Same two-byte rule as FT_Stream_ReadUShort, decoded with the low byte first.
            if ((stream.currentPosition + 1) < stream.size)
            {
                byte[] reads = null;
                int offset = 0;
                byte[] fetch = new byte[2];
                if (stream.read != null)
                {
                    if (stream.read(stream, stream.currentPosition, fetch, 0, 2) != 2)
                    {
                        error = (int)FT_Error.FT_Err_Invalid_Stream_Operation;
                        FreeTypeDebug.FT_ERROR("FT_Stream.FT_Stream_ReadUShortLE: invalid i/o; pos = 0x{0:X}, size = 0x{1:X}\n", stream.currentPosition, stream.size);
                        return 0;
                    }

                    reads = fetch;
                }
                else
                {
                    reads = stream.data.buffer;
                    offset = stream.data.offset + unchecked((int)stream.currentPosition);
                }

                if (reads != null)
                    result = ByteArrayUtils.FT_PEEK_USHORT_LE(reads, offset);
            }
            else
            {
                error = (int)FT_Error.FT_Err_Invalid_Stream_Operation;
                FreeTypeDebug.FT_ERROR("FT_Stream.FT_Stream_ReadUShortLE: invalid i/o; pos = 0x{0:X}, size = 0x{1:X}\n", stream.currentPosition, stream.size);
                return 0;
            }

            stream.currentPosition += 2;

            return result;
        }

        public static long FT_Stream_ReadULongLE(FT_Stream stream, out int error)
        {
            if (stream == null)
                throw new ArgumentNullException("stream");

            error = 0;

            uint result = 0;
            // Same four-byte rule as FT_Stream_ReadULong, decoded with the low byte first.
            if ((stream.currentPosition + 3) < stream.size)
            {
                byte[] reads = null;
                int offset = 0;
                byte[] fetch = new byte[4];
                if (stream.read != null)
                {
                    if (stream.read(stream, stream.currentPosition, fetch, 0, 4) != 4)
                    {
                        error = (int)FT_Error.FT_Err_Invalid_Stream_Operation;
                        FreeTypeDebug.FT_ERROR("FT_Stream.FT_Stream_ReadULongLE: invalid i/o; pos = 0x{0:X}, size = 0x{1:X}\n", stream.currentPosition, stream.size);
                        return 0;
                    }

                    reads = fetch;
                }
                else
                {
                    reads = stream.data.buffer;
                    offset = stream.data.offset + unchecked((int)stream.currentPosition);
                }

                if (reads != null)
                    result = ByteArrayUtils.FT_PEEK_ULONG_LE(reads, offset);
            }
            else
            {
                error = (int)FT_Error.FT_Err_Invalid_Stream_Operation;
                FreeTypeDebug.FT_ERROR("FT_Stream.FT_Stream_ReadULongLE: invalid i/o; pos = 0x{0:X}, size = 0x{1:X}\n", stream.currentPosition, stream.size);
                return 0;
            }

            stream.currentPosition += 4;

            return result;
        }

        /// <summary>
        /// Read a structure from a stream using a given table of fields.
        /// </summary>
        /// <param name="stream">The stream to read from.</param>
        /// <param name="fields">An array of field descriptors.</param>
        /// <param name="structure">The target structure.</param>
        /// <returns>Error code, 0 means success.</returns>
        internal static int FT_Stream_ReadFields(FT_Stream stream, FT_Frame_Field[] fields, object structure)
        {
            // Runs the field table until it reaches an entry that is none of frame start, bytes,
            // skip or integer. That entry ends the loop, so every table must end with one. Work is
            // done on a local cursor, which is written back to stream.cursor only at that
            // terminator.
            if (fields == null || stream == null)
                return (int)FT_Error.FT_Err_Invalid_Argument;

            int cursor = stream.cursor;          /* current position  */
            bool use_buffer = false;            /* use present buffer? */
            int fieldIndex = 0;             /* index into "fields" */
            int error = 0;             /* return value */

            do
            {
                switch (fields[fieldIndex].value)
                {
                    /* start a new frame */
                    case FT_Frame_Op.ft_frame_start:
                        // sizeOrOffset is the frame length passed to FT_Stream_EnterFrame.
                        error = FT_Stream_EnterFrame(stream, fields[fieldIndex].sizeOrOffset);
                        if (error != 0)
                        {
                            if (use_buffer)
                                FT_Stream_ExitFrame(stream);

                            return error;
                        }

                        use_buffer = true;
                        cursor = stream.cursor;
                        fieldIndex++;
                        break;

                    case FT_Frame_Op.ft_frame_bytes:
                    case FT_Frame_Op.ft_frame_skip:
                        {
                            int size = fields[fieldIndex].sizeOrOffset;
                            // Byte and skip fields are checked against limit: cursor 10 with size
                            // 4 and limit 12 is rejected.
                            if (cursor + size > stream.limit)
                            {
                                error = (int)FT_Error.FT_Err_Invalid_Stream_Operation;
                                if (use_buffer)
                                    FT_Stream_ExitFrame(stream);

                                return error;
                            }

                            if (fields[fieldIndex].value == FT_Frame_Op.ft_frame_bytes)
                            {
                                // parseBytes receives an absolute index into the frame buffer.
                                fields[fieldIndex].parseBytes(structure, stream.data.buffer, stream.data.offset + cursor, size);
                            }

                            cursor += size;
                            fieldIndex++;
                        }
                        break;

                    /* read an integer field */
                    default:
                        {
                            // The integer reads below are not checked against limit; they rely on
                            // the frame length covering them.
                            uint shift;
                            int lshift;

                            switch (fields[fieldIndex].value)
                            {
                                case FT_Frame_Op.ft_frame_byte:
                                case FT_Frame_Op.ft_frame_schar:  /* signed byte */
                                    shift = ByteArrayUtils.FT_NEXT_BYTE(stream.data, ref cursor);
                                    lshift = (sizeof(uint) - sizeof(byte)) * 8;
                                    break;

                                case FT_Frame_Op.ft_frame_ushort_be:  /* big-endian unsigned short */
                                case FT_Frame_Op.ft_frame_short_be:   /* big-endian signed short   */
                                    shift = ByteArrayUtils.FT_NEXT_USHORT(stream.data, ref cursor);
                                    lshift = (sizeof(uint) - sizeof(ushort)) * 8;
                                    break;

                                case FT_Frame_Op.ft_frame_ushort_le:  /* little-endian unsigned short */
                                case FT_Frame_Op.ft_frame_short_le:   /* little-endian signed short   */
                                    shift = ByteArrayUtils.FT_NEXT_USHORT_LE(stream.data, ref cursor);
                                    lshift = (sizeof(uint) - sizeof(ushort)) * 8;
                                    break;

                                case FT_Frame_Op.ft_frame_ulong_be:   /* big-endian unsigned long */
                                case FT_Frame_Op.ft_frame_long_be:    /* big-endian signed long   */
                                    shift = ByteArrayUtils.FT_NEXT_ULONG(stream.data, ref cursor);
                                    lshift = 0;
                                    break;

                                case FT_Frame_Op.ft_frame_ulong_le:   /* little-endian unsigned long */
                                case FT_Frame_Op.ft_frame_long_le:    /* little-endian signed long   */
                                    shift = ByteArrayUtils.FT_NEXT_ULONG_LE(stream.data, ref cursor);
                                    lshift = 0;
                                    break;

                                case FT_Frame_Op.ft_frame_uoff3_be:   /* big-endian unsigned 24bit offset */
                                case FT_Frame_Op.ft_frame_off3_be:    /* big-endian signed 24bit offset   */
                                    shift = ByteArrayUtils.FT_NEXT_UOFF3(stream.data, ref cursor);
                                    lshift = (sizeof(uint) - 3) * 8;
                                    break;

                                case FT_Frame_Op.ft_frame_uoff3_le:   /* little-endian unsigned 24bit offset */
                                case FT_Frame_Op.ft_frame_off3_le:    /* little-endian signed 24bit offset   */
                                    shift = ByteArrayUtils.FT_NEXT_UOFF3_LE(stream.data, ref cursor);
                                    lshift = (sizeof(uint) - 3) * 8;
                                    break;

                                /* exit frame */
                                default:
                                    // The terminating entry stores the cursor, closes any frame
                                    // this call opened, and returns the last error, which is 0
                                    // here.
                                    stream.cursor = cursor;
                                    if (use_buffer)
                                        FT_Stream_ExitFrame(stream);

                                    return error;
                            }

                            if ((fields[fieldIndex].value & FT_Frame_Op.ft_frame_signed) != 0)
                                shift = unchecked((uint)((int)(shift << lshift) >> lshift));

                            // setValue receives the raw uint bits, so signed values arrive as
                            // two's complement.
                            fields[fieldIndex].setValue(structure, fields[fieldIndex].index, shift);
                            fieldIndex++;
                        }
                        break;
                }
            } while (true);
        }

        /* StdIo cleanup */
        private static void ft_ansi_stream_close(FT_Stream stream)
        {
            // Disposes the descriptor when it is IDisposable and resets positions, size and data.
            // The read and close callbacks are left set.
            IDisposable file = stream.descriptor as IDisposable;
            if (file != null)
                file.Dispose();

            stream.descriptor = null;
            stream.startOffset = 0;
            stream.currentPosition = 0;
            stream.size = 0;
            stream.data = null;
        }

        private static void ft_stream_close(FT_Stream stream)
        {
            // Direct cast: the descriptor must be a Stream, as set by the Stream overload of
            // FT_Stream_Open.
            Stream finfo = (Stream)stream.descriptor;
            finfo.Dispose();
            
            stream.descriptor = null;
            stream.startOffset = 0;
            stream.currentPosition = 0;
            stream.size = 0;
        }

        /* StdIo implementation */
        private static int ft_ansi_stream_io(FT_Stream stream, long pos, byte[] buffer, int offset, int count)
        {
            // Returning 1 for a zero-count probe past the end is how FT_Stream_Seek detects an
            // invalid position.
            if (count == 0 && pos > stream.size)
                return 1;

            // Cast to FileStream, the type FT_Stream_Open's path overload stores in descriptor.
            FileStream fs = (FileStream)stream.descriptor;
            fs.Seek(pos, SeekOrigin.Begin);
            if (buffer == null)
            {
                // A null buffer comes from the seek probe; a throwaway array of count bytes is
                // read and discarded.
                byte[] tmp = new byte[count];
                return fs.Read(tmp, 0, count);
            }

            // Returns what FileStream.Read returns, which may be fewer bytes than requested;
            // callers decide whether that is an error.
            return fs.Read(buffer, offset, count);
        }

        private static int ft_stream_io(FT_Stream stream, long pos, byte[] buffer, int offset, int count)
        {
            // The probe compares startOffset plus pos with size, which is the source's whole
            // Length.
            if (count == 0 && stream.startOffset + pos > stream.size)
                return 1;

            Stream fs = (Stream)stream.descriptor;
            // Stream positions are shifted by startOffset: with Position 100 at open, stream
            // position 50 seeks the source to 150.
            fs.Seek(stream.startOffset + pos, SeekOrigin.Begin);
            if (buffer == null)
            {
                byte[] tmp = new byte[count];
                return fs.Read(tmp, 0, count);
            }

            return fs.Read(buffer, offset, count);
        }

    }

    /// <summary>
    /// A simple structure used to small vectors coordinates.
    /// </summary>
    internal class FT_UnitVector
    {
        public short x;
        public short y;

        public FT_UnitVector()
        {
        }

        public FT_UnitVector(short x, short y)
        {
            this.x = x;
            this.y = y;
        }

        /// <summary>
        /// Copies both coordinates from v; v must not be null.
        /// </summary>
        public void Assign(FT_UnitVector v)
        {
            x = v.x;
            y = v.y;
        }
    }
}
