/*
 * Exposes the document information dictionary as typed properties over one dictionary. Text
 * entries go through getText and setText. The creation and modification dates go through getDate
 * and setDate, which convert between DateTime and the encoded date string using StringUtils. Every
 * read and write goes straight to the wrapped dictionary, so the class caches no values of its
 * own. The public PdfInfo counterpart is built from this instance by a factory delegate handed to
 * PublicMapper.
 */
using System;

using BitMiracle.Quaralix.Pdf.Internal.Objects;
using BitMiracle.Quaralix.Pdf.PublicToInternal;

namespace BitMiracle.Quaralix.Pdf.Internal
{
    /// <summary>
    /// The document information dictionary (the trailer's Info). Text entries read as null when
    /// absent; setting null or an empty string removes the entry.
    /// </summary>
    internal partial class InfoImpl
    {
        private readonly ICore m_provider;
        private readonly PdfDictionaryImpl m_dictionary;
        private readonly PublicMapper<PdfInfo> m_publicMapper;

        public InfoImpl(ICore provider, PdfDictionaryImpl dictionary)
        {
            // Only the dictionary is checked; a null provider is accepted here and would fail on
            // the first read of an entry.
            if (dictionary == null)
                throw new ArgumentNullException("dictionary");

            m_provider = provider;
            m_dictionary = dictionary;
            // The delegate captures this instance, so the public PdfInfo wraps the same dictionary
            // that the properties read and write.
            m_publicMapper = new PublicMapper<PdfInfo>(delegate()
            {
                return new PdfInfo(this);
            });
        }

        public PdfDictionaryImpl Dictionary
        {
            get { return m_dictionary; }
        }

        public PdfInfo Public
        {
            get { return m_publicMapper.Public; }
        }

        public string Title
        {
            get { return getText("Title"); }
            set { setText("Title", value); }
        }

        public string Author
        {
            get { return getText("Author"); }
            set { setText("Author", value); }
        }

        public string Subject
        {
            get { return getText("Subject"); }
            set { setText("Subject", value); }
        }

        public string Keywords
        {
            get { return getText("Keywords"); }
            set { setText("Keywords", value); }
        }

        public string Creator
        {
            get { return getText("Creator"); }
            set { setText("Creator", value); }
        }

        public string Producer
        {
            get { return getText("Producer"); }
            set { setText("Producer", value); }
        }

        public DateTime? CreationDate
        {
            get { return getDate("CreationDate"); }
            set { setDate("CreationDate", value); }
        }

        public DateTime? ModificationDate
        {
            // The property name and the dictionary key differ here: the entry is stored under
            // "ModDate".
            get { return getDate("ModDate"); }
            set { setDate("ModDate", value); }
        }

        private string getText(string key)
        {
            PdfStringImpl value = m_provider.GetString(m_dictionary[key]);
            // A null from GetString is reported as an absent entry, so the getter returns null
            // rather than throwing.
            if (value == null)
                return null;

            return value.Value;
        }

        private void setText(string key, string value)
        {
            // An empty string is never stored, so after setting "" the getter returns null rather
            // than an empty string.
            if (string.IsNullOrEmpty(value))
                m_dictionary.RemoveItem(key);
            else
                m_dictionary.Add(key, new PdfStringImpl(value));
        }

        /// <summary>
        /// A date that can't be read comes back as null; others come back in UTC.
        /// </summary>
        private DateTime? getDate(string key)
        {
            PdfStringImpl value = m_provider.GetString(m_dictionary[key]);
            // TrimStart drops any leading run of 'D' and ':' characters. Fewer than four
            // characters left cannot hold a year, so the date reads as null; for example "D:20"
            // leaves "20".
            if (value == null || value.Value == null || value.Value.TrimStart('D', ':').Length < 4)
                return null;

            DateTime date = StringUtils.DecodeInfoTime(value.Value);
            // DecodeInfoTime signals a string it cannot parse with DateTime.MinValue, and that
            // value is turned into null here.
            if (date == DateTime.MinValue)
                return null;

            return date;
        }

        private void setDate(string key, DateTime? value)
        {
            // Null removes the entry, which mirrors what setText does for null and empty text.
            if (value == null)
                m_dictionary.RemoveItem(key);
            else
            {
                // The date is written in local time with the local offset.
                DateTime local = value.Value.Kind == DateTimeKind.Utc ? value.Value.ToLocalTime() : value.Value;
                // A value of Local or Unspecified kind is encoded as it is; only a UTC value was
                // converted to local time above.
                m_dictionary.Add(key, new PdfStringImpl(StringUtils.EncodeTimeForInfo(local)));
            }
        }
    }
}
