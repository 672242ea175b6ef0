using System;

namespace BitMiracle.Quaralix
{
    /// <summary>
    /// Takes licence keys for the library.
    /// </summary>
    public static partial class LicenseManager
    {
        /// <summary>
        /// Adds a licence key. No key is accepted.
        /// </summary>
        /// <param name="licenseData">The licence key.</param>
        /// <exception cref="ArgumentException">Always: the key is not valid.</exception>
        public static void AddLicenseData(string licenseData)
        {
            throw new ArgumentException("The license key is not valid.", nameof(licenseData));
        }
    }
}
