using System;
using System.Collections.Generic;

namespace IXRORA.DeviceClient.Models;

/// <summary>
/// Represents a single node of a component tree.
/// </summary>
public class ComponentTreeNode
{
    /// <summary>
    /// Creates a new <see cref="ComponentTreeNode"/> with the given data.
    /// </summary>
    /// <param name="nodeId"></param>
    /// <param name="parentId"></param>
    /// <param name="assocId"></param>
    /// <param name="nodeType"></param>
    /// <param name="networkType"></param>
    /// <param name="errors"></param>
    /// <param name="commErrorCount"></param>
    /// <param name="subTypeId"></param>
    /// <param name="addr"></param>
    /// <param name="hopRf"></param>
    /// <param name="rssiN2M"></param>
    /// <param name="rssiN2H"></param>
    public ComponentTreeNode(int nodeId, int parentId, int assocId, string nodeType, string networkType,
        IEnumerable<string> errors, int commErrorCount,
        int? subTypeId = null, int? addr = null, int? hopRf = null, int? rssiN2M = null, int? rssiN2H = null)
    {
        NodeId = nodeId;
        ParentId = parentId;
        AssocId = assocId;
        NodeType = nodeType;
        NetworkType = networkType;
        SubTypeId = subTypeId;
        // Starts as valid; only tree mapping clears this, when the parent cannot be found.
        IsValidTreeLocation = true;
        // Starts as an empty array, which tree mapping swaps for a new list when it adds children.
        Nodes = Array.Empty<ComponentTreeNode>();

        Status = new ComponentTreeNodeStatus(errors, commErrorCount, nodeType, networkType, addr, hopRf, rssiN2M,
            rssiN2H);
    }

    /// <summary>
    /// The index of this node.
    /// </summary>
    public int NodeId { get; set; }
    /// <summary>
    /// The id of the parent node.
    /// </summary>
    public int ParentId { get; set; }
    /// <summary>
    /// The id of the node this node is assoc to.
    /// </summary>
    public int AssocId { get; set; }
    /// <summary>
    /// The type of this node.
    /// </summary>
    public string NodeType { get; set; }
    /// <summary>
    /// The networktype of this node.
    /// </summary>
    public string NetworkType { get; set; }
    /// <summary>
    /// The sub type of this node.
    /// </summary>
    public int? SubTypeId { get; set; }
    /// <summary>
    /// Returns true if this node is placed in the tree correctly.
    /// </summary>
    public bool IsValidTreeLocation { get; set; }
    /// <summary>
    /// The child nodes.
    /// </summary>
    public IEnumerable<ComponentTreeNode> Nodes { get; set; }

    /// <summary>
    /// The node status.
    /// </summary>
    public ComponentTreeNodeStatus Status { get; set; }
}
