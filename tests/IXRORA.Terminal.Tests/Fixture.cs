/*
 * Builds the command factory once, through the app's own service registration, and shares it
 * across all tests as a static. It also formats parameter lists into short strings for assertions.
 */
using IXRORA.Terminal.Configuration;
using IXRORA.Terminal.Models;
using Microsoft.Extensions.DependencyInjection;

namespace IXRORA.Terminal.Tests;

internal static class Fixture
{
    /// <summary>
    /// The factory as the app builds it, from the embedded terminal configuration.
    /// </summary>
    public static ITerminalCommandFactory Factory { get; } = CreateFactory();

    private static ITerminalCommandFactory CreateFactory()
    {
        var services = new ServiceCollection();
        TerminalHostConfiguration.AddServiceConfiguration(services);
        // The factory is registered here on top of the app's services, so it resolves its
        // dependencies from that configuration.
        services.AddSingleton<ITerminalCommandFactory, TerminalCommandFactory>();
        return services.BuildServiceProvider().GetRequiredService<ITerminalCommandFactory>();
    }

    /// <summary>
    /// "key:Name=value[min:inc:max]" per parameter, joined by "; ".
    /// </summary>
    public static string Show(IEnumerable<ITerminalDeviceParameter> parameters) => string.Join("; ", parameters.Select(p =>
        $"{(p.Key is null ? "" : $"{p.Key}:")}{p.Name}={(p.Value is IEnumerable<string> list ? string.Join(",", list) : p.Value)}" +
        (p.Min is null ? "" : $"[{p.Min}:{p.Inc}:{p.Max}]")));
}
