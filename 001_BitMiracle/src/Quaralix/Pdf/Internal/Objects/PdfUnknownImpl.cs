/*
 * Represents a PDF token or comment that is kept as its raw bytes, with a flag that makes it
 * report as either a comment or an unknown token. Shared instances stand for the keyword tokens
 * `R`, `obj`, `endobj`, `stream` and `endstream`, so callers can test a parsed token against them.
 * `Clone` copies the byte array, `Write` emits the bytes unchanged, and `ToString` maps each byte
 * to one Latin-1 character. A separate comparer lets these objects be matched by byte content
 * alone, for example as dictionary keys.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;

using BitMiracle.Quaralix.Pdf.Internal.Core;
using BitMiracle.Quaralix.Pdf.Internal.Parsing;

namespace BitMiracle.Quaralix.Pdf.Internal.Objects
{
    internal class PdfUnknownImpl : PdfObjectImpl
    {
        /// <summary>
        /// Shared keyword tokens, all created as non-comments. Code that reads `Bytes` from them
        /// could change these shared arrays.
        /// </summary>
        public static readonly PdfUnknownImpl R = new PdfUnknownImpl(new byte[] { (byte)'R' }, false);
        public static readonly PdfUnknownImpl Obj = new PdfUnknownImpl(StringBytes.Obj, false);
        public static readonly PdfUnknownImpl EndObj = new PdfUnknownImpl(StringBytes.EndObj, false);
        public static readonly PdfUnknownImpl Stream = new PdfUnknownImpl(StringBytes.Stream, false);
        public static readonly PdfUnknownImpl EndStream = new PdfUnknownImpl(StringBytes.EndStream, false);

        private byte[] m_bytes;
        private bool m_comment;

        public PdfUnknownImpl(byte[] bytes, bool comment)
        {
            m_bytes = bytes;
            m_comment = comment;
        }

        public override bool IsUnknown => !m_comment;

        public override bool IsComment => m_comment;

        public byte[] Bytes => m_bytes;

        /// <summary>
        /// Folds every byte into the hash. For the single byte `R` (82) the result is 17 * 23 + 82
        /// = 473.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = 17; // prime number
            foreach (byte b in m_bytes)
                hashCode = ((hashCode * 23) + b); // prime number

            return hashCode;
        }

        /// <summary>
        /// The byte array is copied, so changes to the clone's bytes do not reach this object.
        /// </summary>
        public override PdfObjectImpl Clone(CopiedIndirectObjects copiedObjects)
        {
            // ReSharper disable once ConvertToLocalFunction
            Func<byte[], byte[]> clone = b =>
            {
                var ret = new byte[b.Length];
                System.Buffer.BlockCopy(b, 0, ret, 0, ret.Length);
                return ret;
            };

            return new PdfUnknownImpl(clone(m_bytes), m_comment);
        }

        /// <summary>
        /// Compares the lengths first, then each byte, and stops at the first mismatch.
        /// </summary>
        public bool IsEqualTo(byte[] bytes)
        {
            if (m_bytes.Length != bytes.Length)
                return false;

            for (int i = 0; i < m_bytes.Length; ++i)
            {
                if (m_bytes[i] != bytes[i])
                    return false;
            }

            return true;
        }

        public override void Write(SaveContext context)
        {
            context.Stream.Write(m_bytes, 0, m_bytes.Length);
        }

        public override string ToString()
        {
            return StringUtils.Latin1Encoding.GetString(m_bytes);
        }
    }

    internal class PdfUnknownImplComparer : EqualityComparer<PdfUnknownImpl>
    {
        /// <summary>
        /// Compares bytes only, so a comment and a token with the same bytes count as equal.
        /// </summary>
        public override bool Equals(PdfUnknownImpl x, PdfUnknownImpl y)
        {
            if (x == null && y == null)
                return true;

            if (x == null || y == null)
                return false;

            return x.IsEqualTo(y.Bytes);
        }

        /// <summary>
        /// Uses 31 rather than 23, so its values differ from the instance hash. For `R` it gives 17
        /// * 31 + 82 = 609.
        /// </summary>
        public override int GetHashCode(PdfUnknownImpl obj)
        {
            if (obj == null)
                return 0;

            int hashCode = 17; // prime number
            foreach (byte b in obj.Bytes)
                hashCode = ((hashCode * 31) + b); // prime number

            return hashCode;
        }
    }
}
