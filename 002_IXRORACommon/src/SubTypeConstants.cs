/*
 * Numeric subtype codes as long constants, valued one through three.
 */
namespace IXRORA.Common;
public static class SubTypeConstants
{
    public const long WX_ELSNER = 1;
    public const long WX_PAPOUCH = 2;
    public const long WX_IOT = 3;
}
