/*
 * Talks to the installer cloud API over one shared HttpClient whose base address, subscription key
 * header and bearer header are set in the constructor from the authentication service's cloud
 * environment. Each request method builds its body, sends it, logs the raw response and calls
 * EnsureSuccessStatusCode inside a loop of three attempts, throwing a plain Exception once all
 * three fail. Network changes trigger a health check that drives IsCloudAvailable and its change
 * event, and access token changes swap the Authorization header on the same client, so later
 * requests carry the new token.
 */
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using IXRORA.Authentication;
using IXRORA.Common;
using IXRORA.Common.NetworkMonitor;
using IXRORA.Storage.Models;
using IXRORA.Storage.Options;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace IXRORA.Storage;

public class InstallerApiService : IInstallerApiService
{
    private readonly ILogger _logger;
    private readonly JsonSerializerOptions _jsonSerializerOptions = new()
    {
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
    };
    private readonly CloudConfig _cloudConfig;
    private readonly HttpClient _httpClient;

    public event Action<bool>? OnCloudAvailabilityChange;
    /// <summary>
    /// Starts false, so the first healthy check raises OnCloudAvailabilityChange with true.
    /// </summary>
    private bool _isCloudAvailable = false;

    public bool IsCloudAvailable
    {
        get => _isCloudAvailable;
        // The event fires only when the value actually changes; repeated results of the same kind
        // raise nothing.
        private set
        {
            if (_isCloudAvailable != value)
            {
                _isCloudAvailable = value;
                OnCloudAvailabilityChange?.Invoke(value);
            }
        }
    }

    public InstallerApiService(
        ILogger<IInstallerApiService> logger, 
        IOptions<CloudConfig> cloudConfigOptions, 
        IAuthenticationService authenticationService, 
        INetworkMonitorService networkMonitorService,
        HttpClient httpClient)
    {
        _cloudConfig = cloudConfigOptions.Value;
        _httpClient = httpClient;
        _logger = logger;

        var environment = authenticationService.CloudEnvironment;
        var config = _cloudConfig.GetCloudEnvironmentConfig(environment);
        var subscriptionKey = config.SubscriptionKey;
        var hostName = config.ApimHostName;
        var appPath = config.InstallerAppApiPath;
        var accessToken = authenticationService.AccessToken;

        _httpClient.BaseAddress = new Uri($"https://{hostName}/{appPath}/api/v1/");
        _httpClient.DefaultRequestHeaders.Add("Ocp-Apim-Subscription-Key", subscriptionKey);
        _httpClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + accessToken);
        
