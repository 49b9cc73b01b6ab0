using IXRORA.Common;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Microsoft.Extensions.Configuration;
using System.Text.Json.Serialization;

namespace IXRORA.Storage.Options
{
    public class ProductConfig
    {
        /// <summary>
        /// Version of this model's shape, kept apart from Version, which is the version of the
        /// loaded content.
        /// </summary>
        public const string ModelVersion = "1.0.0";

        public ToolInfo ToolInfo { get; set; }
        /// <summary>
        /// Public readonly field, so it is set from ModelVersion on creation and never replaced
        /// afterwards.
        /// </summary>
        public readonly Revision Revision = new(ModelVersion);
        [Required]
        public string Version { get; set; } = "0.0.0";

        [ConfigurationKeyName("application")]
        [JsonPropertyName("application")]
        public ApplicationConfig ApplicationConfig { get; set; } = new ApplicationConfig();

        public List<ProductIdConversion> ProductIdConversions { get; set; } = new List<ProductIdConversion>();

        public List<BoxSubTypeConversion> BoxSubTypeConversions { get; set; } = new List<BoxSubTypeConversion>();

        public List<ApiConversion> ApiConversions { get; set; } = new List<ApiConversion>();

        public Dictionary<string, ViewAction> ViewActions { get; set; } = new Dictionary<string, ViewAction>();

        public Dictionary<string, ViewParameter> ViewParameters { get; set; } = new Dictionary<string, ViewParameter>();

        public List<ViewConfig> Views { get; set; } = new List<ViewConfig>();

        public ExternalLinks ExternalLinks { get; set; } = new ExternalLinks();

        /// <summary>
        /// This address is the default, used only when the loaded config sets no UserFeedback.
        /// </summary>
        public UserFeedback UserFeedback { get; set; } = new UserFeedback()
        {
            EmailAddress = "installersupport@vendor.example"
        };

        public Dictionary<string, Localization> Localizations { get; set; } = new Dictionary<string, Localization>();

        public List<string> Locales { get; set; } = new List<string>();

        public Dictionary<string, TerminalApiRulesMap> TerminalApiRules { get; set; } = new Dictionary<string, TerminalApiRulesMap>();
        public Dictionary<string, List<ApiRule>> ViewApiRules { get; set; } = new Dictionary<string, List<ApiRule>>();
    }

    public class ApplicationConfig
    {
        /// <summary>
        /// Each switch is off unless the config turns it on. The configuration key name and the
        /// JSON name must stay the same so both loaders read the same key.
        /// </summary>
        [ConfigurationKeyName("enableTerminalLogging")]
        [JsonPropertyName("enableTerminalLogging")]
        public bool IsTerminalLoggingEnabled { get; set; } = false;
        [ConfigurationKeyName("enableUploadTerminalLog")]
        [JsonPropertyName("enableUploadTerminalLog")]
        public bool IsTerminalLogUploadEnabled { get; set; } = false;

        public List<string> ComPortWhiteList { get; set; } = new List<string>();
    }

    /// <summary>
    /// Represents a conversion between a product ID and a box name, box subtype and API conversion names.
    /// This allows the client to use the appropriate Service Port UI settings and box subtype display names for specific products.
    /// </summary>
    public class ProductIdConversion
    {
        /// <summary>
        /// The productId to convert
        /// </summary>
        [Required]
        public required int ProductId { get; set; }

        /// <summary>
        /// The boxname to convert.
        /// Will be converted to upper case to enforce consistency, eg. ESP-BOX3.
        /// </summary>
        private string _boxName = string.Empty;
        /// <summary>
        /// Stored in upper case, so lookups compare against the upper-case form. Assigning null
        /// throws in ToUpper.
        /// </summary>
        [Required]
        public required string BoxName
        {
            get => _boxName;
            set
            {
                _boxName = value.ToUpper();
            }
        }

        /// <summary>
        /// The BoxsubtypeConversion used by this box. The value maps to the name of an entry in the BoxSubTypeConversions list
        /// </summary>
        [Required]
        public required string BoxSubTypeConversion { get; set; }

        /// <summary>
        /// The API conversion used by this box. The value maps to the name of an entry in the ApiConversions list
        /// </summary>
        [Required]
        public required string ApiConversion { get; set; }
    }

    /// <summary>
    /// Represents a conversion between box subtypes and their display names.
    /// </summary>
    public class BoxSubTypeConversion
    {
        /// <summary>
        /// Name of the box subtype.
        /// </summary>
        [Required]
        public required string Name { get; set; }

        /// <summary>
        /// Map of box subtype codes to their names.
        /// </summary>
        [Required]
        public required Dictionary<int, string> SubTypeMap { get; set; } = new Dictionary<int, string>();
    }

    /// <summary>
    /// Represents a conversion between API urls and implementation.
    /// </summary>
    public class ApiConversion
    {
        /// <summary>
        /// Name of the API conversion.
        /// </summary>
        [Required]
        public required string Name { get; set; }

        /// <summary>
        /// Nested maps keyed by string, with a list of serial commands at the innermost level.
        /// </summary>
        [Required]
        public required Dictionary<string, Dictionary<string, List<SerialCommandConfig>>> UrlMapping { get; set; } = new Dictionary<string, Dictionary<string, List<SerialCommandConfig>>>();
    }
}
