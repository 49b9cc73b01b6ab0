using System.Collections.Generic;
using System.Linq;

namespace IXRORA.DeviceClient.Models;

/// <summary>
/// This class holds the node status.
/// </summary>
public class ComponentTreeNodeStatus
{
    private readonly IEnumerable<string> errors;
    private readonly int commErrorCount;
    private readonly string nodeType;
    private readonly string networkType;
    private readonly int? addr;
    private readonly int? hopRf;
    private readonly int? rssiN2M;
    private readonly int? rssiN2H;

    /// <summary>
    /// Create a new <see cref="ComponentTreeNodeStatus"/>.
    /// </summary>
    /// <param name="errors"></param>
    /// <param name="commErrorCount"></param>
    /// <param name="nodeType"></param>
    /// <param name="networkType"></param>
    /// <param name="addr"></param>
    /// <param name="hopRf"></param>
    /// <param name="rssiN2M"></param>
    /// <param name="rssiN2H"></param>
    public ComponentTreeNodeStatus(IEnumerable<string> errors, int commErrorCount, string nodeType,
        string networkType, int? addr = null, int? hopRf = null, int? rssiN2M = null, int? rssiN2H = null)
    {
        this.errors = errors;
        this.commErrorCount = commErrorCount;
        this.nodeType = nodeType;
        this.networkType = networkType;
        this.addr = addr;
        this.hopRf = hopRf;
        this.rssiN2M = rssiN2M;
        this.rssiN2H = rssiN2H;
    }

    /// <summary>
    /// Returns True if the node has an error.
    /// </summary>
    public bool IsError =>
        errors.Any(err => err.StartsWith('E')) ||
        commErrorCount > 3 ||
        (networkType == "RF" &&
         nodeType != "UCBAT" &&
         addr == hopRf && rssiN2M == 0) ||
        (networkType == "RF" &&
         nodeType != "UCBAT" &&
         rssiN2M == 0 && rssiN2H == 0);


    /// <summary>
    /// Returns True if the node has a warning.
    /// </summary>
    public bool IsWarning => errors.Any(err => err.StartsWith('W'));
}