        networkMonitorService.OnNetworkChange += NetworkMonitorService_OnNetworkChange;
        authenticationService.AccessTokenChanged += AuthenticationService_AccessTokenChanged;
    }

    /// <summary>
    /// Runs as an async void event handler; UpdateCloudAvailability catches all of its own
    /// exceptions, so nothing escapes back to the event source.
    /// </summary>
    private async void NetworkMonitorService_OnNetworkChange()
    {
        await UpdateCloudAvailability();
    }

    /// <summary>
    /// Remove comes first because Add on DefaultRequestHeaders appends a value rather than
    /// replacing it, which would leave two Authorization values.
    /// </summary>
    private void AuthenticationService_AccessTokenChanged(string accessToken)
    {
        // Update JWT token
        _httpClient.DefaultRequestHeaders.Remove("Authorization");
        _httpClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + accessToken);
    }

    /// <summary>
    /// A 404 is not treated as a failure: it returns a new local ProjectDetails marked as not yet
    /// in the cloud. Any other failure, including unparsable JSON, is logged and retried; the
    /// counter starts at 0, so attempts log as 0/3, 1/3 and 2/3.
    /// </summary>
    public async Task<ProjectDetails> GetProjectByNornetixBoxSerial(string nornetixBoxSerialNumber)
    {
        var i = 0;
        while (i < 3)
        {
            try
            {
                using var response = await _httpClient.GetAsync($"projects?ducoboxSerialNumber={nornetixBoxSerialNumber}");
                await LogResponse(response);

                response.EnsureSuccessStatusCode();
                _logger.LogInformation("Project '{serial}' was found", nornetixBoxSerialNumber);

                var json = await response.Content.ReadAsStringAsync();
                var project = JsonSerializer.Deserialize<ProjectDetails>(json) 
                    ?? throw new JsonException("Failed to parse response");

                // The serial and the cloud flag are set locally after parsing, so they hold
                // whatever the response body carried.
                project.NornetixBoxSerialNumber = nornetixBoxSerialNumber;
                project.IsExistingCloudProject = true;

                return project;
            }
            catch (HttpRequestException err)
            {
                if (err.StatusCode == HttpStatusCode.NotFound)
                {
                    _logger.LogInformation("Project '{serial}' was not found", nornetixBoxSerialNumber);
                    return new ProjectDetails
                    {
                        NornetixBoxSerialNumber = nornetixBoxSerialNumber,
                        IsExistingCloudProject = false
                    };
                }
                _logger.LogInformation("Retry {name} - attempt {i}/{count}", nameof(GetProjectByNornetixBoxSerial), i, 3);
            }
            catch (Exception err)
            {
                _logger.LogError("Retry {name} - attempt {i}/{count}: {err}", nameof(GetProjectByNornetixBoxSerial), i, 3, err.Message);
            }
            i++;
        }
        throw new Exception($"{nameof(GetProjectByNornetixBoxSerial)} failed after 3 attempts");
    }

    /// <summary>
    /// Throws for an empty project before any request. A new cloud project is also linked to its
    /// box after the PUT succeeds; if linking fails after its own three attempts, that exception
    /// lands in this loop's catch and the PUT is sent again, so a failing link can lead to 3 PUTs
    /// and 9 link requests.
    /// </summary>
    public async Task<ProjectDetails> UploadProject(ProjectDetails project)
    {
        _logger.LogInformation("Upload project: {project} ({id})", project.NornetixBoxSerialNumber, project.Id);

        if (project.IsEmptyProject) throw new InvalidOperationException("Can not upload an empty project");
        
        // Fills InstallationDate only when it is null, and it changes the caller's object before
        // the upload, even if the upload later fails.
        project.InstallationDate ??= project.CreatedOn; // specific for API -> InstallationDate is a required field

        // Serialized once before the loop, so every attempt sends the project as it stood at this
        // point.
        var body = BuildJsonRequestBody(project);
        var i = 0;
        while (i < 3)
        {
            try
            {
                using var response = await _httpClient.PutAsync("projects", body);
                await LogResponse(response);

                response.EnsureSuccessStatusCode();
                if (project.IsExistingCloudProject == false)
                    await LinkNornetixBoxToProject(project);

                // Set only after a full success, so a project stays flagged as new, and is linked
                // again on the next upload, until both the PUT and the link succeed.
                project.IsExistingCloudProject = true;
                return project;
            }
            catch
            {
                _logger.LogInformation("Retry {name} - attempt {i}/{count}", nameof(UploadProject), i, 3);
            }
            i++;
        }
        throw new Exception($"{nameof(UploadProject)} failed after 3 attempts");
    }

    private async Task LinkNornetixBoxToProject(ProjectDetails project)
    {
        _logger.LogInformation("Linking project '{project}' to Box '{box}'", project.Id, project.NornetixBoxSerialNumber);

        // A fresh device id is generated on every call, so each outer retry from UploadProject
        // targets a different device path.
        var deviceId = Guid.NewGuid();
        var body = BuildJsonRequestBody(new
        {
            id = deviceId,
            serialnumber = project.NornetixBoxSerialNumber
        });

        var i = 0;
        while (i < 3)
        {
            try
            {
                using var response = await _httpClient.PutAsync($"projects/{project.Id}/devices/{deviceId}", body);
                await LogResponse(response);

                response.EnsureSuccessStatusCode();
                return;
            }
            catch
            {
                _logger.LogInformation("Retry {name} - attempt {i}/{count}", nameof(LinkNornetixBoxToProject), i, 3);
            }
            i++;
        }
        throw new Exception($"{nameof(LinkNornetixBoxToProject)} failed after 3 attempts");
    }

    public async Task UploadInterventionReport(InterventionReport report)
    {
        var intervention = report.Intervention;
        var project = intervention.Project;
        _logger.LogInformation("Creating report for intervention '{id}'", intervention.Id);

        // The message joins reference, requester name and report text with the platform newline; a
        // null part becomes an empty line because interpolation renders null as empty. A new
        // reportId is generated per call.
        var body = BuildJsonRequestBody(new
        {
            installationId = intervention.Id,
            reportId = Guid.NewGuid(),
            reportMessage =
                $"{report.InterventionReference}{Environment.NewLine}{report.InterventionRequesterName}{Environment.NewLine}{report.ReportMessage}"
        });

        var i = 0;
        while (i < 3)
        {
            try
            {
                using var response = await _httpClient.PostAsync($"projects/{project.Id}/interventionReport", body);
                await LogResponse(response);

                response.EnsureSuccessStatusCode();
                return;
            }
            catch
            {
                _logger.LogInformation("Retry {name} - attempt {i}/{count}", nameof(UploadInterventionReport), i, 3);
            }
            i++;
        }
        throw new Exception($"{nameof(UploadInterventionReport)} failed after 3 attempts");
    }


    public async Task UploadSnapshot(string snapshotType, Intervention intervention)
    {
        var project = intervention.Project;
        // Any snapshotType other than Intervention.INITIAL selects the final snapshot; the type
        // string also names the uploaded file, e.g. type X is sent as X.json.
        var snapshot = snapshotType == Intervention.INITIAL ? intervention.InitialSnapshot : intervention.FinalSnapshot;
        // A missing snapshot throws ArgumentNullException before any request, outside the retry
        // loop.
        ArgumentNullException.ThrowIfNull(snapshot);

        var body = new StringContent(snapshot, Encoding.UTF8, "application/json");

        _logger.LogInformation("Uploading '{snapshot}'", snapshotType);

        var i = 0;
        while (i < 3)
        {
            try
            {
                using var response = await _httpClient.PostAsync(
                    $"projects/{project.Id}/uploadData?installationId={intervention.Id}&mediaType=DNT&fileName={snapshotType}.json", body);
                await LogResponse(response);

                response.EnsureSuccessStatusCode();
                return;
            }
            catch
            {
                _logger.LogInformation("Retry {name} - attempt {i}/{count}", nameof(UploadSnapshot), i, 3);
            }
            i++;
        }
        throw new Exception($"{nameof(UploadSnapshot)} failed after 3 attempts");
    }
    
    public async Task UploadTerminalLog(string terminalLog, Intervention intervention)
    {
        var project = intervention.Project;

        // ASCII encoding replaces any non-ASCII character in the log with a question mark before
        // sending.
        var body = new StringContent(terminalLog, Encoding.ASCII, "text/plain");

        var i = 0;
        while (i < 3)
        {
            try
            {
                using var response = await _httpClient.PostAsync(
                    $"projects/{project.Id}/uploadData?installationId={intervention.Id}&mediaType=Unknown&fileName=TerminalLog.txt", body);
                await LogResponse(response);

                response.EnsureSuccessStatusCode();
                return;
            }
            catch
            {
                _logger.LogInformation("Retry {name} - attempt {i}/{count}", nameof(UploadTerminalLog), i, 3);
            }
            i++;
        }
        throw new Exception($"{nameof(UploadTerminalLog)} failed after 3 attempts");
    }


    /// <summary>
    /// Returns the raw JSON text without parsing it; validating and storing it are left to the
    /// caller.
    /// </summary>
    public async Task<string> DownloadProductConfig()
    {
        _logger.LogInformation("Requesting Product Config");

        var i = 0;
        while (i < 3)
        {
            try
            {
                using var response = await _httpClient.GetAsync("application/productConfig");
                await LogResponse(response);

                response.EnsureSuccessStatusCode();
                return await response.Content.ReadAsStringAsync();
            }
            catch
            {
                _logger.LogInformation("Retry {name} - attempt {i}/{count}", nameof(DownloadProductConfig), i, 3);
            }
            i++;
        }
        throw new Exception($"{nameof(DownloadProductConfig)} failed after 3 attempts");
    }
    
    /// <summary>
    /// Never throws: a failed request, a non-success status or a body of JSON null all end with
    /// IsCloudAvailable false, while a parsed body sets it from IsHealthy. Unlike the other calls
    /// it makes a single attempt.
    /// </summary>
    public async Task UpdateCloudAvailability()
    {
        try
        {
            using var response = await _httpClient.GetAsync("health");
            await LogResponse(response);

            response.EnsureSuccessStatusCode();

            var jsonBody = await response.Content.ReadAsStringAsync();
            var status = JsonSerializer.Deserialize<InstallerApiHealthStatusResponse>(jsonBody) ??
                throw new NullReferenceException();
            IsCloudAvailable = status.IsHealthy;
        }
        catch (Exception err)
        {
            _logger.LogError("API health request error {err}", err.Message);
            IsCloudAvailable = false;
        }
    }

    /// <summary>
    /// The shared options omit null-valued properties, and property names keep their C# spelling,
    /// so the anonymous objects spell the API's field names such as installationId directly. The
    /// full JSON is logged before sending.
    /// </summary>
    private StringContent BuildJsonRequestBody<T>(T body)
    {
        string json = JsonSerializer.Serialize(body, _jsonSerializerOptions);
        _logger.LogInformation("JSON RequestBody: {body}", json);

        return new StringContent(json, Encoding.UTF8, "application/json");
    }

    /// <summary>
    /// Runs before callers check the status, so error responses are logged with their body too;
    /// missing request details are logged as unknown.
    /// </summary>
    private async Task LogResponse(HttpResponseMessage httpResponseMessage)
    {
        var endpoint = httpResponseMessage.RequestMessage?.RequestUri?.AbsoluteUri ?? "unknown";
        var method = httpResponseMessage.RequestMessage?.Method.Method ?? "unknown";
        var response = await httpResponseMessage.Content.ReadAsStringAsync();
        _logger.LogInformation("{method} '{endpoint}' Response: {response}", method, endpoint, response);
    }
}
