/*
 * Extends the project service with a sync of local project ids.
 */
using System.Threading.Tasks;

namespace IXRORA.Storage
{
    public interface IProjectTestService : IProjectService {
        Task SyncLocalProjectIds();
    }
}
