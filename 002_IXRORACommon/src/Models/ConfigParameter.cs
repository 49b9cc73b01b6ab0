/*
 * Adds the Min, Max and Inc bounds to an info parameter, and ApiParameter.From copies them.
 */
namespace IXRORA.Common.Models;

public class ConfigParameter(object? value) : InfoParameter(value), IConfigParameter
{
    public long? Min { get; set; }
    public long? Max { get; set; }
    public long? Inc { get; set; }
}
