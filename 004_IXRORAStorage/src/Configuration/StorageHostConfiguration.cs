using IXRORA.Common;
using IXRORA.Storage.Options;
using Microsoft.Extensions.DependencyInjection;

namespace IXRORA.Storage.Configuration;

public static class StorageHostConfiguration
{
    /// <summary>
    /// Binds the cloud, default product, error conversion and country settings from the JSON files
    /// embedded in this assembly.
    /// </summary>
    public static void AddServiceConfiguration(IServiceCollection services)
    {
        var assembly = typeof(StorageHostConfiguration).Assembly;
        services.Configure<CloudConfig>(JsonConfigFactory.BuildConfig(assembly, "Configuration\\CloudConfig.json"));
        services.Configure<ProductConfig>(JsonConfigFactory.BuildConfig(assembly, "Configuration\\ProductConfig.json"));
        services.Configure<ErrorConversionConfig>(JsonConfigFactory.BuildConfig(assembly, "Configuration\\ErrorConversions.json"));
        services.Configure<CountriesConfig>(JsonConfigFactory.BuildConfig(assembly, "Configuration\\Countries.json"));
    }
}
