/*
 * Each settable visit property goes through Set, which stores the value and raises PropertyChanged
 * with the property name filled in by CallerMemberName. App name and version are fixed and
 * computed on every read. Cloud availability and allowed roles are read live from the injected
 * installer API and authentication services. Reset assigns through the properties, so listeners
 * hear about each cleared field.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using IXRORA.Authentication;
using IXRORA.Common;
using IXRORA.DeviceClient.Models;
using IXRORA.Storage;
using IXRORA.Storage.Models;

namespace IXRORA.BlazorApp.Models;

/// <summary>
/// State of one window shared by its pages: messages, the serial, project, device and intervention
/// of the current visit. Reset clears the visit; the once-per-run update checks survive it.
/// </summary>
public class ApplicationState(IInstallerApiService installerApiService, IAuthenticationService authenticationService) : INotifyPropertyChanged
{
    private string? _errorMessage;
    private string? _statusMessage;
    private string _nornetixBoxSerial = string.Empty;
    private ProjectDetails? _project;
    private DiscoveredDevice? _discoveredDevice;
    private Intervention? _intervention;
    /// <summary>
    /// ProductConfigVersion is not cleared by Reset, so it carries over from one visit to the next.
    /// </summary>
    private string _productConfigVersion = string.Empty;

    public event PropertyChangedEventHandler? PropertyChanged;

    public string? ErrorMessage { get => _errorMessage; set => Set(ref _errorMessage, value); }
    public string? StatusMessage { get => _statusMessage; set => Set(ref _statusMessage, value); }
    public string NornetixBoxSerial { get => _nornetixBoxSerial; set => Set(ref _nornetixBoxSerial, value); }
    public ProjectDetails? Project { get => _project; set => Set(ref _project, value); }
    public DiscoveredDevice? DiscoveredDevice { get => _discoveredDevice; set => Set(ref _discoveredDevice, value); }
    public Intervention? Intervention { get => _intervention; set => Set(ref _intervention, value); }
    public string ProductConfigVersion { get => _productConfigVersion; set => Set(ref _productConfigVersion, value); }

    public string AppName => "Installer Service Tool";
    /// <summary>
    /// Built from the three version parts; for example, 2, 4 and 1 give "2.4.1".
    /// </summary>
    public string AppVersion => $"{Version.MajorVersion}.{Version.MinorVersion}.{Version.PatchVersion}";
    public Revision AppRevision => new(AppVersion);

    public bool IsCloudAvailable => installerApiService.IsCloudAvailable;
    /// <summary>
    /// These are plain auto-properties: changing them raises no PropertyChanged, and Reset leaves
    /// them as they are.
    /// </summary>
    public bool IsProductConfigUpdateChecked { get; set; }
    public bool IsToolUpdateChecked { get; set; }
    public IEnumerable<string> AllowedRoles => authenticationService.AllowedRoles;

    /// <summary>
    /// Starts a new visit: clears the messages, serial, project, device and intervention.
    /// </summary>
    public void Reset()
    {
        ErrorMessage = null;
        StatusMessage = null;
        NornetixBoxSerial = string.Empty;
        Project = null;
        DiscoveredDevice = null;
        Intervention = null;
    }

    /// <summary>
    /// Raises the event even when the value is unchanged, unlike LocaleManager's setter; Reset
    /// therefore raises six events even on a fresh state.
    /// </summary>
    private void Set<T>(ref T field, T value, [CallerMemberName] string name = "")
    {
        field = value;
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}
