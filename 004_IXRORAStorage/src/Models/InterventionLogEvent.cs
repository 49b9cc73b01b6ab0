/*
 * Stores one piece of terminal output for an intervention, linked to it by InterventionId and
 * stamped in UTC when created.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace IXRORA.Storage.Models;

public class InterventionLogEvent {
    public int Id { get; set; }
    public Guid InterventionId { get; set; }
    public required string TerminalOutput { get; set; }
    /// <summary>
    /// UTC time of the event
    /// </summary>
    public DateTime TimeStamp { get; set; } = DateTime.UtcNow;
}
