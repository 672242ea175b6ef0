/*
 * Gives a pointer-like view over an array that several views can share. Each ArrayPtr holds the
 * backing array, a start index added to every indexer access, and a logical length kept apart from
 * the array's capacity. Assign makes views share one array. Equality means the same array object
 * at the same start index. The factory builds views with a creator that fills new elements, and
 * copies a view by giving the destination a copied array with the source's size and start.
 */
namespace BitMiracle.FreeType.Classic
{
	internal static class ArrayPtrFactory
	{
		/// <summary>
		/// The creator returns default(T), so new slots of a reference type hold null.
		/// </summary>
		public static ArrayPtr<T> CreateWithDefault<T>()
		{
			return new ArrayPtr<T>(delegate { return default(T); });
		}

		public static ArrayPtr<T> CreateAndInitialize<T>(Creator<T> create)
		{
			return new ArrayPtr<T>(create);
		}

		public static ArrayPtr<T> CreateAndInitialize<T>(int size, Creator<T> create)
		{
			return new ArrayPtr<T>(size, create);
		}

        public static void DeepCopy(ArrayPtr<FT_Vector> source, ArrayPtr<FT_Vector> destination)
        {
            // The destination gets the array returned by Utils.Copy, then the same size and start
            // index, so it points at the same relative position in its own array.
            destination.m_array = Utils.Copy<FT_Vector>(source.m_array);
            destination.m_size = source.m_size;
            destination.m_startIndex = source.m_startIndex;
        }

        public static void DeepCopyRaw<T>(ArrayPtr<T> source, ArrayPtr<T> destination) where T : struct
        {
            destination.m_array = Utils.CopyRaw<T>(source.m_array);
            destination.m_size = source.m_size;
            destination.m_startIndex = source.m_startIndex;
        }
	}

	internal class ArrayPtr<T>
	{
		private Creator<T> m_createDefaultValue;

		internal T[] m_array = new T[0];
		/// <summary>
		/// Logical length, changed only by SetLength, Realloc, Assign and Clear; the indexer never
		/// checks against it.
		/// </summary>
		internal int m_size;
		internal int m_startIndex;

		internal ArrayPtr(Creator<T> createDefaultValue)
		{
			m_createDefaultValue = createDefaultValue;
			m_size = 0;
			m_startIndex = 0;
		}

		internal ArrayPtr(int size, Creator<T> createDefaultValue)
		{
			m_createDefaultValue = createDefaultValue;
			Resize(size);
			m_size = size;
			m_startIndex = 0;
		}

		public T this[int index]
		{
			// Indexes are relative to m_startIndex: with start 4, p[2] reaches m_array[6].
			get { return m_array[m_startIndex + index]; }
			set { m_array[m_startIndex + index] = value; }
		}

		public static bool operator ==(ArrayPtr<T> first, ArrayPtr<T> second)
		{
			if (ReferenceEquals(first, second))
				return true;

			if (ReferenceEquals(first, null))
				return false;

			if (ReferenceEquals(second, null))
				return false;

			// Compares array references, not contents, and ignores m_size.
			return first.m_array == second.m_array && first.m_startIndex == second.m_startIndex;
		}

		public static bool operator !=(ArrayPtr<T> first, ArrayPtr<T> second)
		{
			return !(first == second);
		}

		public override bool Equals(object obj)
		{
			ArrayPtr<T> p = obj as ArrayPtr<T>;

			if (ReferenceEquals(p, null))
				return false;

			return (this == p);
		}

		public override int GetHashCode()
		{
			int hash = 17;
			// Hashes the same two values that == compares, so equal views hash alike.
			hash = hash * 23 + m_array.GetHashCode();
			hash = hash * 23 + m_startIndex.GetHashCode();

			return hash;
		}

		public int AllocatedSize()
		{
			// Capacity from the start index onward: an array of length 10 with start 3 gives 7.
			return m_array.Length - m_startIndex;
		}

		public int Length()
		{
			return m_size;
		}

		public void SetLength(int length)
		{
			m_size = length;
		}

		public int StartIndex()
		{
			return m_startIndex;
		}

		public void SetStartIndex(int startIndex)
		{
			m_startIndex = startIndex;
		}

		public void Resize(int newSize)
		{
			Utils.Resize(ref m_array, newSize, m_createDefaultValue);
		}

		public void Realloc(int newSize)
		{
			Resize(newSize);
			SetLength(newSize);
		}

		public void Assign(ArrayPtr<T> arr)
		{
			m_array = arr.m_array;
			m_size = arr.m_size;
			m_startIndex = arr.m_startIndex;
		}

		public void Assign(ArrayPtr<T> arr, int startIndex)
		{
			m_array = arr.m_array;
			// The offset adds to arr's own start (2 plus 5 gives 7), and m_size is left unchanged.
			m_startIndex = arr.m_startIndex + startIndex;
		}

		public void Clear()
		{
			// A fresh empty array detaches this view from any array it shared.
			m_array = new T[0];
			m_size = 0;
			m_startIndex = 0;
		}
	}
}
