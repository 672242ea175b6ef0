using System;
using System.Collections;
using System.Collections.Generic;

namespace BitMiracle.Quaralix.Pdf.PublicToInternal
{
    /// <summary>
    /// Links internal objects with their public wrappers. Wrappers are held weakly, so a wrapper
    /// nobody uses can be collected and is made again when asked for.
    /// </summary>
    internal static partial class MappingUtils
    {
        /// <summary>
        /// Creates a public wrapper.
        /// </summary>
        public delegate T Factory<T>();

        /// <summary>
        /// Returns the object held by <paramref name="reference"/>; when there is none (or it was
        /// collected), makes one with <paramref name="factory"/> and keeps it weakly.
        /// </summary>
        public static T CreateAndSaveWeakReference<T>(Factory<T> factory, ref WeakReference reference)
            where T : class
        {
            T result = reference != null ? reference.Target as T : null;
            if (result == null)
            {
                result = factory();
                SetWeakReference(result, ref reference);
            }

            return result;
        }

        public static void SetWeakReference<T>(T value, ref WeakReference reference)
            where T : class
        {
            if (value == null)
            {
                reference = null;
                return;
            }

            if (reference == null)
                reference = new WeakReference(value);
            else
                reference.Target = value;
        }

        /// <summary>
        /// Returns a public collection over an internal list. The collection sees the list
        /// through a view that maps each item on access, so changes made through either side
        /// show on the other. The collection is kept weakly in <paramref name="reference"/>.
        /// </summary>
        public static TCollection MapList<TInternal, TPublic, TCollection>(
            IList<TInternal> source,
            Func<TInternal, TPublic> toPublic,
            Func<TPublic, TInternal> toInternal,
            Func<IList<TPublic>, TCollection> createCollection,
            ref WeakReference reference)
            where TCollection : class
        {
            return CreateAndSaveWeakReference<TCollection>(
                delegate { return createCollection(new MappedList<TInternal, TPublic>(source, toPublic, toInternal)); },
                ref reference);
        }

        private sealed class MappedList<TInternal, TPublic> : IList<TPublic>
        {
            private readonly IList<TInternal> m_source;
            private readonly Func<TInternal, TPublic> m_toPublic;
            private readonly Func<TPublic, TInternal> m_toInternal;

            public MappedList(IList<TInternal> source, Func<TInternal, TPublic> toPublic, Func<TPublic, TInternal> toInternal)
            {
                m_source = source;
                m_toPublic = toPublic;
                m_toInternal = toInternal;
            }

            public TPublic this[int index]
            {
                get { return m_toPublic(m_source[index]); }
                set { m_source[index] = m_toInternal(value); }
            }

            public int Count
            {
                get { return m_source.Count; }
            }

            public bool IsReadOnly
            {
                get { return m_source.IsReadOnly; }
            }

            public int IndexOf(TPublic item)
            {
                return m_source.IndexOf(m_toInternal(item));
            }

            public void Insert(int index, TPublic item)
            {
                m_source.Insert(index, m_toInternal(item));
            }

            public void RemoveAt(int index)
            {
                m_source.RemoveAt(index);
            }

            public void Add(TPublic item)
            {
                m_source.Add(m_toInternal(item));
            }

            public void Clear()
            {
                m_source.Clear();
            }

            public bool Contains(TPublic item)
            {
                return m_source.Contains(m_toInternal(item));
            }

            public void CopyTo(TPublic[] array, int arrayIndex)
            {
                for (int i = 0; i < m_source.Count; i++)
                    array[arrayIndex + i] = m_toPublic(m_source[i]);
            }

            public bool Remove(TPublic item)
            {
                return m_source.Remove(m_toInternal(item));
            }

            public IEnumerator<TPublic> GetEnumerator()
            {
                foreach (TInternal item in m_source)
                    yield return m_toPublic(item);
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }
        }
    }
}
