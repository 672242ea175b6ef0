using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

using BitMiracle.Quaralix.Pdf.Internal.Core;
using BitMiracle.Quaralix.Pdf.Internal.Encryption;
using BitMiracle.Quaralix.Streams;

namespace BitMiracle.Quaralix.Pdf.Internal.Objects
{
    /// <summary>
    /// A dictionary object: name keys (kept without the slash) mapped to objects. Entries keep
    /// the order in which they were added. A value that is an indirect object is stored as a
    /// reference to it.
    /// </summary>
    internal partial class PdfDictionaryImpl : MutableObject
    {
        private const string UnexpectedStructureMessage =
            "Unexpected PDF structure. This exception usually indicates that PDF document is malformed but also may indicate a bug in Quaralix.Pdf library. Please send us a file for review.";

        private readonly List<string> m_keys = new List<string>();
        private readonly Dictionary<string, PdfObjectImpl> m_items = new Dictionary<string, PdfObjectImpl>();
        private bool m_writeUnEncrypted;

        public PdfDictionaryImpl()
        {
        }

        public override bool IsDictionary
        {
            get { return true; }
        }

        /// <summary>
        /// When set, the strings of this dictionary (and the data of a stream) are written in
        /// clear even when the document is encrypted, as for the encryption dictionary itself.
        /// </summary>
        public bool WriteUnEncrypted
        {
            get { return m_writeUnEncrypted; }
            set { m_writeUnEncrypted = value; }
        }

        public int Count
        {
            get { return m_keys.Count; }
        }

        /// <summary>
        /// The keys in the order the entries were added. This is a copy, so the dictionary may
        /// be changed while the keys are enumerated.
        /// </summary>
        public IList<string> Keys
        {
            get { return m_keys.ToArray(); }
        }

        /// <summary>
        /// The values in the order of <see cref="Keys"/> (a copy, like the keys).
        /// </summary>
        public IList<PdfObjectImpl> Values
        {
            get
            {
                PdfObjectImpl[] values = new PdfObjectImpl[m_keys.Count];
                for (int i = 0; i < values.Length; i++)
                    values[i] = m_items[m_keys[i]];

                return values;
            }
        }

        /// <summary>
        /// Gets the value stored for the key (a reference for an indirect value), or null when
        /// there is no such entry. Setting null removes the entry.
        /// </summary>
        public PdfObjectImpl this[string key]
        {
            get
            {
                PdfObjectImpl value;
                if (key != null && m_items.TryGetValue(key, out value))
                    return value;

                return null;
            }
            set
            {
                if (value == null)
                    RemoveItem(key);
                else
                    Add(key, value);
            }
        }

        public bool ContainsKey(string key)
        {
            return key != null && m_items.ContainsKey(key);
        }

        public bool ContainsItem(string key)
        {
            return ContainsKey(key);
        }

        /// <summary>
        /// Sets the value for the key, replacing an existing entry in its place.
        /// </summary>
        public void Add(string key, PdfObjectImpl value)
        {
            if (key == null)
                throw new ArgumentNullException("key");

            if (value == null)
                throw new ArgumentNullException("value");

            PdfObjectImpl item = ObjectUtils.ToIndirectIfPossible(value);
            if (!m_items.ContainsKey(key))
                m_keys.Add(key);

            m_items[key] = item;
            MarkSelfAndObject(item);
        }

        public void AddNumber(string key, long value)
        {
            Add(key, new PdfIntNumberImpl(value));
        }

        public void AddReal(string key, double value)
        {
            Add(key, new PdfRealNumberImpl(value));
        }

        public void AddName(string key, string value)
        {
            Add(key, PdfNameImpl.CreateFromRawValue(value));
        }

        public void AddString(string key, string value)
        {
            Add(key, new PdfStringImpl(value));
        }

        public void AddBoolean(string key, bool value)
        {
            Add(key, value ? PdfBooleanImpl.True : PdfBooleanImpl.False);
        }

        public void AddRectangle(string key, PdfBox box)
        {
            Add(key, PdfArrayImpl.FromBox(box));
        }

        /// <summary>
        /// Adds the entries parsed from "&lt;&lt; ... &gt;&gt;": the list alternates keys (names)
        /// and values. A freshly parsed dictionary counts as unmodified.
        /// </summary>
        public void AddRangeOfParsedObjects(List<PdfObjectImpl> objects)
        {
            for (int i = 0; i + 1 < objects.Count; i += 2)
            {
                PdfNameImpl name = objects[i] as PdfNameImpl;
                if (name == null)
                    continue;

                string key = name.Value;
                PdfObjectImpl item = ObjectUtils.ToIndirectIfPossible(objects[i + 1]);
                if (!m_items.ContainsKey(key))
                    m_keys.Add(key);

                m_items[key] = item;
                SetParentForObject(item);
            }

            m_modified = false;
        }

