/*
 * Wraps a FileStream behind the OpjStream interface. The constructor flag either opens an existing
 * file for shared reading or creates the file for writing, replacing any existing one. Reads mark
 * end of data with an all-ones sentinel, while writes, skips and seeks report the requested amount
 * or success.
 */
using System;
using System.IO;

namespace BitMiracle.OpenJpeg.NET.Internal
{
    internal class OpjFileStream : OpjStream, IDisposable
    {
        /// <summary>
        /// Returned by read when the file yields zero bytes; this is uint.MaxValue, the same bits
        /// as -1.
        /// </summary>
        private const uint MinusOne = 0xFFFFFFFF;
        private FileStream m_file;

        public OpjFileStream(String fname, bool p_is_read_stream)
        {
            if (p_is_read_stream)
                m_file = new FileStream(fname, FileMode.Open, FileAccess.Read, FileShare.Read);
            else
                m_file = new FileStream(fname, FileMode.Create);
        }

        /// <summary>
        /// Also reached through close; because the field is set to null, a second call does
        /// nothing.
        /// </summary>
        public void Dispose()
        {
            if (m_file != null)
                m_file.Dispose();
            m_file = null;
        }

        public uint read(byte[] p_buffer, long offset, uint p_nb_bytes)
        {
            uint l_nb_bytes_read = (uint)m_file.Read(p_buffer, (int)offset, (int)p_nb_bytes);
            return l_nb_bytes_read == 0 ? MinusOne : l_nb_bytes_read;
        }

        public uint write(byte[] p_buffer, long offset, uint p_nb_bytes)
        {
            m_file.Write(p_buffer, (int)offset, (int)p_nb_bytes);
            return p_nb_bytes;
        }

        public long skip(long p_nb_bytes)
        {
            m_file.Seek(p_nb_bytes, SeekOrigin.Current);
            // Reports the requested count, not the stream's new position.
            return p_nb_bytes;
        }

        public bool seek(long p_nb_bytes)
        {
            m_file.Seek(p_nb_bytes, SeekOrigin.Begin);
            return true;
        }

        public void close()
        {
            Dispose();
        }

        public ulong getLength()
        {
            return (ulong)m_file.Length;
        }

        public bool hasSeek()
        {
            return true;
        }
    }
}
