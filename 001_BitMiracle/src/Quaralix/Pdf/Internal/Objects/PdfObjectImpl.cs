using System;
using System.Globalization;

using BitMiracle.Quaralix.Pdf.Internal.Core;
using BitMiracle.Quaralix.Pdf.Internal.Operators;
using BitMiracle.Quaralix.Streams;

namespace BitMiracle.Quaralix.Pdf.Internal.Objects
{
	/// <summary>
	/// Abstract base class for classes that describe particular PDF objects.
	/// </summary>
	internal abstract class PdfObjectImpl : IComparable<PdfObjectImpl>
	{
		/// <summary>
		/// -1 (UnusedID) marks a direct object; any other value makes Indirect true.
		/// </summary>
		private int m_id = -1;
		private int m_generation;
		private bool m_mayBeUsedInObjectStreams = true;

		/// <summary>
		/// Used to specific that object is direct.
		/// </summary>
		/// <remarks>
		/// Actually ID and generation are not mandatory for direct objects.
		/// So we can use any numbers here.
		/// </remarks>
		public const int UnusedID = -1;

		/// <summary>
		/// Initializes a new instance of the <see cref="PdfObjectImpl"/> class.
		/// </summary>
		protected PdfObjectImpl()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PdfObjectImpl"/> class.
		/// </summary>
		protected PdfObjectImpl(int id, int generation)
		{
			m_id = id;
			m_generation = generation;
		}

		public int ID
		{
			get { return m_id; }
		}

		public int Generation
		{
			get { return m_generation; }
		}

		public bool Indirect
		{
			get { return m_id != UnusedID; }
		}

		public virtual bool MayBeUsedInObjectStreams
		{
			get { return m_mayBeUsedInObjectStreams; }
		}

		public virtual ObjectStreamBuilder ObjectStream
		{
			get { return null; }
		}

		public virtual bool IsBoolean
		{
			get { return false; }
		}
		public virtual bool IsNumber
		{
			get { return false; }
		}
		public virtual bool IsInteger
		{
			get { return false; }
		}
		public virtual bool IsReal
		{
			get { return false; }
		}
		public virtual bool IsReference
		{
			get { return false; }
		}
		public virtual bool IsUnknown
		{
			get { return false; }
		}
		public virtual bool IsComment
		{
			get { return false; }
		}
		public virtual bool IsName
		{
			get { return false; }
		}
		public virtual bool IsString
		{
			get { return false; }
		}
		public virtual bool IsArray
		{
			get { return false; }
		}
		public virtual bool IsDictionary
		{
			get { return false; }
		}
		public virtual bool IsStream
		{
			get { return false; }
		}
		public virtual bool IsNull
		{
			get { return false; }
		}

		public virtual bool IsMutable
		{
			get { return false; }
		}

		/// <summary>
		/// Mutates this instance and returns it, so callers must not pass objects shared between
		/// places.
		/// </summary>
		public virtual PdfObjectImpl ToIndirect(int id, int generation)
		{
			m_id = id;
			m_generation = generation;
			return this;
		}

		/// <summary>
		/// Sets new id.
		/// </summary>
		/// <param name="id">The id.</param>
		public void SetId(int id)
		{
			m_id = id;
		}

		/// <summary>
		/// Sets new generation.
		/// </summary>
		/// <param name="generation">The generation.</param>
		public void SetGeneration(int generation)
		{
			m_generation = generation;
		}

		public void DontUseInObjectStreams()
		{
			m_mayBeUsedInObjectStreams = false;
		}

		/// <delegate name="ObjectIdMapper">
		/// <summary>
		/// Refers to a method that maps object id.
		/// </summary>
		/// <param name="id">The old id.</param>
		/// <returns>New id.</returns>
		/// </delegate>
		public delegate int ObjectIdMapper(int id);

		/// <summary>
		/// Compares the same objects (but with different id) in different PDF documents.
		/// </summary>
		/// <param name="other">The other object.</param>
		/// <returns></returns>
		public int CompareTo(PdfObjectImpl other)
		{
			// Direct objects sort after indirect ones and compare equal among themselves; indirect
			// ones order by id, then generation.
			if (!Indirect && !other.Indirect)
				return 0;

			if (Indirect && !other.Indirect)
				return -1;

			if (!Indirect && other.Indirect)
				return 1;

			if (m_id != other.m_id)
				return m_id - other.m_id;

			return m_generation - other.m_generation;
		}

		public bool IsEqualTo(PdfObjectImpl other)
		{
			if (other == null)
				return false;

			if (other == this)
				return true;

			// Different number classes are still compared by value, e.g. a parsed "5" and an
			// integer object holding 5.
			if (GetType() != other.GetType())
			{
				if (IsNumber && other.IsNumber)
					return isEqualToImpl(other);

				return false;
			}

			return isEqualToImpl(other);
		}

		/// <summary>
		/// Returns all indirect references to other object(s).
		/// </summary>
		/// <param name="refs">The actual indirect references.</param>
		public virtual void GetIndirectReferences(IndirectObjects refs)
		{
		}

		/// <summary>
		/// Writes this object to specified save context.
		/// </summary>
		/// <param name="context">The save context.</param>
		public abstract void Write(SaveContext context);

		/// <summary>
		/// Clones this object.
		/// </summary>
		/// <param name="copiedObjects">The copied indirect objects.</param>
		/// <returns>A shallow copy of this instance.</returns>
		public abstract PdfObjectImpl Clone(CopiedIndirectObjects copiedObjects);

		public string GetIdString()
		{
			// Only non-negative ids produce an "id gen R" form, e.g. "12 0 R"; direct objects fall
			// back to their text.
			if (m_id >= 0)
			{
				return string.Format(
					CultureInfo.InvariantCulture,
					"{0} {1} R",
					m_id,
					m_generation);
			}

			return ToString();
		}

		protected virtual bool isEqualToImpl(PdfObjectImpl other)
		{
			return false;
		}
	}
}
