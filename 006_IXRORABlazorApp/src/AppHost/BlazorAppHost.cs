/*
 * Sets up the MAUI app's dependency injection container for the Blazor UI. ConfigureHostBuilder
 * first registers the app's own services, then lets the terminal, common, authentication and
 * storage libraries add their configuration registrations. Most services are scoped, so each scope
 * gets its own terminal, project and API services. The network monitor and database logger are
 * singletons shared by every scope.
 */
using System;
using System.IO;
using IXRORA.Authentication;
using IXRORA.Authentication.Configuration;
using IXRORA.BlazorApp.Models;
using IXRORA.BlazorApp.Services;
using IXRORA.Common.Configuration;
using IXRORA.Common.NetworkMonitor;
using IXRORA.DeviceClient;
using IXRORA.DeviceClient.Models;
using IXRORA.Storage;
using IXRORA.Storage.Configuration;
using IXRORA.Storage.Logging;
using IXRORA.Terminal;
using IXRORA.Terminal.Configuration;
using IXRORA.Terminal.Factories;
using IXRORA.Terminal.Models;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Hosting;

namespace IXRORA.BlazorApp.AppHost;

internal static class BlazorAppHost
{
	public static void ConfigureHostBuilder(MauiAppBuilder builder)
	{
		RegisterServices(builder.Services);

		AddServiceConfiguration(builder.Services, builder.Configuration);
	}

	private static void RegisterServices(IServiceCollection services)
	{
		// Asset folders resolve under the wwwroot folder next to the app's binaries, and the
		// backslash-separated subfolders passed below are relative to this root.
		string? rootpath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "wwwroot");

		services.AddScoped<ITerminalService, TerminalService>();
		services.AddScoped<ITerminalCommandFactory, TerminalCommandFactory>();
		services.AddScoped<ISerialPortFactory, SerialPortFactory>();
		services.AddScoped<ITerminalCommandService, TerminalCommandService>();

		services.AddScoped<ITerminalDeviceDiscoveryService, TerminalDeviceDiscoveryService>();
		services.AddScoped<IDeviceClientFactory, DeviceClientFactory>();
		services.AddScoped<ITreeBuilder, TreeBuilder>();
		services.AddScoped<IViewDataFactory, ViewDataFactory>();
		// A factory lambda is needed because AssetService takes the root and three folder strings
		// instead of injected services.
		services.AddScoped<IAssetService, AssetService>(sp => new AssetService(rootpath, "icons\\treeview", "images\\master", "images\\nodes"));
		services.AddScoped<IApiRuleService, ApiRuleService>();

		services.AddScoped<ApplicationState>();

		services.AddDbContextFactory<AppDbContext>();
		// Initialize counts the queued reports; it needs the database that MauiProgram migrates.
		services.AddScoped<IProjectService>(sp =>
		{
			// ActivatorUtilities fills ProjectService's constructor from the container, so
			// Initialize runs before any consumer gets the instance. This happens the first time
			// each scope resolves the service, not at registration.
			var projectService = ActivatorUtilities.CreateInstance<ProjectService>(sp);
			projectService.Initialize();
			return projectService;
		});
		// A single LocaleManager is created here, at registration, and shared as the cascading
		// value.
		services.AddNotifyingCascadingValue(new LocaleManager(), false);

		services.AddAuthorizationCore();
		services.AddScoped<AuthenticationStateProvider, ExternalAuthStateProvider>();

		services.AddHttpClient<IInstallerApiService>();

		services.AddSingleton<INetworkMonitorService, NetworkMonitorService>();
		services.AddScoped<IInstallerApiService, InstallerApiService>();
		services.AddScoped<IProductConfigManager, ProductConfigManager>();
		services.AddScoped<IProductConfigService, ProductConfigService>();
		services.AddScoped<ICacheManager, TerminalCommandCacheManager>();

		services.AddScoped<IErrorConversionService, ErrorConversionService>();

		services.AddSingleton<DbLogger>();

		AuthenticationServiceFactory.RegisterAuthenticationService(services);
	}

	private static void AddServiceConfiguration(IServiceCollection services, ConfigurationManager configuration)
	{
		// These library configurations are applied only after every app service above is
		// registered.
		TerminalHostConfiguration.AddServiceConfiguration(services);
		CommonHostConfiguration.AddServiceConfiguration(services);
		AuthenticationHostConfiguration.AddServiceConfiguration(services);
		StorageHostConfiguration.AddServiceConfiguration(services);
	}
}
