using System.Security.Claims;
using IXRORA.Authentication;
using IXRORA.BlazorApp.AppHost;
using IXRORA.BlazorApp.Models;
using IXRORA.Common;
using IXRORA.Storage;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Hosting;

namespace IXRORA.BlazorApp.Tests;

/// <summary>
/// A bUnit context holding the program's own registrations, with its local database in a
/// temporary folder.
/// </summary>
public abstract class AppTestContext : BunitContext
{
    static AppTestContext()
    {
        string dataHome = Directory.CreateTempSubdirectory("ixrora-blazorapp-tests").FullName;
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataHome);
        Directory.CreateDirectory(GlobalConstants.AppDataDirectory);
        using var context = new AppDbContext();
        context.ApplyMigrations();
    }

    protected AppTestContext()
    {
        var builder = MauiApp.CreateBuilder();
        BlazorAppHost.ConfigureHostBuilder(builder);
        foreach (var service in builder.Services)
            Services.Add(service);
        JSInterop.Mode = JSRuntimeMode.Loose;
        // The provider MauiApp builds does not check scopes (the singleton DbLogger takes the scoped
        // product config service); bUnit's does.
        Services.UseServiceProviderFactory(new DefaultServiceProviderFactory());
    }

    protected ApplicationState AppState => Services.GetRequiredService<ApplicationState>();

    protected NavigationManager Navigation => Services.GetRequiredService<NavigationManager>();

    /// <summary>
    /// Signs in the way the authentication service does after a cloud sign-in, with an allowed role.
    /// </summary>
    protected void SignIn()
    {
        var authenticationService = (AuthenticationService)Services.GetRequiredService<IAuthenticationService>();
        Claim[] claims = [new("given_name", "Ada"), new("family_name", "Lovelace"), new("email", "ada@example.com"), new("role", authenticationService.AllowedRoles.First())];
        authenticationService.CurrentUser = new ClaimsPrincipal(new ClaimsIdentity(claims, AuthenticationService.AUTHENTICATIONTYPE_ONLINE, "name", "role"));
    }
}
