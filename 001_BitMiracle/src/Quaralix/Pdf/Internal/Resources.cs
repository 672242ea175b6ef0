using System.IO;

namespace BitMiracle.Quaralix.Pdf.Internal
{
    /// <summary>
    /// Data files embedded in the assembly (see the EmbeddedResource items of the project).
    /// </summary>
    internal static partial class Resources
    {
        /// <summary>
        /// The sRGB ICC colour profile.
        /// </summary>
        public static byte[] sRGB_Color_Space_Profile
        {
            get { return getBytes("sRGB.icc"); }
        }

        /// <summary>
        /// The Adobe RGB (1998) ICC colour profile.
        /// </summary>
        public static byte[] AdobeRGB1998
        {
            get { return getBytes("AdobeRGB1998.icc"); }
        }

        /// <summary>
        /// Returns a new array on each call, so callers may keep or change it.
        /// </summary>
        private static byte[] getBytes(string name)
        {
            using (Stream stream = typeof(Resources).Assembly.GetManifestResourceStream(name))
            using (MemoryStream bytes = new MemoryStream())
            {
                stream.CopyTo(bytes);
                return bytes.ToArray();
            }
        }
    }
}
