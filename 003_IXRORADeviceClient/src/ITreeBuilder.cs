using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IXRORA.DeviceClient.Models;

namespace IXRORA.DeviceClient;

/// <summary>
/// Describes a tree builder service.
/// </summary>
public interface ITreeBuilder
{
    /// <summary>
    /// Returns the node tree.
    /// </summary>
    /// <param name="deviceClient"></param>
    /// <param name="cancellationToken"></param>
    Task<ComponentTreeNode?> GetNodeTree(IDeviceClient deviceClient, CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns if the given node is or is a child of a node with the given node id.
    /// </summary>
    /// <param name="node"></param>
    /// <param name="nodeId"></param>
    /// <returns></returns>
    public static bool IsChildNode(ComponentTreeNode node, int nodeId)
    {
        // Depth-first search over the node and its descendants; the node itself counts when its
        // own id equals nodeId.
        if (node.NodeId == nodeId || node.Nodes.Any(n => n.NodeId == nodeId))
            return true;

        foreach (ComponentTreeNode childNode in node.Nodes)
        {
            if (IsChildNode(childNode, nodeId))
                return true;
        }

        return false;
    }
}
