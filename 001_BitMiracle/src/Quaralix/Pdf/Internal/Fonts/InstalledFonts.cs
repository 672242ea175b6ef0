using System;
using System.Collections.Generic;
using System.IO;

namespace BitMiracle.Quaralix.Pdf.Internal.Fonts
{
    /// <summary>
    /// Finds the fonts installed on this system: the TrueType and OpenType files (.ttf, .otf,
    /// .ttc) in the system's and the user's font folders, by the family names in their name
    /// tables. The folders are read once.
    /// </summary>
    internal static partial class InstalledFonts
    {
        private static readonly object s_lock = new object();
        private static List<FontFaceInfo> s_faces;

        /// <summary>
        /// The data of the installed font of the family and style: a face with exactly that style
        /// when there is one, otherwise the family's face closest to it. Null when the family is
        /// not installed.
        /// </summary>
        public static byte[] Load(string familyName, bool bold, bool italic)
        {
            FontFaceInfo face = find(familyName, bold, italic);
            if (face == null)
                return null;

            byte[] data = File.ReadAllBytes(face.FileName);
            if (face.FaceIndex == 0)
                return data;

            return TrueTypeSubsetter.GetWholeFont(TrueTypeFont.Load(data, face.FaceIndex));
        }

        /// <summary>
        /// The installed face of the family and style, or the family's face closest to that style;
        /// null when no installed font has the family name. Family names compare ignoring case; a
        /// face's own family name matches before its typographic family name.
        /// </summary>
        private static FontFaceInfo find(string familyName, bool bold, bool italic)
        {
            if (string.IsNullOrEmpty(familyName))
                return null;

            FontFaceInfo best = null;
            int bestScore = int.MinValue;
            foreach (FontFaceInfo face in getFaces())
            {
                int score;
                if (string.Equals(face.FamilyName, familyName, StringComparison.OrdinalIgnoreCase))
                    score = 8;
                else if (string.Equals(face.TypographicFamilyName, familyName, StringComparison.OrdinalIgnoreCase))
                    score = 0;
                else
                    continue;

                if (face.Bold == bold)
                    score += 2;

                if (face.Italic == italic)
                    score += 4;

                if (score > bestScore)
                {
                    best = face;
                    bestScore = score;
                }
            }

            return best;
        }

        private static List<FontFaceInfo> getFaces()
        {
            lock (s_lock)
            {
                if (s_faces == null)
                    s_faces = scanFolders();

                return s_faces;
            }
        }

        private static List<FontFaceInfo> scanFolders()
        {
            List<string> folders = new List<string>();
            string windowsFonts = Environment.GetFolderPath(Environment.SpecialFolder.Fonts);
            if (!string.IsNullOrEmpty(windowsFonts))
                folders.Add(windowsFonts);

            string home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            if (!string.IsNullOrEmpty(home))
            {
                folders.Add(Path.Combine(home, ".fonts"));
                folders.Add(Path.Combine(home, Path.Combine(".local", Path.Combine("share", "fonts"))));
            }

            folders.Add("/usr/share/fonts");
            folders.Add("/usr/local/share/fonts");
            folders.Add("/Library/Fonts");
            folders.Add("/System/Library/Fonts");

            List<FontFaceInfo> faces = new List<FontFaceInfo>();
            HashSet<string> seen = new HashSet<string>(StringComparer.Ordinal);
            foreach (string folder in folders)
            {
                if (!Directory.Exists(folder))
                    continue;

                string[] files;
                try
                {
                    files = Directory.GetFiles(folder, "*", SearchOption.AllDirectories);
                }
                catch (Exception)
                {
                    continue;
                }

                Array.Sort(files, StringComparer.Ordinal);
                foreach (string file in files)
                {
                    string extension = Path.GetExtension(file).ToLowerInvariant();
                    if (extension != ".ttf" && extension != ".otf" && extension != ".ttc")
                        continue;

                    string fullPath = Path.GetFullPath(file);
                    if (!seen.Add(fullPath))
                        continue;

                    try
                    {
                        faces.AddRange(TrueTypeFont.ReadFaces(fullPath));
                    }
                    catch (Exception)
                    {
                        // A file that is not a readable font is skipped.
                    }
                }
            }

            return faces;
        }
    }
}
