/*
 * Declares a factory contract that hands out product config service instances on request.
 */
namespace IXRORA.Storage;

public interface IProductConfigServiceFactory
{
    IProductConfigService CreateProductConfigService();
}
