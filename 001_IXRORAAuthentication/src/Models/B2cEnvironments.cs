/*
 * Binds the lowercase configuration keys to one B2cConfig each, matching the CloudEnvironments
 * values the factory switches on.
 */
using Microsoft.Extensions.Configuration;

namespace IXRORA.Authentication.Models;

public class B2cEnvironments
{
    [ConfigurationKeyName("dev")]
    public required B2cConfig Dev { get; set; }

    [ConfigurationKeyName("int")]
    public required B2cConfig Int { get; set; }
    
    [ConfigurationKeyName("tst")]
    public required B2cConfig Tst { get; set; }

    [ConfigurationKeyName("prd")]
    public required B2cConfig Prd { get; set; }
}
