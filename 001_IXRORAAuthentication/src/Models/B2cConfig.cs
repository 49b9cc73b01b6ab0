/*
 * Settings for one B2C tenant: Instance, Domain and SignUpSignInPolicyid form the authority,
 * Scopes is space-separated, and CacheFileName names the token cache file.
 */
namespace IXRORA.Authentication.Models;

public class B2cConfig
{
    public required string Instance { get; set; }

    public required string Domain { get; set; }

    public required string ClientId { get; set; }

    public required string TenantId { get; set; }

    public required string CacheFileName { get; set; }

    public required string SignUpSignInPolicyid { get; set; }

    public required string ResetPasswordPolicyId { get; set; }

    public required string EditProfilePolicyId { get; set; }

    public required string Scopes { get; set; }
}
