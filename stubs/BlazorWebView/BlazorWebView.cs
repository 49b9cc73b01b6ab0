// Stand-in for MAUI's BlazorWebView (Microsoft.AspNetCore.Components.WebView.Maui, not served): the control and its
// root components as MainPage.xaml declares them; StartAsync serves them to a browser on loopback (LoopbackWebViewManager).
using System.Collections.ObjectModel;
using Microsoft.Extensions.FileProviders;
using Microsoft.Maui.Controls;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2021/maui", "Microsoft.AspNetCore.Components.WebView.Maui")]

namespace Microsoft.AspNetCore.Components.WebView.Maui;

/// <summary>A view that hosts Blazor root components.</summary>
public class BlazorWebView : View
{
    /// <summary>The host page, relative to the app's base directory; its folder is the content root.</summary>
    public string? HostPage { get; set; }

    public ObservableCollection<RootComponent> RootComponents { get; } = new();

    /// <summary>
    /// Serves the page at <paramref name="baseUri"/> (http on loopback) with the app's services, and opens "/";
    /// <paramref name="dispatcher"/> stands for the platform's UI thread.
    /// </summary>
    public async Task StartAsync(IServiceProvider services, Uri baseUri, Dispatcher dispatcher)
    {
        var contentRoot = Path.Combine(AppContext.BaseDirectory, Path.GetDirectoryName(HostPage) ?? "");
        var manager = new LoopbackWebViewManager(services, dispatcher, baseUri, new PhysicalFileProvider(contentRoot), Path.GetFileName(HostPage)!);
        foreach (var root in RootComponents)
        {
            await manager.Dispatcher.InvokeAsync(() => manager.AddRootComponentAsync(root.ComponentType!, root.Selector!, ParameterView.Empty));
        }
        manager.Navigate("/");
    }
}

/// <summary>A component placed in the host page at <see cref="Selector"/>.</summary>
public class RootComponent
{
    public string? Selector { get; set; }

    public Type? ComponentType { get; set; }
}
