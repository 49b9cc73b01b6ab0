/*
 * Declares reading the product config and refreshing it asynchronously.
 */
using System.Threading.Tasks;
using IXRORA.Storage.Options;

namespace IXRORA.Storage
{
    public interface IProductConfigManager
    {
        ProductConfig GetProductConfig();

        Task UpdateProductConfig();
    }
}
