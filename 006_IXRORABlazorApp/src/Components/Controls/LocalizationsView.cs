/*
 * Renders a language picker as a select element with one option per locale-map entry, and keeps
 * the chosen locale in LocaleManager. At startup it loads the locale saved under the "locale" key
 * in secure storage. Each change in the picker updates LocaleManager and writes the new value back
 * to that key.
 */
using System;
using System.Collections.Immutable;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Blazicons.FontAwesome;
using IXRORA.BlazorApp.Components.Shared;
using IXRORA.Storage.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Configuration;
using Microsoft.JSInterop;
using Microsoft.Maui.Storage;

namespace IXRORA.BlazorApp.Components.Controls;

public class LocalizationsView : LocalizedComponentBase
{
    /// <summary>
    /// The dictionary is sorted, so the options appear in key order.
    /// </summary>
    ImmutableSortedDictionary<string, AppLocaleViewData> LocaleMap => ProductConfigService.LocaleMap;
    protected override async Task OnInitializedAsync()
    {
        // Null when nothing was saved yet or the read fails, which falls back to English.
        string? locale = null;
        try
        {
            locale = await SecureStorage.GetAsync("locale");
        }
        catch
        {
        }
        LocaleManager.CurrentLocale = locale ?? "en";
    }
    public async void LocaleChanged(ChangeEventArgs e)
    {
        // Values that are not strings are ignored, and the current locale stays as it was.
        if (e.Value is string locale)
        {
            LocaleManager.CurrentLocale = locale;
            try
            {
                await SecureStorage.Default.SetAsync("locale", locale);
            }
            catch
            {
                // Nothing awaits an async void method, so a failed write ends here; the locale
                // then holds for this session only.
            }
        }
    }
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "select");
        builder.AddAttribute(1, "id", "localization");
        builder.AddAttribute(2, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, LocaleChanged));
        builder.AddAttribute(3, "b-qazg3p3b45");
        foreach (var entry in LocaleMap)
        {
            // Sequence numbers 4 to 8 repeat on every pass because they mark a position in this
            // code, not a loop iteration.
            builder.OpenElement(4, "option");
            builder.AddAttribute(5, "value", entry.Key);
            // A false boolean attribute is left out of the output, so only the option whose key
            // matches the current locale starts selected.
            builder.AddAttribute(6, "selected", entry.Key == LocaleManager.CurrentLocale);
            builder.AddAttribute(7, "b-qazg3p3b45");
            builder.AddContent(8, entry.Value.LanguageName);
            builder.CloseElement();
        }
        builder.CloseElement();
    }
}
