using IXRORA.Common.Options;
using Microsoft.Extensions.DependencyInjection;

namespace IXRORA.Common.Configuration;

public static class CommonHostConfiguration
{
    /// <summary>
    /// Binds GlobalConfig: the AppData file when present, else the embedded one.
    /// </summary>
    public static void AddServiceConfiguration(IServiceCollection services)
    {
        var config = JsonConfigFactory.GetGlobalConfig(typeof(CommonHostConfiguration).Assembly, "GlobalConfig.json");
        services.Configure<GlobalConfig>(config);
    }
}
