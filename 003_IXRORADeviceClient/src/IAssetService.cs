/*
 * Declares lookups that return a string for a box's master image and for a node's image or icon.
 */
namespace IXRORA.DeviceClient;

public interface IAssetService
{
    string GetMasterImage(string boxName, string boxSubtypeName);

    string GetNodeImage(int nodeId, string nodeType, string networkType, string boxName, string boxSubTypeName, int? nodeSubTypeId);

    string GetNodeIcon(int nodeId, string nodeType, string networkType, string boxName, string boxSubTypeName, int? nodeSubTypeId);
}
