using System;
using System.Globalization;

using BitMiracle.Quaralix.Pdf.Internal.Core;
using BitMiracle.Quaralix.Streams;

namespace BitMiracle.Quaralix.Pdf.Internal.Objects
{
    /// <summary>
    /// A class representing <i>Number</i> object with integer value.
    /// </summary>
    internal sealed class PdfIntNumberImpl : PdfNumberImpl
    {
        private long m_intValue;

        /// <summary>
        /// Initializes a new instance of the <see cref="PdfIntNumberImpl"/> class.
        /// </summary>
        /// <param name="value">The integer value.</param>
        public PdfIntNumberImpl(long value)
        {
            m_intValue = value;
        }

        #region PdfObject interface

        /// <summary>
        /// Gets a value indicating whether this instance is integer.
        /// </summary>
        ///
        /// <value>
        /// <b>true</b> if this instance is integer; otherwise, <b>false</b>.
        /// </value>
        public override bool IsInteger
        {
            get
            {
                return true;
            }
        }

        #endregion

        #region PdfNumber interface

        /// <summary>
        /// Gets a value indicating whether this number is real (has a fractional part of any precision).
        /// </summary>
        ///
        /// <value>
        /// <b>true</b> if this object is real; otherwise, <b>false</b>.
        /// </value>
        public override bool IsReal
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Gets the value as an <see cref="System.Int64"/> value.
        /// </summary>
        public override long IntValue
        {
            get
            {
                return m_intValue;
            }
        }

        /// <summary>
        /// Gets the value as a <see cref="System.Double"/> value.
        /// </summary>
        ///
        /// <value>
        /// The real value.
        /// </value>
        public override double RealValue
        {
            get
            {
                // Implicit long-to-double conversion. Beyond 2^53 precision is lost, so
                // 9007199254740993 reads back as 9007199254740992.
                return m_intValue;
            }
        }

        #endregion

        #region Object interface

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        ///
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.
        /// </returns>
        public override int GetHashCode()
        {
            // No type code is mixed in, so equal integers always hash equally. The 64-bit value
            // folds its halves by XOR: 5 gives 5, -1 gives 0.
            return m_intValue.GetHashCode();
        }

        /// <summary>
        /// Clones this object.
        /// </summary>
        /// <param name="copiedObjects">The already copied indirect objects.</param>
        /// <returns>A clone of this object.</returns>
        public override PdfObjectImpl Clone(CopiedIndirectObjects copiedObjects)
        {
            // A fresh instance is always returned. Only indirect originals are recorded, under the
            // original ID, and only when a map is supplied.
            PdfNumberImpl clone = new PdfIntNumberImpl(m_intValue);
            if (Indirect && copiedObjects != null)
                copiedObjects.Add(ID, clone);

            return clone;
        }

        /// <summary>
        /// Writes the number to the <see cref="SaveContext.Stream"/> from given <see cref="SaveContext"/>.
        /// </summary>
        /// <param name="context">The context.</param>
        public override void Write(SaveContext context)
        {
            // Invariant formatting keeps the output free of group separators and locale-specific
            // signs, e.g. -1234 is written as "-1234".
            StreamUtils.WriteAscii(context.Stream, m_intValue.ToString(NumberFormatInfo.InvariantInfo));
        }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        ///
        /// <returns>
        /// A <see cref="System.String"/> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            return m_intValue.ToString(NumberFormatInfo.InvariantInfo);
        }

        /// <summary>
        /// Method for testing equality of two objects of the same type.
        /// </summary>
        /// <param name="other">The other.</param>
        /// <returns><b>true</b> if both objects are equal; otherwise, <b>false</b>.</returns>
        protected override bool isEqualToImpl(PdfObjectImpl other)
        {
            PdfNumberImpl pn = other as PdfNumberImpl;
            // A number that does not report IsInteger is never equal to this one, whatever its
            // value. Requires other to be a PdfNumberImpl, otherwise pn is null and this line
            // throws.
            if (!pn.IsInteger)
                return false;

            return m_intValue == pn.IntValue;
        }
        #endregion
    }
}
