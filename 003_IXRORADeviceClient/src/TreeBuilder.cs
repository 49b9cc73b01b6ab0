/*
 * Reads the listed parameters for every node from a device client, turns each node into a
 * ComponentTreeNode and links them all under the node with id 1. GetNodeTree does the fetch and
 * conversion, then hands the root and the remaining nodes to MapNodeListToTree, which appends each
 * node to the Nodes list of its association or parent node and marks whether that lookup
 * succeeded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IXRORA.Common.Models;
using IXRORA.DeviceClient.Models;

namespace IXRORA.DeviceClient;

/// <inheritdoc />
public class TreeBuilder : ITreeBuilder
{
    /// <summary>
    /// A node tree builder.
    /// </summary>
    public TreeBuilder()
    {
    }

    /// <inheritdoc />
    public async Task<ComponentTreeNode?> GetNodeTree(IDeviceClient deviceClient,
        CancellationToken cancellationToken = default)
    {
        List<ComponentTreeNode> treeNodes = new();

        IEnumerable<NodeInfo> infoNodes = await deviceClient.GetAllInfoNodesAsync(null,
            new[]
            {
                "Type", "Parent", "Asso", "NetworkType", "Errors", "CommErrorCtr", "Addr", "HopRf",
                "RssiN2M", "RssiN2H", "SubType"
            }, cancellationToken);
        foreach (NodeInfo node in infoNodes)
        {
            int nodeId = node.NodeId;
            // A missing parameter gives a null Value, which Convert.ToInt32 turns into 0, so
            // absent ids and readings become 0 rather than null; for an RF node that is not UCBAT,
            // missing RssiN2M and RssiN2H both read 0 and IsError then reports an error.
            int parentId = Convert.ToInt32(node.GetApiParameter("General.Parent")?.Value);
            int assocId = Convert.ToInt32(node.GetApiParameter("General.Asso")?.Value);
            // Interpolating a null value yields an empty string, so an absent type or network type
            // becomes "".
            string nodeType = $"{node.GetApiParameter("General.Type")?.Value}";
            string networkType = $"{node.GetApiParameter("General.NetworkType")?.Value}";
            int nodeSubTypeId = Convert.ToInt32(node.GetApiParameter("General.SubType")?.Value);
            int commErrorCount = Convert.ToInt32(node.GetApiParameter("NetworkNornetix.CommErrorCtr")?.Value);
            int addr = Convert.ToInt32(node.GetApiParameter("General.Addr")?.Value);
            int hopRf = Convert.ToInt32(node.GetApiParameter("NetworkNornetix.HopRf")?.Value);
            int rssiN2M = Convert.ToInt32(node.GetApiParameter("NetworkNornetix.RssiN2M")?.Value);
            int rssiN2H = Convert.ToInt32(node.GetApiParameter("NetworkNornetix.RssiN2H")?.Value);
            IEnumerable<string> nodeErrors = node.Diag.Errors;

            treeNodes.Add(new ComponentTreeNode(nodeId,
                parentId,
                assocId,
                nodeType,
                networkType,
                nodeErrors,
                commErrorCount,
                nodeSubTypeId,
                addr,
                hopRf,
                rssiN2M,
                rssiN2H));
        }

        // Single throws if no node or more than one node has id 1, so this method never returns
        // null from here despite its signature.
        ComponentTreeNode rootNode = treeNodes.Single(n => n.NodeId.Equals(1));
        IEnumerable<ComponentTreeNode> slaveNodes = treeNodes.Where(n => !n.NodeId.Equals(1));

        return MapNodeListToTree(rootNode, slaveNodes);
    }

    /// <summary>
    /// Map an collection of connected nodes to a tree.
    /// </summary>
    /// <param name="masterNode"></param>
    /// <param name="slaveNodes"></param>
    /// <returns>A <see cref="ComponentTreeNode"/> tree.</returns>
    public static ComponentTreeNode? MapNodeListToTree(ComponentTreeNode masterNode,
        IEnumerable<ComponentTreeNode> slaveNodes)
    {
        List<ComponentTreeNode> allNodes = new() { masterNode };
        allNodes.AddRange(slaveNodes);

        foreach (ComponentTreeNode componentNode in allNodes)
        {
            // Any node sharing the master's id, including a duplicate among the slaves, is skipped
            // and attached to nothing.
            if (componentNode.NodeId.Equals(masterNode.NodeId))
            {
                // We don't have to do anything with this one.
                componentNode.IsValidTreeLocation = true;

                continue;
            }

            ComponentTreeNode directParentNode;
            // AssocId above 0 picks the association target, otherwise ParentId is used; Single
            // throws when no node or several nodes carry that id, and the catch then hangs the
            // node under the master with IsValidTreeLocation false. E.g. AssocId 0 with ParentId 3
            // joins node 3's children, while AssocId 7 with no node 7 lands under the master.
            try
            {
                // ASSOC_ID takes precedence over PARENT_ID
                directParentNode = componentNode.AssocId > 0
                    ? allNodes.Single(otherNode => otherNode.NodeId.Equals(componentNode.AssocId))
                    : allNodes.Single(otherNode => otherNode.NodeId.Equals(componentNode.ParentId));

                componentNode.IsValidTreeLocation = true;
            }
            catch (Exception)
            {
                directParentNode = masterNode;
                componentNode.IsValidTreeLocation = false;
            }

            // Copy the array
            List<ComponentTreeNode> childNodes = new();
            // Nodes starts as an empty array, so a new list is built from the old children plus
            // this node; children keep the order of allNodes.
            childNodes.AddRange(directParentNode.Nodes);
            childNodes.Add(componentNode);

            directParentNode.Nodes = childNodes;
        }

        return masterNode;
    }
}
