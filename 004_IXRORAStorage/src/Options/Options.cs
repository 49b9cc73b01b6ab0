using IXRORA.Storage.Models;
using Microsoft.Extensions.Configuration;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace IXRORA.Storage.Options {

    /// <summary>
    /// Configuration for serial terminal commands
    /// </summary>
    public class SerialCommandConfig {
        /// <summary>
        /// Serial command
        /// </summary>
        [Required]
        public required string Command { get; set; }
        /// <summary>
        /// Name of API on the device the command is for. Can be left empty for command with instable behaviour. With empty ApiName command is sent to device but no response is parsed.
        /// </summary>
        public string ApiName { get; set; }
        /// <summary>
        /// Number of command retries in case of failure/timeout
        /// </summary>
        public int RetryCount { get; set; } = 3;
        /// <summary>
        /// Serial expected timeout in milliseconds
        /// </summary>
        public int TimeOut { get; set; } = 30000;
    }

    /// <summary>
    /// Configuration for terminal view action.
    /// Specified API is added to the body of GetView request.
    /// </summary>
    public class ViewAction {
        /// <summary>
        /// API path
        /// </summary>
        [Required]
        public required string ApiPath { get; set; }
        /// <summary>
        /// API that will be added to the body of GetView request
        /// </summary>
        [Required]
        public required string ApiName { get; set; }
        /// <summary>
        /// To be used just to define API aliases in new Nornetix API standard
        /// </summary>
        public object ApiVal { get; set; }
    }

    /// <summary>
    /// Configuration for terminal view parameter
    /// </summary>
    public class ViewParameter {
        /// <summary>
        /// Type names a view parameter can carry. Config values are compared against these exact
        /// lowercase strings, so renaming one here changes which entries match.
        /// </summary>
        public const string ENUMERATION_TYPE = "enumeration";
        public const string STRING_TYPE = "string";
        public const string NUMERIC_TYPE = "numeric";
        public const string BOOLEAN_TYPE = "boolean";
        public const string MAPPING_TYPE = "mapping";
        public const string RANGE_MAP_TYPE = "range_map";
        public const string TIME_TYPE = "time";
        public const string TIME_OF_DAY_TYPE = "time_of_day";
        public const string IPV4_TYPE = "ipv4";
        /// <summary>
        /// If not defined UI will use ApiPath for display 
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// API path used to get parameter value and send update to the device
        /// </summary>
        [Required]
        public required string ApiPath { get; set; }
        /// <summary>
        /// API body for UserAction type API
        /// </summary>
        [Required]
        public required string ApiBody { get; set; }
        /// <summary>
        /// Terminal API type -> ViewParameterType e.g. Parameter -> Sensor
        /// </summary>
        [Required]
        public required string ApiType { get; set; }
        /// <summary>
        /// If defined value will be multiplied with this value before being displayed in UI 
        /// </summary>
        public double ValueFactor { get; set; } = 1;
        /// <summary>
        /// If defined value will be added by this value before being displayed in UI
        /// </summary>
        public double ValueOffset { get; set; } = 0;
    }

    /// <summary>
    /// Link names map to URLs. HELP and TOOL_UPDATE are the keys this code names; a link missing
    /// from config is simply absent from the dictionary.
    /// </summary>
    public class ExternalLinks : Dictionary<string, string> {
        public const string HELP = "help";
        public const string TOOL_UPDATE = "toolUpdate";
    }

    /// <summary>
    /// Configuration for terminal APIs display/hide filtering depending on any amount of device properties 
    /// </summary>
    public class TerminalApiRulesMap : Dictionary<string, List<ApiRule>> {
        /// <summary>
        /// Allows parsing API rules in JSON file using dots since JSON config binder doesn't support underscore in collection keys
        /// </summary>
        public List<ApiRule> GetRules(string parameterName) {
            // Each '.' becomes '_' before lookup, so GetRules("Box.Pressure") reads the key
            // "Box_Pressure". An unknown name returns a new empty list, never null, and adding to
            // that list stores nothing. A null name throws.
            return (TryGetValue(parameterName.Replace('.', '_'), out List<ApiRule> rules) ? rules : new List<ApiRule>());
        }
    }
    /// <summary>
    /// A rule consisting of a behaviour (include or exclude) and a list of required device properties the rule applies to 
    /// </summary>
    public class ApiRule {
        /// <summary>
        /// The only two Behaviour values named in code; both are lowercase.
        /// </summary>
        public const string EXCLUDE_RULE = "exclude";
        public const string INCLUDE_RULE = "include";
        /// <summary>
        /// Rule behaviour. Options: include, exclude.
        /// </summary>
        [Required]
        public required string Behaviour { get; set; }
        /// <summary>
        /// Property matching used for display filtering.
        /// </summary>
        [Required]
        public required List<RuleCondition> Conditions { get; set; } = new List<RuleCondition>();
    }


    /// <summary>
    /// Device properties that apply a rule
    /// </summary>
    public class RuleCondition {
        /// <summary>
        /// A null field means "any value". It takes part in matching only when it is set on both
        /// conditions.
        /// </summary>
        public string BoxName { get; set; }
        public string BoxSubTypeName { get; set; }
        public int? NodeId { get; set; }
        public string NodeType { get; set; }
        public string NetworkType { get; set; }
        public int? BoxProductId { get; set; }
        /// <summary>
        /// Compares field by field and fails on the first difference where both sides are set. This
        /// makes it symmetric, and a condition with every field null matches anything. String
        /// fields are compared ordinally and case-sensitively, so "Box" and "box" differ.
        /// </summary>
        public bool IsMatching(RuleCondition match) {
            // Example: BoxName "A" against null matches, while "A" against "B" returns false.
            if (match.BoxName != null && BoxName != null && match.BoxName != BoxName) { return false; }
            if (match.BoxSubTypeName != null && BoxSubTypeName != null && match.BoxSubTypeName != BoxSubTypeName) { return false; }
            if (match.NodeType != null && NodeType != null && match.NodeType != NodeType) { return false; }
            // Nullable ints compare by value. NodeId 0 is a set value and is not treated as
            // missing.
            if (match.NodeId != null && NodeId != null && match.NodeId != NodeId) { return false; }
            if (match.NetworkType != null && NetworkType != null && match.NetworkType != NetworkType) { return false; }
            if (match.BoxProductId != null && BoxProductId != null && match.BoxProductId != BoxProductId) { return false; }
            // Reached when no field that is set on both sides differs.
            return true;
        }  
    }

    /// <summary>
    /// Terminal view defines which parameters are shown when viewing the device in the terminal. 
    /// </summary>
    public class ViewConfig {
        /// <summary>
        /// Config name used to associate the correct terminal view params to display
        /// </summary>
        [Required]
        public required string Name { get; set; }
        /// <summary>
        /// List of terminal view categories where view parameters are grouped and displayed in the terminal view
        /// </summary>
        [Required]
        public required List<ViewConfigCategory> Categories { get; set; } = new List<ViewConfigCategory>();
    }

    /// <summary>
    /// Terminal view category contains a set of parameters that are displayed in one group in the terminal view
    /// </summary>
    public class ViewConfigCategory {
        /// <summary>
        /// Category name. In the terminal view used in headings. Can be localized by defining an entry in the terminal view language file.
        /// E.g. Set BoxSettings category name in EN.json: "BoxSettings" : "BOX SETTINGS"
        /// </summary>
        [Required]
        public required string Name { get; set; }
        /// <summary>
        /// IDs of the view parameters displayed in this category
        /// </summary>
        [Required]
        [ConfigurationKeyName("Parameters")]
        [JsonPropertyName("Parameters")]
        public List<string> ViewParameters { get; set; } = new List<string>();
    }

    /// <summary>
    /// The address format is checked only when DataAnnotations validation runs on this object.
    /// </summary>
    public class UserFeedback {
        [Required]
        [EmailAddress]
        public required string EmailAddress { get; set; }
    }

    /// <summary>
    /// One text label for a numeric range. Bounds are 64-bit and nullable, so either bound can be
    /// left unset.
    /// </summary>
    public class LocalizedRange {
        [Required]
        public required string Text { get; set; }
        public Int64? Begin { get; set; }
        public Int64? End { get; set; }
    }

    /// <summary>
    /// Terminal view localization.<br/>
    /// </summary>
    public class Localization {
        /// <summary>
        /// Language display name in en-US.<br/>
        /// Command line option /language=NL or /l=NL allows starting an IXRORA with a desired locale. <br/>
        /// (e.g IXRORA.exe /language=NL => will start IXRORA in NL locale. IXRORA.exe /l=CS => will start IXRORA in CS locale).
        /// </summary>
        [Required]
        public required string DisplayName { get; set; }
        /// <summary>
        /// Used to set ViewCategory aliases in terminal view e.g. "BoxCalibrationData": "Senzorji" for Slovenian.  Allows easier interoperability in each country. 
        /// </summary>
        public required Dictionary<string, string> ViewCategories { get; set; } = new Dictionary<string, string>();
        /// <summary>
        /// Used to set ViewParameter Name aliases in terminal view e.g. "BoxLbPressureMinimum": "BoxLbPressureMinimum" for Slovenian. Allows easier interoperability in each country.
        /// </summary>
        public required Dictionary<string, string> ViewParameters { get; set; } = new Dictionary<string, string>();
        /// <summary>
        /// Used to set ViewCategoryInfo Name alias for a specific category. Use "ID of category": "Alias display name".
        /// ViewCategoryInfo entries are shown just above set parameters and under first command header (logical next step to do)
        /// </summary>
        public required Dictionary<string, string> ViewCategoryInfo { get; set; } = new Dictionary<string, string>();
        /// <summary>
        /// Used to localize installer form fields.
        /// </summary>
        public required Dictionary<string, FormLocalization> Forms { get; set; } = new Dictionary<string, FormLocalization>();
        /// <summary>
        /// Localize errors returned by the APIs on the device. Use numeric hex value e.g 0x000180FF for key and localized text for value.
        /// </summary>
        public required Dictionary<string, LocalizedError> Errors { get; set; } = new Dictionary<string, LocalizedError>();
        /// <summary>
        /// Enum localizations. <br/>
        /// Enums are values that in Python are defined as enum constants e.g.
        /// class HubState(IntEnum):
        ///     # no communication to the box
        ///     state_no_communication = 0
        ///     # nornetix box 1 with linked box 1
        ///     state_box1 = 1
        ///     # unknown mode
        ///     state_unknown = 15 
        /// </summary>
        public required Dictionary<string, LocalizedEnum> Enums { get; set; } = new Dictionary<string, LocalizedEnum>();
        /// <summary>
        /// Mapping localizations.<br/>
        /// Mapping localization are used for varient APIs. A varient API is an API that can have different format depending on specific product variants.<br/>
        /// E.g if an API returns 5 for one product and 6 for another, mapping can be defined to show text instead of 5 or 6.<br/>
        /// In addition each box at Nornetix is given a BoxProductId (model number). BoxProductId is then used as mapping key.
        /// </summary>
        public required Dictionary<string, LocalizedMapping> Mappings { get; set; } = new Dictionary<string, LocalizedMapping>();
        /// <summary>
        /// Localized external links. 
        /// </summary>
        public required ExternalLinks ExternalLinks { get; set; } = new ExternalLinks();
        /// <summary>
        /// Mapping localizations consisting of value ranges.<br/>
        /// </summary>
        public required Dictionary<string, RangeMapping> RangeMappings { get; set; } = new Dictionary<string, RangeMapping>();
        /// <summary>
        /// Localized IXRORA UI strings.
        /// Keys of UI strings are typically initial capitalized English names without spaces. E.g. KeyName for UI element Key name.
        /// </summary>
        public required Dictionary<string, string> UiElements { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// Not marked required, unlike the members above, so it can be omitted and stays an empty
        /// dictionary. Each key holds a list of lines.
        /// </summary>
        public Dictionary<string, IEnumerable<string>> ToolChangeLog { get; set; } = new Dictionary<string, IEnumerable<string>>();

        /// <summary>
        /// Also optional. It defaults to an empty map instead of null.
        /// </summary>
        public ComponentDescriptions ComponentDescriptions { get; set; } = new ComponentDescriptions();

    }
    /// <summary>
    /// Inner map of error texts. DeviceError is the key name this code defines.
    /// </summary>
    public class LocalizedError : Dictionary<string, string> {
        public const string DeviceError = "device";
    }
    /// <summary>
    /// Keyed by the numeric enum value as a long. For example, state_unknown = 15 is looked up
    /// under key 15.
    /// </summary>
    public class LocalizedEnum : Dictionary<long, string> { }
    /// <summary>
    /// Maps a raw API value or BoxProductId, as a string, to display text.
    /// </summary>
    public class LocalizedMapping : Dictionary<string, string> { }
    /// <summary>
    /// All loaded languages, one Localization each.
    /// </summary>
    public class Localizations : List<Localization> { }

    /// <summary>
    /// FormFields must be set. FormFieldOptions can be omitted and then stays empty.
    /// </summary>
    public class FormLocalization {
        public required Dictionary<string, string> FormFields { get; set; }
        public Dictionary<string, List<string>> FormFieldOptions { get; set; } = new Dictionary<string, List<string>>();
    }

    /// <summary>
    /// Ranges are kept in configuration order.
    /// </summary>
    public class RangeMapping : List<LocalizedRange> { }

    /// <summary>
    /// Holds the newest tool version string; LatestVersion must always be set.
    /// </summary>
    public class ToolInfo {
        public required string LatestVersion { get; set; }
    }

    /// <summary>
    /// Maps a component key to its description text.
    /// </summary>
    public class ComponentDescriptions : Dictionary<string, string> ;

}
