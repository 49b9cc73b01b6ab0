/*
 * Declares creation of a device client for a given product id.
 */
namespace IXRORA.DeviceClient;

public interface IDeviceClientFactory
{
    Models.IDeviceClient CreateClient(int productId);
}
