using IXRORA.BlazorApp.AppHost;
using IXRORA.Storage;
using Microsoft.AspNetCore.Components.WebView.Maui;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Controls.Hosting;
using Microsoft.Maui.Hosting;

namespace IXRORA.BlazorApp;

public static class MauiProgram
{
    /// <summary>
    /// Builds the app: the window from App, the web view, the program's services, and a local
    /// database brought up to date before any service reads it.
    /// </summary>
    public static MauiApp CreateMauiApp()
    {
        var builder = MauiApp.CreateBuilder();
        builder.UseMauiApp<App>();
        builder.Services.AddMauiBlazorWebView();
        builder.Logging.AddConsole();

        BlazorAppHost.ConfigureHostBuilder(builder);

        var app = builder.Build();

        using var context = app.Services.GetRequiredService<IDbContextFactory<AppDbContext>>().CreateDbContext();
        context.ApplyMigrations();

        return app;
    }
}
