// Stand-in for the JPEG 2000 library (namespace BitMiracle.OpenJpeg.NET): one codec of
// libopenjp2 ("libopenjp2.so.7") with its stream over managed memory (opj_stream_create with
// managed read, write, skip and seek functions) and the messages the codec reports.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace BitMiracle.OpenJpeg.NET
{
    internal sealed partial class OpenJpegSession : IDisposable
    {
        private readonly MemoryStream m_data;
        private readonly List<string> m_errors = new List<string>();

        // The native library holds these callbacks until the codec and stream are destroyed.
        private readonly OpenJpegNative.ReadWriteFunction m_read;
        private readonly OpenJpegNative.ReadWriteFunction m_write;
        private readonly OpenJpegNative.SkipFunction m_skip;
        private readonly OpenJpegNative.SeekFunction m_seek;
        private readonly OpenJpegNative.MessageFunction m_onError;
        private readonly OpenJpegNative.MessageFunction m_onWarning;

        private IntPtr m_codec;
        private IntPtr m_stream;

        /// <summary>
        /// A decoding session over <paramref name="data"/>, or an encoding session (into
        /// <see cref="Data"/>) when <paramref name="data"/> is null.
        /// </summary>
        public OpenJpegSession(OPJ_CODEC_FORMAT format, byte[] data)
        {
            bool isInput = data != null;
            m_data = isInput ? new MemoryStream(data, 0, data.Length, false, true) : new MemoryStream();

            m_read = read;
            m_write = write;
            m_skip = skip;
            m_seek = seek;
            m_onError = onError;
            m_onWarning = onWarning;

            m_codec = isInput ? OpenJpegNative.opj_create_decompress(format) : OpenJpegNative.opj_create_compress(format);
            if (m_codec == IntPtr.Zero)
                throw new InvalidOperationException("Failed to create a JPEG 2000 codec.");

            OpenJpegNative.opj_set_error_handler(m_codec, m_onError, IntPtr.Zero);
            OpenJpegNative.opj_set_warning_handler(m_codec, m_onWarning, IntPtr.Zero);

            m_stream = OpenJpegNative.opj_stream_create((UIntPtr)OpenJpegNative.StreamChunkSize, isInput ? 1 : 0);
            if (isInput)
            {
                OpenJpegNative.opj_stream_set_read_function(m_stream, m_read);
                OpenJpegNative.opj_stream_set_user_data_length(m_stream, (ulong)data.Length);
            }
            else
            {
                OpenJpegNative.opj_stream_set_write_function(m_stream, m_write);
            }

            OpenJpegNative.opj_stream_set_skip_function(m_stream, m_skip);
            OpenJpegNative.opj_stream_set_seek_function(m_stream, m_seek);
            OpenJpegNative.opj_stream_set_user_data(m_stream, IntPtr.Zero, IntPtr.Zero);
        }

        public IntPtr Codec
        {
            get { return m_codec; }
        }

        public IntPtr Stream
        {
            get { return m_stream; }
        }

        /// <summary>
        /// The encoded bytes of an encoding session.
        /// </summary>
        public MemoryStream Data
        {
            get { return m_data; }
        }

        /// <summary>
        /// The errors the codec reported, one a line.
        /// </summary>
        public string Errors
        {
            get { return string.Join(Environment.NewLine, m_errors.ToArray()); }
        }

        public void Dispose()
        {
            if (m_stream != IntPtr.Zero)
            {
                OpenJpegNative.opj_stream_destroy(m_stream);
                m_stream = IntPtr.Zero;
            }

            if (m_codec != IntPtr.Zero)
            {
                OpenJpegNative.opj_destroy_codec(m_codec);
                m_codec = IntPtr.Zero;
            }
        }

        private UIntPtr read(IntPtr buffer, UIntPtr count, IntPtr userData)
        {
            long left = m_data.Length - m_data.Position;
            if (left <= 0)
                return new UIntPtr(ulong.MaxValue);

            int n = (int)Math.Min(left, (long)count.ToUInt64());
            Marshal.Copy(m_data.GetBuffer(), (int)m_data.Position, buffer, n);
            m_data.Position += n;
            return (UIntPtr)(uint)n;
        }

        private UIntPtr write(IntPtr buffer, UIntPtr count, IntPtr userData)
        {
            int n = (int)count.ToUInt64();
            var bytes = new byte[n];
            Marshal.Copy(buffer, bytes, 0, n);
            m_data.Write(bytes, 0, n);
            return count;
        }

        private long skip(long count, IntPtr userData)
        {
            m_data.Position += count;
            return count;
        }

        private int seek(long position, IntPtr userData)
        {
            m_data.Position = position;
            return 1;
        }

        private void onError(IntPtr message, IntPtr clientData)
        {
            m_errors.Add(Marshal.PtrToStringAnsi(message).TrimEnd());
        }

        private void onWarning(IntPtr message, IntPtr clientData)
        {
        }
    }
}
