/*
 * Declares local project storage with cloud sync. Projects are stored and found by Nornetix box
 * serial, and interventions are created per serial. Each intervention gets an initial and a final
 * snapshot built from the same set of system, node and version arguments. Reports enter through
 * SaveReport. The report queue count, its change event, the upload event and UploadQueue together
 * form the upload side.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using IXRORA.Common.Models;
using IXRORA.Storage.Models;

namespace IXRORA.Storage
{
    public interface IProjectService
    {
        event Action<int>? ReportQueueCountChanged;
        event Action<InterventionReport>? ReportUploaded;

        int ReportQueueCount { get; }

        void Initialize();
        void StoreProject(ProjectDetails projectDetails);
        Task<ProjectDetails?> GetProjectByNornetixBoxSerial(string nornetixBoxSerial);
        Intervention CreateIntervention(string nornetixBoxSerial);
        /// <summary>
        /// The nullable result allows for a serial that has no unfinished intervention.
        /// </summary>
        Intervention? GetUnfinishedInterventionForProject(string nornetixBoxSerial);
        void StoreInitialSnapshot(Intervention intervention, SystemInfo systemInfo, SystemConfig systemConfig, IEnumerable<NodeInfo> allInfoNodes, IEnumerable<NodeConfig> allConfigNodes, string nornetixSerial, string appName, string appVersion, string productConfigVersion);
        /// <summary>
        /// The parameter list is identical to StoreInitialSnapshot, so both snapshots are built
        /// from the same kinds of data.
        /// </summary>
        void StoreFinalSnapshot(Intervention intervention, SystemInfo systemInfo, SystemConfig systemConfig, IEnumerable<NodeInfo> allInfoNodes, IEnumerable<NodeConfig> allConfigNodes, string nornetixSerial, string appName, string appVersion, string productConfigVersion);
        void RemoveIntervention(Intervention intervention);

        IEnumerable<Intervention> GetFinishedInterventionsForProject(ProjectDetails projectDetails);
        void SaveReport(InterventionReport interventionReport);
        void ClearLocalDb();

        Task UploadQueue();
        Task UpdateCloudAvailability();
    }
}
