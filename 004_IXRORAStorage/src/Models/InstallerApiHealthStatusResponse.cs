/*
 * Reads the JSON "status" field of a health check reply into a model that answers whether the
 * reply is healthy.
 */
using System;
using System.Text.Json.Serialization;

namespace IXRORA.Storage.Models;

internal class InstallerApiHealthStatusResponse {
    public const string UNKNOWN = "Unknown";
    public const string HEALTHY = "Healthy";

    [JsonPropertyName("status")]
    public required string Status { get; set; } = UNKNOWN;
    /// <summary>
    /// The match ignores case, so "healthy" counts as healthy, while "Unknown" or any other text
    /// does not.
    /// </summary>
    public bool IsHealthy => Status.Equals(HEALTHY, StringComparison.OrdinalIgnoreCase);
}
