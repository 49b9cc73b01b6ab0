/*
 * Creates product config services, passing each one the same manager received through the primary
 * constructor.
 */
namespace IXRORA.Storage;

public class ProductConfigServiceFactory(IProductConfigManager manager) : IProductConfigServiceFactory
{
    private IProductConfigManager productConfigManager = manager;

    public IProductConfigService CreateProductConfigService()
    {
        // Each call builds a new service; none is cached.
        return new ProductConfigService(productConfigManager);
    }
}
