/*
 * Reads a zip archive embedded as a resource and exposes the samples it describes. The constructor
 * loads the archive into memory, opens it with ZipStorer and parses the samples.xml entry at once,
 * building Sample and Group objects whose source code and description texts come from other
 * entries of the same archive. ExtractSamples writes the entries the configuration does not
 * exclude to disk. ExtractSampleData copies the data folder into one flat directory. Lookups by
 * path ignore case and slash direction, and decoded texts are cached per path.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Xml;

using BitMiracle.Common.SampleBrowser.Properties;

namespace BitMiracle.Common.SampleBrowser
{
    internal class SampleExtractor : IDisposable
    {
        const string ConfigName = "samples.xml";

        /// <summary>
        /// getFile checks the start of each entry's bytes against these markers; on a match it
        /// skips them and decodes the rest from the matching encoding.
        /// </summary>
        static readonly byte[] UTF8Marker = { 0xEF, 0xBB, 0xBF };

        static readonly byte[] UnicodeMarker = { 0xFF, 0xFE };

        /// <summary>
        /// Holds the whole archive in memory and must stay open for as long as m_zipStorer is used.
        /// </summary>
        MemoryStream m_sourcesZip;
        ZipStorer m_zipStorer;
        /// <summary>
        /// Decoded file texts keyed by the path string passed to getFile, so each entry is
        /// extracted and decoded once per path.
        /// </summary>
        Dictionary<string, string> m_loadedSources = new Dictionary<string, string>();
        /// <summary>
        /// Every parsed sample in configuration order, including those outside any group; sorting a
        /// group does not reorder this list.
        /// </summary>
        List<Sample> m_samples = new List<Sample>();
        /// <summary>
        /// Both lists hold paths normalized by toLowerProcessed; an excluded file must match a
        /// whole entry name, while an excluded folder matches as a prefix.
        /// </summary>
        List<string> m_excludedFiles = new List<string>();
        List<string> m_excludedFolders = new List<string>();

        public SampleExtractor()
        {
            // Parsing runs during construction, so a missing or malformed configuration makes the
            // constructor throw.
            m_sourcesZip = new MemoryStream(Resources.SamplesArchive);
            m_zipStorer = ZipStorer.Open(m_sourcesZip, FileAccess.Read);
            loadSamples();
        }

        public void Dispose()
        {
            // The ZipStorer is closed first because it reads from m_sourcesZip.
            m_zipStorer.Dispose();
            m_sourcesZip.Dispose();
        }

        public ReadOnlyCollection<Sample> GetSamples()
        {
            return m_samples.AsReadOnly();
        }

        public void ExtractSampleData(string pathToDirectory)
        {
            if (!Directory.Exists(pathToDirectory))
                Directory.CreateDirectory(pathToDirectory);

            const string DataFolder = "Sample Data";
            string fullDataFolderPath = Path.Combine(pathToDirectory, DataFolder);
            if (Directory.Exists(fullDataFolderPath))
                Directory.Delete(fullDataFolderPath, true);

            Directory.CreateDirectory(fullDataFolderPath);

            foreach (ZipStorer.ZipFileEntry entry in filesInArchive())
            {
                // A raw, case-sensitive prefix test on the archive name. Matching files lose their
                // subfolders and land directly in the data folder, so 'Sample Data/x/a.txt' is
                // written as a.txt.
                if (entry.FilenameInZip.StartsWith(DataFolder))
                {
                    string fileName = Path.GetFileName(entry.FilenameInZip);
                    m_zipStorer.ExtractFile(entry, Path.Combine(fullDataFolderPath, fileName));
                }
            }
        }

        public void ExtractSamples(string pathToDirectory)
        {
            ExtractSamples(pathToDirectory, null);
        }

        public void ExtractSamples(string pathToDirectory, EventHandler<ExtractionProgress> progressChangedHandler)
        {
            if (!Directory.Exists(pathToDirectory))
                Directory.CreateDirectory(pathToDirectory);

            // The central directory is read once here, and the same list drives both the loop and
            // the total reported as progress.
            List<ZipStorer.ZipFileEntry> zipFilesEntries = filesInArchive();
            for (int i = 0; i < zipFilesEntries.Count; i++)
            {
                ZipStorer.ZipFileEntry entry = zipFilesEntries[i];
                // Normalized the same way as the exclusion lists, so 'Src\Bin\A.dll' becomes
                // 'src/bin/a.dll' and matches an excluded folder 'src/bin'.
                string loweredNormalizedEntryName = toLowerProcessed(entry.FilenameInZip);
                if (m_excludedFiles.Contains(loweredNormalizedEntryName))
                    continue;

                bool excluded = false;
                foreach (string excludedFolder in m_excludedFolders)
                {
                    if (loweredNormalizedEntryName.StartsWith(excludedFolder))
                    {
                        excluded = true;
                        break;
                    }
                }

                if (excluded)
                    continue;

                // The entry's own directory is created under the target first; for a folder entry
                // such as 'docs/' the file name is empty, so only the directory is made.
                string entryDirName = Path.GetDirectoryName(entry.FilenameInZip);
                string fullPath = Path.Combine(pathToDirectory, entryDirName);
                if (!Directory.Exists(fullPath))
                    Directory.CreateDirectory(fullPath);

                string onlyFileName = Path.GetFileName(entry.FilenameInZip);
                string fileFullPath = Path.Combine(fullPath, onlyFileName);

                // the actual file present, if the archive is built from file system.
                // otherwise the archive contains folder name as an entry which results in the last
                // icon disappearing in WinXP. Hence we need to exclude directories from the
                // list we extract
                if (onlyFileName != string.Empty)
                {
                    using (FileStream output = new FileStream(fileFullPath, FileMode.Create))
                    {
                        m_zipStorer.ExtractFile(entry, output);
                    }
                }

                // Sent for every entry that is not excluded, folder entries included, with the
                // zero-based index i as the count.
                notifyProgressChanged(progressChangedHandler, i, zipFilesEntries.Count);
            }
        }

        private void notifyProgressChanged(EventHandler<ExtractionProgress> progressChangedHandler, int numberOfExtractedFiles, int totalNumberOfFiles)
        {
            if (progressChangedHandler == null)
                return;

            ExtractionProgress args = new ExtractionProgress(numberOfExtractedFiles, totalNumberOfFiles);
            progressChangedHandler(this, args);
        }

        private string getSourceCode(string fileName)
        {
            return getFile(fileName, Encoding.UTF8);
        }

        private string getFile(string filePath, Encoding encoding)
        {
            if (filePath == null)
                throw new ArgumentNullException("filePath");

            // The cache is keyed by the exact path string, so the same file under a differently
            // cased or slashed path is extracted and decoded again.
            if (m_loadedSources.ContainsKey(filePath))
                return m_loadedSources[filePath];

            using (MemoryStream stream = getFileStream(filePath))
            {
                // Null when no archive entry matches the path; for the configuration file,
                // loadSamples reports this as InvalidDataException.
                if (stream == null)
                    return null;

                // GetBuffer returns the underlying array, which can be longer than the data, so
                // every decode below is bounded by stream.Length.
                byte[] buffer = stream.GetBuffer();
                string fileContent;
                if (startsWithMarker(buffer, UTF8Marker))
                {
                    int dataStartIndex = UTF8Marker.Length;
                    // The bytes after the marker are re-encoded into the requested encoding and
                    // then decoded with it; a 10-byte entry passes bytes 3 to 9, seven bytes in
                    // all.
                    byte[] converted = Encoding.Convert(Encoding.UTF8, encoding,
                                                        buffer, dataStartIndex, (int)stream.Length - dataStartIndex);
                    fileContent = encoding.GetString(converted);
                }
                else if (startsWithMarker(buffer, UnicodeMarker))
                {
                    int dataStartIndex = UnicodeMarker.Length;
                    byte[] converted = Encoding.Convert(Encoding.Unicode, encoding,
                                                        buffer, dataStartIndex, (int)stream.Length - dataStartIndex);
                    fileContent = encoding.GetString(converted);

                }
                else
                    fileContent = encoding.GetString(buffer, 0, (int)stream.Length);

                m_loadedSources.Add(filePath, fileContent);

                return fileContent;
            }
        }

        private void loadSamples()
        {
            // Configuration should be stored in ANSI (windows-1252)
            string fileContent = getFile(ConfigName, Encoding.GetEncoding(1252));
            if (string.IsNullOrEmpty(fileContent))
                throw new InvalidDataException("Internal file samples.xml is not found or has wrong format");

            XmlDocument samplesDoc = new XmlDocument();
            samplesDoc.XmlResolver = null;
            samplesDoc.LoadXml(fileContent);
            XmlNode root = samplesDoc.DocumentElement;
            // Children are dispatched by case-insensitive name; any other element, comment or text
            // node is ignored.
            foreach (XmlNode samplesSubNode in root.ChildNodes)
            {
                if (string.Compare(samplesSubNode.Name, "group", true) == 0)
                {
                    parseSamplesGroup(samplesSubNode);
                }
                else if (string.Compare(samplesSubNode.Name, "exclude", true) == 0)
                {
                    parseExclude(samplesSubNode);
                }
                else if (string.Compare(samplesSubNode.Name, "sample", true) == 0)
                {
                    parseSample(samplesSubNode, null);
                }
            }
        }

        private void parseExclude(XmlNode samplesSubNode)
        {
            XmlAttribute folderAttribute = samplesSubNode.Attributes["folder"];
            string excluded = toLowerProcessed(samplesSubNode.InnerText);
            // folder="true" in any case puts the entry in the prefix list, and a missing or
            // different value treats it as a single file.
            if (folderAttribute != null && folderAttribute.InnerText.ToLower() == "true")
                m_excludedFolders.Add(excluded);
            else
                m_excludedFiles.Add(excluded);
        }

        private void parseSamplesGroup(XmlNode samplesSubNode)
        {
            // Both the title and the description attributes are required, because a missing one
            // yields null and the InnerText access throws. The description attribute is an archive
            // path, and that file's text becomes the group description.
            string description = samplesSubNode.Attributes["description"].InnerText;
            Group group = new Group
            {
                Title = samplesSubNode.Attributes["title"].InnerText,
                Description = getDescription(description),
            };

            // Every child of a group element is parsed as a sample, whatever its name.
            foreach (XmlNode sampleNode in samplesSubNode.ChildNodes)
            {
                parseSample(sampleNode, group);
            }

            if (Configuration.SortSamplesAlphabetically)
               group.Samples.Sort(Sample.CompareAlphabetically);
        }

        private void parseSample(XmlNode sampleNode, Group group)
        {
            Sample sample = new Sample { Group = group };

            // getSubNodeValue returns string.Empty for a missing element, so absent optional
            // fields become empty strings rather than null.
            sample.Title = getSubNodeValue(sampleNode, "title") ?? string.Empty;

            // csharp names the C# source file inside the archive, and its directory becomes the
            // project path.
            string projectFileCSharp = getSubNodeValue(sampleNode, "csharp");
            if (string.IsNullOrEmpty(projectFileCSharp))
                throw new InvalidDataException("C# sample is missed but it's necessary");

            sample.SourceCodeCSharp = getSourceCode(projectFileCSharp);
            sample.PathToProjectCSharp = Path.GetDirectoryName(projectFileCSharp);
            sample.MainClass = getSubNodeValue(sampleNode, "classname");
            // Without classname the main class defaults to the C# file name, so
            // 'Samples/Hello/Hello.cs' gives 'Hello'.
            if (string.IsNullOrEmpty(sample.MainClass))
                sample.MainClass = Path.GetFileNameWithoutExtension(projectFileCSharp);

            string projectFileVb = getSubNodeValue(sampleNode, "vbnet");
            if (!string.IsNullOrEmpty(projectFileVb))
            {
                sample.SourceCodeVb = getSourceCode(projectFileVb);
                sample.PathToProjectVb = Path.GetDirectoryName(projectFileVb);
            }

            string descriptionFileName = getSubNodeValue(sampleNode, "description");
            if (!string.IsNullOrEmpty(descriptionFileName))
            {
                sample.PathToDescription = descriptionFileName;
                sample.Description = getDescription(descriptionFileName);
                // The short description is the first line of the description text. If the
                // description file is not in the archive, getFile returns null and StringReader
                // throws.
                sample.ShortDescription = getShortDescription(sample.Description);
            }

            // Only the presence of the element counts; its content is ignored.
            if (sampleNode.SelectSingleNode("useunicodefont") != null)
                sample.UseUnicodeFont = true;

            m_samples.Add(sample);

            if (group != null)
                group.Samples.Add(sample);
        }

        private string getSubNodeValue(XmlNode node, string subNodeName)
        {
            string lowered = subNodeName;
            // Selects a child element by name through XPath, so this match is case-sensitive,
            // unlike the root-level dispatch in loadSamples.
            XmlNode subNode = node.SelectSingleNode(lowered);
            if (subNode == null)
                return string.Empty;

            return subNode.InnerText;
        }

        private string getDescription(string pathToDescription)
        {
            return getFile(pathToDescription, Encoding.GetEncoding(1252));
        }

        private static string getShortDescription(string description)
        {
            using (StringReader reader = new StringReader(description))
            {
                return reader.ReadLine();
            }
        }

        private List<ZipStorer.ZipFileEntry> filesInArchive()
        {
            // Re-reads the central directory on each call, and getFileStream calls it for every
            // lookup.
            return m_zipStorer.ReadCentralDir();
        }

        private MemoryStream getFileStream(string filePath)
        {
            if (filePath == null)
                throw new ArgumentNullException("fileName");

            foreach (ZipStorer.ZipFileEntry entry in filesInArchive())
            {
                // The first entry whose normalized name matches wins, and the whole file is
                // extracted into a new MemoryStream.
                if (entryHasSpecifiedPath(entry, filePath))
                {
                    MemoryStream output = new MemoryStream();
                    m_zipStorer.ExtractFile(entry, output);
                    return output;
                }
            }

            return null;
        }

        private static bool entryHasSpecifiedPath(ZipStorer.ZipFileEntry entry, string filePath)
        {
            string entryFileName = toLowerProcessed(entry.FilenameInZip);
            string fileNameProcessed = toLowerProcessed(filePath);
            return entryFileName == fileNameProcessed;
        }

        private static string toLowerProcessed(string str)
        {
            return str.Replace('\\', '/').ToLower();
        }

        private static bool startsWithMarker(byte[] buffer, byte[] marker)
        {
            if (buffer.Length < marker.Length)
                return false;

            for (int i = 0; i < marker.Length; ++i)
            {
                if (buffer[i] != marker[i])
                    return false;
            }

            return true;
        }
    }
}
