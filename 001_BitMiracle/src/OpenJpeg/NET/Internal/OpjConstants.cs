namespace BitMiracle.OpenJpeg.NET.Internal
{
    internal class OpjConstants
    {
        public const uint OPJ_PATH_LEN = 4096; /*!< Maximum allowed size for filenames */
        public const uint OPJ_J2K_MAXRLVLS = 33; /*!< Number of maximum resolution level authorized */
        /// <summary>
        /// Example: 33 levels give 3 * 33 - 2 = 97 sub-bands, which is one LL band plus three for
        /// each of the 32 further levels.
        /// </summary>
        public const uint OPJ_J2K_MAXBANDS = (3 * OPJ_J2K_MAXRLVLS - 2); /*!< Number of maximum sub-band linked to number of resolution level */
    }
}
