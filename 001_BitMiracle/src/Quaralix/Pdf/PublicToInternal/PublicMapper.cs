using System;

namespace BitMiracle.Quaralix.Pdf.PublicToInternal
{
    /// <summary>
    /// The class for mapping internal objects to their wrappers.
    /// </summary>
    /// <typeparam name="TPublic">The type of the wrapper.</typeparam>
    internal class PublicMapper<TPublic> where TPublic : class
    {
        /// <summary>
        /// Held weakly so the wrapper can be collected when no caller keeps it; the getter then
        /// builds a new one through the factory.
        /// </summary>
        private WeakReference m_public;
        private readonly MappingUtils.Factory<TPublic> m_createPublic;

        /// <summary>
        /// Creates instance of the <see cref="PublicMapper{TPublic}"/> class.
        /// </summary>
        /// <param name="createPublic">The function to create the wrapper.</param>
        public PublicMapper(MappingUtils.Factory<TPublic> createPublic)
        {
            // The factory is required because the getter calls it whenever the weak reference is
            // empty or dead.
            if (createPublic == null)
                throw new ArgumentNullException("createPublic");

            m_createPublic = createPublic;
        }

        /// <summary>
        /// Gets or sets the wrapper.
        /// </summary>
        /// <value>The wrapper.</value>
        public TPublic Public
        {
            get { return MappingUtils.CreateAndSaveWeakReference(m_createPublic, ref m_public); }
            set { MappingUtils.SetWeakReference(value, ref m_public); }
        }
    }
}
