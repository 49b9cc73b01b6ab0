/*
 * Root of AuthConfig.json: per-environment B2C settings plus allowed roles.
 */
namespace IXRORA.Authentication.Models;

public class AuthConfig
{
    public required B2cEnvironments B2cEnvironments { get; set; }

    public required AllowedRoles AllowedRoles { get; set; }
}
