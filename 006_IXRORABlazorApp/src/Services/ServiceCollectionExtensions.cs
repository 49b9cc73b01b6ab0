using System.ComponentModel;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;

namespace IXRORA.BlazorApp.Services;

public static class ServiceCollectionExtensions
{
    /// <summary>
    /// Cascades one shared value to every component; a property change re-renders the components
    /// that receive it, unless the value is fixed.
    /// </summary>
    public static IServiceCollection AddNotifyingCascadingValue<T>(this IServiceCollection services, T value, bool isFixed) where T : INotifyPropertyChanged
    {
        return services.AddCascadingValue(_ =>
        {
            var source = new CascadingValueSource<T>(value, isFixed);
            if (!isFixed)
                value.PropertyChanged += (_, _) => source.NotifyChangedAsync();
            return source;
        });
    }
}
