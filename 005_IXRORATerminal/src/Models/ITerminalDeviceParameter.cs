/*
 * Describes one named device value. Value may hold any object, such as a number, string or list,
 * and Key, Min, Max and Inc are optional and left out of JSON when null.
 */
using System.Text.Json.Serialization;

namespace IXRORA.Terminal.Models
{
    public interface ITerminalDeviceParameter
    {
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        int? Key { get; set; }

        object? Value { get; set; }

        string Name { get; set; }

        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        long? Min { get; set; }

        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        long? Max { get; set; }

        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        long? Inc { get; set; }

        /// <summary>
        /// Module, SubModule, Parameter and the three category flags are read-only and never
        /// written to JSON.
        /// </summary>
        [JsonIgnore]
        string Module { get; }

        [JsonIgnore]
        string SubModule { get; }

        [JsonIgnore]
        string Parameter { get; }

        [JsonIgnore]
        bool IsInfoParameter { get; }

        [JsonIgnore]
        bool IsConfigParameter { get; }

        [JsonIgnore]
        bool IsSystemParameter { get; }
    }
}
