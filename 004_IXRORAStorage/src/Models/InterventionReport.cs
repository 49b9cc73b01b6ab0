using System;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace IXRORA.Storage.Models;

/// <summary>
/// Sent to the cloud as JSON. InterventionId is written as "installationId" and Id as "id". The
/// local project link and the navigations are never serialized.
/// </summary>
public class InterventionReport {
    /// <summary>
    /// Required by cloud API.
    /// </summary>
    [JsonRequired]
    [JsonPropertyName("installationId")]
    public required Guid InterventionId { get; set; }
    /// <summary>
    /// This is the local IXRORA project Id. It's used as a foreign key for local Sql db. Json serialization would cause conflict with "id" property. 
    /// </summary>
    [JsonIgnore]
    public required Guid ProjectDetailsId { get; set; }
    /// <summary>
    /// EF Core Intervention Id. Could have named it IntervnetionId but duplicate name to above causes json serialization conflict with installationId.
    /// Should be considered private.
    /// </summary>
    [Key]
    [JsonPropertyName("id")]
    public Guid Id { get; set; } = Guid.NewGuid();

    /// <summary>
    /// SQL DB foreign key and nav property
    /// </summary>
    [JsonIgnore]
    public Intervention? Intervention { get; set; } = null!;
    /// <summary>
    /// SQL DB foreign key and nav property
    /// </summary>
    [JsonIgnore]
    public ProjectDetails? Project { get; set; } = null!;

    /// <summary>
    /// These two fields are serialized under their property names. InitReportForCloud also folds
    /// them into the report text.
    /// </summary>
    [Display(Name = "Reference Number")]
    public string? InterventionReference { get; set; }
    public string? InterventionRequesterName { get; set; }
    /// <summary>
    /// Required for validation and sent as "report"; a null value fails validation.
    /// </summary>
    [Required]
    [JsonPropertyName("report")]
    public string? ReportMessage { get; set; }

    /// <summary>
    /// Prepares the local intervention report for sending to the Cloud API.
    /// Combines the local intervention report fields into single intervention report string.
    /// Needed because the Cloud API currently has a single report field.
    /// </summary>
    public void InitReportForCloud() {
        // Modifies ReportMessage in place. Reference "R-17", requester "Doe" and message "Done"
        // give "R-17⏎Doe⏎Done", where ⏎ is Environment.NewLine. Null parts become empty lines. A
        // second call prepends again.
        ReportMessage = InterventionReference + Environment.NewLine + InterventionRequesterName + Environment.NewLine + ReportMessage;
    }
}
