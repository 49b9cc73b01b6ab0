using IXRORA.Common.Models;

namespace IXRORA.BlazorApp.Models;

/// <summary>
/// What the service page read from the unit before the intervention view opens.
/// </summary>
public class InterventionStartData
{
    public required SystemInfo SystemInfo { get; init; }
    public required SystemConfig SystemConfig { get; init; }
    public required NodeInfo RootInfoNode { get; init; }
    public required NodeConfig RootConfigNode { get; init; }
}
