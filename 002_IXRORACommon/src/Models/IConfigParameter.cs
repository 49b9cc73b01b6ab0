/*
 * Adds optional long minimum, maximum and step to a parameter value.
 */
namespace IXRORA.Common.Models;

public interface IConfigParameter : IInfoParameter
{
    long? Min { get; set; }
    long? Max { get; set; }
    long? Inc { get; set; }
}
