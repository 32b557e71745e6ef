using System.Collections.Generic;

namespace Mimebex.Licensing.Models
{
    /// <summary>
    /// Represents an abstract license for a product.
    /// </summary>
    public abstract class LicenseBase
    {
        /// <summary>
        /// The set is fixed after construction, but its entries can still be added or changed.
        /// </summary>
        public Dictionary<string, string> Features { get; }

        protected LicenseBase()
        {
            Features = new Dictionary<string, string>();
        }

        /// <summary>
        /// Checks whether this license is valid, e.g. properties are set correctly and if it is not expired (if time-limited).
        /// </summary>
        /// <returns>true if valid</returns>
        public abstract bool IsValid();

        /// <summary>
        /// Unlike the indexer, this returns defaultValue for a missing name instead of throwing.
        /// </summary>
        public string GetFeature(string featureName, string defaultValue)
        {
            if (Features.ContainsKey(featureName))
            {
                return Features[featureName];
            }

            return defaultValue;
        }
    }
}
