using IXRORA.BlazorApp.Models;
using IXRORA.Storage;
using IXRORA.Storage.Options;
using Microsoft.AspNetCore.Components;

namespace IXRORA.BlazorApp.Components.Shared;

/// <summary>
/// Base of the components that show texts from the product config in the cascaded locale.
/// </summary>
public abstract class LocalizedComponentBase : ComponentBase, IDisposable
{
    [Inject]
    protected ApplicationState ApplicationState { get; set; } = null!;

    [Inject]
    protected IProductConfigService ProductConfigService { get; set; } = null!;

    [CascadingParameter]
    protected LocaleManager LocaleManager { get; set; } = null!;

    /// <summary>
    /// The UI text for key in the current locale, or fallback when the config has none.
    /// </summary>
    protected string GetLocalizedUiElement(string key, string fallback) =>
        ProductConfigService.GetLocalizedUiElement(LocaleManager.CurrentLocale, key) ?? fallback;

    protected FormLocalization GetFormLocalization(string formName) =>
        ProductConfigService.GetFormLocalization(LocaleManager.CurrentLocale, formName);

    /// <summary>
    /// Holds nothing itself; components that subscribe to events unsubscribe in their own Dispose
    /// and call this one.
    /// </summary>
    public void Dispose()
    {
    }
}
