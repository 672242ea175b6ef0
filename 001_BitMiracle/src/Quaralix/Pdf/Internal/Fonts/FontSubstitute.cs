using System.Collections.Generic;
using System.IO;

namespace BitMiracle.Quaralix.Pdf.Internal.Fonts
{
	/// <summary>
	/// Values 0 to 15 form four families of four styles each. LastSubstitute is one past the last
	/// and serves as the count.
	/// </summary>
	enum FontSubstitute
	{
		LiberationSerif_BoldItalic = 0,
		LiberationSerif_Bold = 1,
		LiberationSerif_Italic = 2,
		LiberationSerif_Regular = 3,

		LiberationSans_BoldItalic = 4,
		LiberationSans_Bold = 5,
		LiberationSans_Italic = 6,
		LiberationSans_Regular = 7,

		Times_BoldItalic = 8,
		Times_Bold = 9,
		Times_Italic = 10,
		Times_Roman = 11,

		Helvetica_BoldOblique = 12,
		Helvetica_Bold = 13,
		Helvetica_Oblique = 14,
		Helvetica = 15,

		/// <summary>
		/// Keep this last and equal to the number of substitutes.
		/// </summary>
		LastSubstitute = 16
	}

	/// <summary>
	/// The substitute fonts: the Liberation fonts of the system (metric-compatible with Times,
	/// Helvetica/Arial and Courier), found by file name under the system font folders.
	/// </summary>
	static partial class FontSubstitutes
	{
		private static readonly string[] FontFolders = new string[]
		{
			"/usr/share/fonts/truetype/liberation",
			"/usr/share/fonts/truetype/liberation2",
			"/usr/share/fonts",
			"/usr/local/share/fonts",
		};

		private static readonly Dictionary<string, byte[]> m_loaded = new Dictionary<string, byte[]>();

		public static FontSubstitute Select(bool serif, bool bold, bool italic)
		{
			int style = bold && italic ? 0 : bold ? 1 : italic ? 2 : 3;
			FontSubstitute family = serif ? FontSubstitute.LiberationSerif_BoldItalic : FontSubstitute.LiberationSans_BoldItalic;
			return (FontSubstitute)((int)family + style);
		}

		/// <summary>
		/// The bytes of the substitute's font file (Liberation Mono in the same style when
		/// <paramref name="fixedPitch"/>), or null when the file is not found.
		/// </summary>
		public static byte[] Load(FontSubstitute substitute, bool fixedPitch)
		{
			string fileName = getFileName(substitute, fixedPitch);
			lock (m_loaded)
			{
				byte[] bytes;
				if (m_loaded.TryGetValue(fileName, out bytes))
					return bytes;

				string path = find(fileName);
				bytes = path != null ? File.ReadAllBytes(path) : null;
				m_loaded[fileName] = bytes;
				return bytes;
			}
		}

		private static string getFileName(FontSubstitute substitute, bool fixedPitch)
		{
			int value = (int)substitute;
			string family = fixedPitch ? "LiberationMono" : ((value / 4) % 2 == 0 ? "LiberationSerif" : "LiberationSans");
			string[] styles = new string[] { "BoldItalic", "Bold", "Italic", "Regular" };
			return family + "-" + styles[value % 4] + ".ttf";
		}

		private static string find(string fileName)
		{
			foreach (string folder in FontFolders)
			{
				if (!Directory.Exists(folder))
					continue;

				try
				{
					foreach (string file in Directory.EnumerateFiles(folder, fileName, SearchOption.AllDirectories))
						return file;
				}
				catch (IOException)
				{
				}
				catch (System.UnauthorizedAccessException)
				{
				}
			}

			return null;
		}
	}
}