        /// <summary>
        /// Removes the entry; returns false when there was none.
        /// </summary>
        public bool RemoveItem(string key)
        {
            if (key == null || !m_items.Remove(key))
                return false;

            m_keys.Remove(key);
            SetModified();
            return true;
        }

        public void Clear()
        {
            m_keys.Clear();
            m_items.Clear();
            SetModified();
        }

        /// <summary>
        /// Returns the value for the key with a reference resolved, or null when the entry is
        /// missing.
        /// </summary>
        public PdfObjectImpl GetDirect(string key, ICore provider)
        {
            PdfObjectImpl value = this[key];
            if (value == null)
                return null;

            return provider.GetDirectObject(value);
        }

        public PdfDictionaryImpl GetDictionary(string key, ICore provider)
        {
            PdfObjectImpl value = this[key];
            return value != null ? provider.GetDictionary(value) : null;
        }

        public PdfStreamImpl GetStream(string key, ICore provider)
        {
            PdfObjectImpl value = this[key];
            return value != null ? provider.GetStream(value) : null;
        }

        public PdfArrayImpl GetArray(string key, ICore provider)
        {
            PdfObjectImpl value = this[key];
            return value != null ? provider.GetArray(value) : null;
        }

        public PdfNumberImpl GetNumber(string key, ICore provider)
        {
            PdfObjectImpl value = this[key];
            return value != null ? provider.GetNumber(value) : null;
        }

        public PdfNameImpl GetName(string key, ICore provider)
        {
            PdfObjectImpl value = this[key];
            return value != null ? provider.GetName(value) : null;
        }

        public PdfStringImpl GetString(string key, ICore provider)
        {
            PdfObjectImpl value = this[key];
            return value != null ? provider.GetString(value) : null;
        }

        public PdfBooleanImpl GetBool(string key, ICore provider)
        {
            PdfObjectImpl value = this[key];
            return value != null ? provider.GetBool(value) : null;
        }

        /// <summary>
        /// Returns the value of a name entry, or null when the entry is missing or not a name.
        /// </summary>
        public string GetNameValue(string key, ICore provider)
        {
            PdfNameImpl name = GetName(key, provider);
            return name != null ? name.Value : null;
        }

        public int GetOptionalInteger(string key, int defaultValue, ICore provider)
        {
            PdfNumberImpl number = GetNumber(key, provider);
            return number != null ? (int)number.IntValue : defaultValue;
        }

        public double GetOptionalNumber(string key, double defaultValue, ICore provider)
        {
            PdfNumberImpl number = GetNumber(key, provider);
            return number != null ? number.RealValue : defaultValue;
        }

        public bool GetOptionalBoolean(string key, bool defaultValue, ICore provider)
        {
            PdfBooleanImpl value = GetBool(key, provider);
            return value != null ? value.Value : defaultValue;
        }

        /// <summary>
        /// Returns the value for the key; a missing entry is a structure error.
        /// </summary>
        public PdfObjectImpl GetRequired(string key)
        {
            return GetRequired(key, null);
        }

        /// <summary>
        /// Returns the value for the key; a missing entry is added to the problems, then thrown
        /// as a structure error.
        /// </summary>
        public PdfObjectImpl GetRequired(string key, DocumentProblems problems)
        {
            PdfObjectImpl value = this[key];
            if (value == null)
            {
                if (problems != null)
                    problems.Add(this, "Missing required key {0}.", key);

                throw new UnexpectedStructureException(UnexpectedStructureMessage);
            }

            return value;
        }

        public double GetRequiredNumber(string key, ICore provider)
        {
            return GetRequiredNumber(key, provider, null);
        }

        public double GetRequiredNumber(string key, ICore provider, DocumentProblems problems)
        {
            PdfNumberImpl number = provider.GetNumber(GetRequired(key, problems));
            if (number == null)
            {
                if (problems != null)
                    problems.Add(this, "Value for {0} key must be a number", key);

                throw new UnexpectedStructureException(UnexpectedStructureMessage);
            }

            return number.RealValue;
        }

        public PdfArrayImpl GetRequiredArray(string key, ICore provider)
        {
            PdfArrayImpl array = provider.GetArray(GetRequired(key));
            if (array == null)
                throw new UnexpectedStructureException(UnexpectedStructureMessage);

            return array;
        }

        public PdfDictionaryImpl GetRequiredDictionary(string key, ICore provider)
        {
            PdfDictionaryImpl dict = provider.GetDictionary(GetRequired(key));
            if (dict == null)
                throw new UnexpectedStructureException(UnexpectedStructureMessage);

            return dict;
        }

        public string GetRequiredName(string key, ICore provider)
        {
            PdfNameImpl name = provider.GetName(GetRequired(key));
            if (name == null)
                throw new UnexpectedStructureException(UnexpectedStructureMessage);

            return name.Value;
        }

