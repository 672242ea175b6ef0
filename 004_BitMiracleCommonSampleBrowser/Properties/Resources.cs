/*
 * Gives typed access to the assembly's embedded resources. One ResourceManager is created on first
 * use, and each property looks up its entry by name and casts it to a byte array or a bitmap.
 */
namespace BitMiracle.Common.SampleBrowser.Properties
{
    /// <summary>
    /// The resources of Resources.resx: the samples archive and the arrow images.
    /// </summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                    resourceMan = new global::System.Resources.ResourceManager("BitMiracle.Common.SampleBrowser.Properties.Resources", typeof(Resources).Assembly);

                return resourceMan;
            }
        }

        /// <summary>
        /// The ZIP archive built from the Samples folder.
        /// </summary>
        internal static byte[] SamplesArchive
        {
            // GetObject returns null for a name that is not in the resources, and the cast passes
            // that null through instead of throwing.
            get { return ((byte[])(ResourceManager.GetObject("SamplesArchive"))); }
        }

        internal static global::System.Drawing.Bitmap DownArrow
        {
            get { return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("DownArrow"))); }
        }

        internal static global::System.Drawing.Bitmap UpArrow
        {
            get { return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("UpArrow"))); }
        }
    }
}
