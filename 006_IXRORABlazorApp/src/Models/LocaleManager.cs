using System.ComponentModel;

namespace IXRORA.BlazorApp.Models;

/// <summary>
/// The locale the texts are shown in; cascaded to every component, which re-renders on a change.
/// </summary>
public class LocaleManager : INotifyPropertyChanged
{
    private string _currentLocale = "en";

    public event PropertyChangedEventHandler? PropertyChanged;

    public string CurrentLocale
    {
        get => _currentLocale;
        set
        {
            if (_currentLocale == value)
                return;
            _currentLocale = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CurrentLocale)));
        }
    }
}