        /// <summary>
        /// Replaces the entries with copies of the entries of <paramref name="other"/>, made
        /// through <paramref name="copiedObjects"/> (values are resolved in the source document;
        /// indirect ones are copied once and referenced).
        /// </summary>
        public void Assign(PdfDictionaryImpl other, CopiedIndirectObjects copiedObjects)
        {
            m_keys.Clear();
            m_items.Clear();
            m_writeUnEncrypted = other.m_writeUnEncrypted;

            foreach (string key in other.m_keys)
            {
                PdfObjectImpl direct = copiedObjects.Source.GetDirectObject(other.m_items[key]);
                if (direct == null)
                    continue;

                PdfObjectImpl item = ObjectUtils.ToIndirectIfPossible(copiedObjects.GetOrCopy<PdfObjectImpl>(direct));
                m_keys.Add(key);
                m_items[key] = item;
                SetParentForObject(item);
            }

            SetModified();
        }

        /// <summary>
        /// Replaces the entries with those of <paramref name="other"/>; the values themselves are
        /// shared, not copied.
        /// </summary>
        public void ShallowAssign(PdfDictionaryImpl other)
        {
            m_keys.Clear();
            m_items.Clear();
            foreach (string key in other.m_keys)
            {
                m_keys.Add(key);
                m_items[key] = other.m_items[key];
            }

            m_writeUnEncrypted = other.m_writeUnEncrypted;
            SetModified();
        }

        public override PdfObjectImpl Clone(CopiedIndirectObjects copiedObjects)
        {
            PdfDictionaryImpl copy = new PdfDictionaryImpl();
            // Registered before the values are copied, so a cycle back to this dictionary finds
            // the copy.
            if (Indirect)
                copiedObjects.Add(ID, copy);

            copy.Assign(this, copiedObjects);
            return copy;
        }

        public override void GetIndirectReferences(IndirectObjects refs)
        {
            ObjectUtils.GetIndirectReferences(Values, refs);
        }

        /// <summary>
        /// Hashes the keys and values; the order of the entries does not matter, as for
        /// <see cref="PdfObjectImpl.IsEqualTo"/>.
        /// </summary>
        public override int CalculateHashCode(ICore provider)
        {
            int hash = 17;
            unchecked
            {
                hash = hash * 23 + m_keys.Count;
                int entries = 0;
                foreach (string key in m_keys)
                {
                    int entryHash = UpdateHashCodeWithObjectHasCode(provider, key.GetHashCode(), m_items[key]);
                    entries += entryHash;
                }

                return hash * 23 + entries;
            }
        }

        public override void Write(SaveContext context)
        {
            Encryptor currentEncryptor = context.Encryptor;
            if (m_writeUnEncrypted)
                context.Encryptor = null;

            try
            {
                Stream output = context.Stream;
                output.Write(StringBytes.LeftAngleBrackets, 0, StringBytes.LeftAngleBrackets.Length);
                if (context.WithFormatting)
                    output.WriteByte((byte)'\n');

                foreach (string key in m_keys)
                {
                    PdfObjectImpl value = ObjectUtils.ToIndirectIfPossible(m_items[key]);

                    output.WriteByte(StringBytes.ForwardSlash);
                    output.WriteAscii(StringUtils.ToEscapeName(key));

                    // Without formatting a space is only needed where the value would otherwise
                    // run into the key: names, arrays, dictionaries and strings start with a
                    // delimiter.
                    if (context.WithFormatting || !startsWithDelimiter(value))
                        output.WriteByte((byte)' ');

                    value.Write(context);

                    if (context.WithFormatting)
                        output.WriteByte((byte)'\n');
                }

                output.Write(StringBytes.RightAngleBrackets, 0, StringBytes.RightAngleBrackets.Length);
            }
            finally
            {
                context.Encryptor = currentEncryptor;
            }
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<<");
            foreach (string key in m_keys)
            {
                sb.Append(" /");
                sb.Append(key);
                sb.Append(' ');
                sb.Append(m_items[key]);
            }

            sb.Append(" >>");
            return sb.ToString();
        }

        /// <summary>
        /// Two dictionaries are equal when they have the same keys with equal values (see
        /// <see cref="ObjectUtils.AreEqual"/>). The data of streams is not compared here.
        /// </summary>
        protected override bool isEqualToImpl(PdfObjectImpl other)
        {
            PdfDictionaryImpl otherDict = other as PdfDictionaryImpl;
            if (otherDict == null || otherDict.m_keys.Count != m_keys.Count)
                return false;

            foreach (string key in m_keys)
            {
                PdfObjectImpl otherValue;
                if (!otherDict.m_items.TryGetValue(key, out otherValue))
                    return false;

                if (!ObjectUtils.AreEqual(m_items[key], otherValue))
                    return false;
            }

            return true;
        }

        private static bool startsWithDelimiter(PdfObjectImpl value)
        {
            return value.IsName || value.IsArray || value.IsDictionary || value.IsString;
        }
    }
}
