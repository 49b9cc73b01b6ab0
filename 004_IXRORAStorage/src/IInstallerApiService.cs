/*
 * Declares the cloud-facing calls: a cloud availability flag with a change event and a refresh
 * method, project lookup by Nornetix box serial, project upload, uploads of reports, snapshots and
 * terminal logs, and a product config download.
 */
using System;
using System.Threading.Tasks;
using IXRORA.Storage.Models;

namespace IXRORA.Storage
{
    public interface IInstallerApiService {
        event Action<bool>? OnCloudAvailabilityChange;

        bool IsCloudAvailable { get; }

        Task UpdateCloudAvailability();
        /// <summary>
        /// The nullable result allows for a serial that has no matching project.
        /// </summary>
        Task<ProjectDetails?> GetProjectByNornetixBoxSerial(string nornetixBoxSerialNumber);
        Task<ProjectDetails?> UploadProject(ProjectDetails project);
        Task UploadInterventionReport(InterventionReport interventionReport);
        Task UploadSnapshot(string snapshotType, Intervention intervention);
        Task UploadTerminalLog(string terminalLog, Intervention intervention);
        Task<string> DownloadProductConfig();
    }
}
