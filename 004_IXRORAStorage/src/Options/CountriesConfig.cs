using System.Collections.Generic;

namespace IXRORA.Storage.Options
{
    /// <summary>
    /// Config for the supported countries.
    /// </summary>
    public class CountriesConfig
    {
        /// <summary>
        /// List of supported countries.
        /// </summary>
        public required IEnumerable<string> Countries { get; set; }

        /// <summary>
        /// Dictionary of localizations, languagecode is key, value is dictionary of country key and display value.
        /// </summary>
        public required Dictionary<string, Dictionary<string, string>> Localizations { get; set; }
    }
}
