/*
 * One untyped, nullable parameter value; callers must cast it themselves.
 */
namespace IXRORA.Common.Models;

public interface IInfoParameter
{
    object?  Val { get; set; }
}
