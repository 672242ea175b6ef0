// Stand-in for ZipStorer, a small outside ZIP reader/writer class used by the sample browser. It
// offers the members SampleExtractor calls and does the reading over
// System.IO.Compression.ZipArchive.
using System.Collections.Generic;

namespace System.IO.Compression
{
    /// <summary>
    /// Reads the entries of a ZIP archive held in a stream. The stream stays open after Dispose;
    /// its owner closes it.
    /// </summary>
    public class ZipStorer : IDisposable
    {
        /// <summary>
        /// One entry of the archive's central directory.
        /// </summary>
        public class ZipFileEntry
        {
            internal ZipArchiveEntry m_entry;

            /// <summary>
            /// The entry's path inside the archive, with '/' between folders. A folder entry ends
            /// with '/'.
            /// </summary>
            public string FilenameInZip;
        }

        private ZipArchive m_archive;

        private ZipStorer(ZipArchive archive)
        {
            m_archive = archive;
        }

        /// <summary>
        /// Opens an archive from a readable, seekable stream. Only FileAccess.Read is supported.
        /// </summary>
        public static ZipStorer Open(Stream stream, FileAccess access)
        {
            if (access != FileAccess.Read)
                throw new NotSupportedException("Only reading of an archive is supported");

            return new ZipStorer(new ZipArchive(stream, ZipArchiveMode.Read, true));
        }

        /// <summary>
        /// Lists the entries in the order of the central directory, folder entries included.
        /// </summary>
        public List<ZipFileEntry> ReadCentralDir()
        {
            var entries = new List<ZipFileEntry>();
            foreach (ZipArchiveEntry entry in m_archive.Entries)
                entries.Add(new ZipFileEntry { m_entry = entry, FilenameInZip = entry.FullName });

            return entries;
        }

        /// <summary>
        /// Writes the entry to a file, replacing an existing file. Returns false, writing nothing,
        /// for a folder entry or when the target is an existing folder.
        /// </summary>
        public bool ExtractFile(ZipFileEntry entry, string filename)
        {
            if (entry.FilenameInZip.EndsWith("/") || Directory.Exists(filename))
                return false;

            using (FileStream output = new FileStream(filename, FileMode.Create))
                return ExtractFile(entry, output);
        }

        /// <summary>
        /// Appends the entry's uncompressed bytes to the stream. A folder entry writes nothing.
        /// </summary>
        public bool ExtractFile(ZipFileEntry entry, Stream stream)
        {
            using (Stream input = entry.m_entry.Open())
                input.CopyTo(stream);

            return true;
        }

        public void Dispose()
        {
            m_archive.Dispose();
        }
    }
}
