/*
 * Environment names; GlobalConfig.Environment must equal one of these exactly.
 */
namespace IXRORA.Authentication.Models;

public static class CloudEnvironments
{
    public const string DEV = "dev";
    public const string INT = "int";
    public const string TST = "tst";
    public const string PRD = "prd";
}
