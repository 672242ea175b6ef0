using System;
using System.Globalization;
using System.IO;

using BitMiracle.Quaralix.Pdf.Internal.Core;

namespace BitMiracle.Quaralix.Pdf.Internal.Objects
{
    /// <summary>
    /// A class representing <i>bool</i> object.
    /// </summary>
    internal class PdfBooleanImpl : PdfObjectImpl
    {
        /// <summary>
        /// The shared instance of the
        /// <see cref="PdfBooleanImpl"/> class representing <b>true</b>.
        /// </summary>
        public static readonly PdfBooleanImpl True = new PdfBooleanImpl(true);

        /// <summary>
        /// The shared instance of the
        /// <see cref="PdfBooleanImpl"/> class representing <b>false</b>.
        /// </summary>
        public static readonly PdfBooleanImpl False = new PdfBooleanImpl(false);

        /// <summary>
        /// Mixed into the hash so that a boolean does not hash like other object kinds built from
        /// the same value. String hash codes are not guaranteed to match between processes or
        /// platforms, so hashes must not be persisted.
        /// </summary>
        private static readonly int TypeCode = "PdfBooleanImpl".GetHashCode();

        private bool m_value;

        /// <summary>
        /// Initializes a new instance of the <see cref="PdfBooleanImpl"/> class.
        /// </summary>
        /// <param name="value">The value.</param>
        public PdfBooleanImpl(bool value)
        {
            m_value = value;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PdfBooleanImpl"/> class.
        /// </summary>
        /// <param name="b">The object to copy the value from.</param>
        public PdfBooleanImpl(PdfBooleanImpl b)
        {
            m_value = b.m_value;
        }

        /// <summary>
        /// Gets a value indicating whether this instance is boolean.
        /// </summary>
        /// <value>
        /// <b>true</b> if this instance is boolean; otherwise, <b>false</b>.
        /// </value>
        public override bool IsBoolean
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        ///
        /// <value>
        /// The value of this object.
        /// </value>
        public bool Value
        {
            get
            {
                return m_value;
            }
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        ///
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.
        /// </returns>
        public override int GetHashCode()
        {
            int hash = 391 + TypeCode;
            // Wraps silently on overflow in an unchecked context. Example: hash = 391 + TypeCode,
            // then true adds 1 and false adds 0 after the multiply by 23.
            return (hash * 23) + m_value.GetHashCode();
        }

        /// <summary>
        /// Creates a new instance of the <see cref="PdfObjectImpl"/>
        /// which contains the same value, but represents an indirect object.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="generation">The generation.</param>
        /// <returns>
        /// A <see cref="PdfObjectImpl"/> that is a indirect references to this instance.
        /// </returns>
        public override PdfObjectImpl ToIndirect(int id, int generation)
        {
            PdfObjectImpl o = this;
            // Reference comparison. Only the two shared instances take this branch; any other
            // instance, even one holding the same value, goes straight to the base.
            if (o == PdfBooleanImpl.True || o == PdfBooleanImpl.False)
            {
                // need to enforce creation of new object because it's shared
                o = new PdfBooleanImpl(((PdfBooleanImpl)o).Value);
                // The new instance is neither shared constant, so this call reaches the base and
                // does not recurse again.
                return o.ToIndirect(id, generation);
            }

            return base.ToIndirect(id, generation);
        }

        /// <summary>
        /// Writes the specified context.
        /// </summary>
        /// <param name="context">The context.</param>
        public override void Write(SaveContext context)
        {
            if (m_value)
                context.Stream.Write(StringBytes.True, 0, StringBytes.True.Length);
            else
                context.Stream.Write(StringBytes.False, 0, StringBytes.False.Length);
        }

        /// <summary>
        /// Clones this object.
        /// </summary>
        /// <param name="copiedObjects">The already copied indirect objects.</param>
        /// <returns>A clone of this object.</returns>
        public override PdfObjectImpl Clone(CopiedIndirectObjects copiedObjects)
        {
            PdfBooleanImpl clone = new PdfBooleanImpl(this);
            // Only indirect originals are registered, keyed by the original ID. A null map skips
            // registration but still returns a clone. Cloning True or False yields a fresh
            // instance, never the shared one.
            if (Indirect && copiedObjects != null)
                copiedObjects.Add(ID, clone);

            return clone;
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
            // Yields "True" or "False". Document output goes through Write, not this method.
            return m_value.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Method for testing equality of two objects of the same type.
        /// </summary>
        /// <param name="other">The other.</param>
        /// <returns><b>true</b> if both objects are equal; otherwise, <b>false</b>.</returns>
        protected override bool isEqualToImpl(PdfObjectImpl other)
        {
            // Requires other to be a PdfBooleanImpl. Any other type leaves pb null and the next
            // line throws.
            PdfBooleanImpl pb = other as PdfBooleanImpl;
            return m_value == pb.m_value;
        }
    }
}
