/*
 * Registers IAuthenticationService as a singleton whose factory reads the bound AuthConfig and
 * GlobalConfig options, selects the B2C settings matching the configured environment and builds
 * one AuthenticationService from them. The lambda runs on first resolution, so configuration
 * errors surface then rather than at registration.
 */
using IXRORA.Authentication.Models;
using IXRORA.Common.Options;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace IXRORA.Authentication;

public static class AuthenticationServiceFactory
{
    /// <summary>
    /// Maps the exact lowercase keys "dev", "int", "tst" and "prd" to their settings; a null
    /// section throws ArgumentNullException and any other value, including different casing, throws
    /// ArgumentException.
    /// </summary>
    private static B2cConfig CreateB2cConfig(AuthConfig authConfig, string environment)
    {
        return environment switch
        {
            CloudEnvironments.DEV => authConfig.B2cEnvironments.Dev ?? throw new ArgumentNullException("authConfig.B2cEnvironments.Dev"),
            CloudEnvironments.INT => authConfig.B2cEnvironments.Int ?? throw new ArgumentNullException("authConfig.B2cEnvironments.Int"),
            CloudEnvironments.TST => authConfig.B2cEnvironments.Tst ?? throw new ArgumentNullException("authConfig.B2cEnvironments.Tst"),
            CloudEnvironments.PRD => authConfig.B2cEnvironments.Prd ?? throw new ArgumentNullException("authConfig.B2cEnvironments.Prd"),
            _ => throw new ArgumentException("invalid cloud environment: '" + environment + "'"),
        };
    }

    public static IServiceCollection RegisterAuthenticationService(IServiceCollection services)
    {
        services.AddSingleton<IAuthenticationService, AuthenticationService>(sp =>
        {
            ILogger<IAuthenticationService> logger = sp.GetRequiredService<ILogger<IAuthenticationService>>();
            AuthConfig authConfig = sp.GetRequiredService<IOptions<AuthConfig>>().Value;
            GlobalConfig globalConfig = sp.GetRequiredService<IOptions<GlobalConfig>>().Value;

            B2cConfig b2cConfig = CreateB2cConfig(authConfig, globalConfig.Environment);
            AllowedRoles allowedRoles = authConfig.AllowedRoles;

            return new AuthenticationService(logger, globalConfig.Environment, b2cConfig, allowedRoles);
        });

        // Returns the same collection so calls can be chained.
        return services;
    }
}
