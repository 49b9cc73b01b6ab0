/*
 * Loads AuthConfig.json from this assembly through JsonConfigFactory and registers it as options,
 * which AuthenticationServiceFactory later reads through IOptions<AuthConfig>; it must run before
 * the service is resolved.
 */
using IXRORA.Authentication.Models;
using IXRORA.Common;
using Microsoft.Extensions.DependencyInjection;

namespace IXRORA.Authentication.Configuration;

/// <summary>
/// Binds AuthConfig from the embedded AuthConfig.json.
/// </summary>
public class AuthenticationHostConfiguration
{
    public static void AddServiceConfiguration(IServiceCollection services)
    {
        var config = JsonConfigFactory.BuildConfig(typeof(AuthenticationHostConfiguration).Assembly, "Configuration\\AuthConfig.json");
        services.Configure<AuthConfig>(config);
    }
}
