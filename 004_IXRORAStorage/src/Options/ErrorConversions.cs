using System.Collections.Generic;

namespace IXRORA.Storage.Options
{
    /// <summary>
    /// Config class that represents the complete error conversions configuration.
    /// </summary>
    public class ErrorConversionConfig
    {
        /// <summary>
        /// Each entry pairs a set of software versions with the error code mapping that applies to
        /// them.
        /// </summary>
        public required List<ErrorConversion> Conversions { get; set; } = [];
    }

    /// <summary>
    /// Represents a set of error code conversions for specific versions.
    /// </summary>
    public class ErrorConversion
    {
        public List<string> SwVersions { get; init; } = [];
        public Dictionary<string, string> ErrorCodes { get; init; } = [];
    }
}
