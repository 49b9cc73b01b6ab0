using IXRORA.Common;
using IXRORA.Terminal.Models;
using IXRORA.Terminal.Options;
using Microsoft.Extensions.DependencyInjection;

namespace IXRORA.Terminal.Configuration;

public static class TerminalHostConfiguration
{
    /// <summary>
    /// Binds the FanParaGet labels and, per command type, the parameter ids (and modules) on the
    /// unit, from the JSON embedded in this assembly.
    /// </summary>
    public static void AddServiceConfiguration(IServiceCollection services)
    {
        var config = JsonConfigFactory.BuildConfig(typeof(TerminalHostConfiguration).Assembly, "Configuration\\TerminalConfig.json");
        services.Configure<FanParaGetConfig>(config.GetSection(nameof(FanParaGetConfig)));
        services.Configure<Dictionary<TerminalCommandType, Dictionary<string, CommandParameterConfig>>>(config.GetSection(nameof(CommandParameterConfig)));
    }
}
