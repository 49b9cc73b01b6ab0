/*
 * Checks that the authentication factory builds a service for a known stage and rejects an unknown
 * one, and how remaining offline time is counted from a token's iat claim. Resolve wires only the
 * authentication configuration, overrides the environment name and resolves the service from a new
 * provider.
 */
using System.Security.Claims;
using IXRORA.Authentication;
using IXRORA.Authentication.Configuration;
using IXRORA.Common.Options;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace IXRORA.Common.Tests;

public class AuthenticationTests
{
    private static IAuthenticationService Resolve(string environment)
    {
        var services = new ServiceCollection().AddLogging();
        AuthenticationHostConfiguration.AddServiceConfiguration(services);
        // Registered after the host configuration, so this action runs later and sets the stage
        // the factory then resolves.
        services.Configure<GlobalConfig>(config => config.Environment = environment);
        AuthenticationServiceFactory.RegisterAuthenticationService(services);
        return services.BuildServiceProvider().GetRequiredService<IAuthenticationService>();
    }

    [Fact]
    public void Factory_PicksTheStage_AndRejectsAnUnknownOne()
    {
        var service = Resolve("dev");
        Assert.Equal("dev", service.CloudEnvironment);
        Assert.Equal("localhost", service.HostName);
        Assert.Contains("Installer", service.AllowedRoles);

        Assert.NotEqual("localhost", Resolve("prd").HostName);
        Assert.Throws<ArgumentException>(() => Resolve("qa"));
    }

    [Theory]
    [InlineData(2, 5)]
    [InlineData(9, -2)]
    public void GetRemainingOfflineTime_CountsSevenDaysFromIat(int daysAgo, int expectedDays)
    {
        // Worked numbers: issued 2 days ago leaves 7 − 2 = 5 days; issued 9 days ago gives −2,
        // because the result is not clamped at zero. A principal without an iat claim yields
        // TimeSpan.Zero.
        var iat = DateTimeOffset.UtcNow.AddDays(-daysAgo).ToUnixTimeSeconds();
        var user = new ClaimsPrincipal(new ClaimsIdentity([new Claim("iat", $"{iat}")]));
        Assert.Equal(expectedDays, Math.Round(AuthenticationService.GetRemainingOfflineTime(user).TotalDays));
        Assert.Equal(TimeSpan.Zero, AuthenticationService.GetRemainingOfflineTime(new ClaimsPrincipal()));
    }
}
