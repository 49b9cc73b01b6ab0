using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace IXRORA.Storage.Models;
/// <summary>
/// One service visit of a project. It counts as finished only once both the initial and the final
/// snapshot are stored.
/// </summary>
public class Intervention {
    public const string INITIAL = "initial";
    public const string FINAL = "final";
    /// <summary>
    /// EF Core Intervention Id
    /// </summary>
    [Key]
    public Guid Id { get; set; } = Guid.NewGuid();
    /// <summary>
    /// The required modifier forces callers to set Project. The null! initializer only silences the
    /// nullable warning.
    /// </summary>
    public required ProjectDetails Project { get; set; } = null!;
    /// <summary>
    /// EF Core Collection nav property
    /// </summary>
    public ICollection<InterventionLogEvent> LogEvents { get; set; } = new List<InterventionLogEvent>();
    /// <summary>
    /// Json exported with Sensor and Parameter details config by Installer APP via config APIs
    /// </summary>
    public string? InitialSnapshot { get; set; }
    /// <summary>
    /// Json exported with Sensor and Parameter details config by Installer APP via config APIs
    /// </summary>
    public string? FinalSnapshot { get; set; }


    /// <summary>
    /// The name follows EF Core's foreign key convention for the ProjectDetails principal, which
    /// pairs it with Project.
    /// </summary>
    public Guid ProjectDetailsId { get; set; }

    /// <summary>
    /// SQL DB foreign key and nav property
    /// </summary>
    public InterventionReport? Report { get; set; }
    /// <summary>
    /// Not stored as a column. It is recomputed from the snapshots, and a final snapshot alone is
    /// not enough.
    /// </summary>
    [NotMapped]
    public bool IsFinishedIntervention => FinalSnapshot != null && InitialSnapshot != null;
}
