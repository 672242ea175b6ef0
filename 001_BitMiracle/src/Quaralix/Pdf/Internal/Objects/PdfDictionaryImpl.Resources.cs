namespace BitMiracle.Quaralix.Pdf.Internal.Objects
{
    internal partial class PdfDictionaryImpl
    {
        /// <summary>
        /// The first key whose value is the object, or a reference to it; null when none is.
        /// </summary>
        public string FindKeyFor(PdfObjectImpl obj)
        {
            if (obj == null)
                return null;

            foreach (string key in Keys)
            {
                PdfObjectImpl value = this[key];
                if (ReferenceEquals(value, obj))
                    return key;

                if (obj.Indirect && value.IsReference && value.ID == obj.ID && value.Generation == obj.Generation)
                    return key;
            }

            return null;
        }

        /// <summary>
        /// Adds (or replaces) every entry of the other dictionary, values shared, not copied.
        /// </summary>
        public void Add(PdfDictionaryImpl other)
        {
            foreach (string key in other.Keys)
                Add(key, other[key]);
        }
    }
}
