/*
 * Keeps installer projects, their interventions, snapshots, reports and terminal log events in a
 * local EF Core database, and pushes queued reports to the cloud through the installer API
 * service. Most methods open a short-lived context from the factory and dispose it on return, so
 * returned entities are detached and carry only the related data loaded through Include.
 * ReportQueueCount mirrors the number of stored reports and raises an event when it changes.
 * Initialize must run to load that count, since the constructor starts it at zero. Uploading runs
 * SyncLocalProjectIds, then uploads projects, snapshots, reports and optionally terminal logs, and
 * finally deletes what was uploaded.
 */
using IXRORA.Authentication;
using IXRORA.Common;
using IXRORA.Common.Factories;
using IXRORA.Common.Models;
using IXRORA.Storage.Models;
using IXRORA.Storage.Options;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

namespace IXRORA.Storage
{
    public class ProjectService : IProjectService, IProjectTestService
    {
        /// <summary>
        /// Raised with the new value each time the ReportQueueCount setter actually changes the
        /// stored count.
        /// </summary>
        public event Action<int>? ReportQueueCountChanged;
        /// <summary>
        /// Event that is fired when the report is uploaded to the cloud.
        /// A report document is sent as event parameter.
        /// </summary>
        public event Action<InterventionReport>? ReportUploaded;

        public int ReportQueueCount
        {
            // A null identity compares unequal to true, so it counts as not authenticated and the
            // getter reports 0 while the stored count stays untouched.
            get => _authService.CurrentUser.Identity?.IsAuthenticated == true ? _reportQueueCount : 0;
            set
            {
                // Setting the same value is a no-op, so listeners hear only real changes: going
                // from 3 to 3 raises nothing, while going from 3 to 2 raises the event with 2.
                if (_reportQueueCount == value)
                    return;

                _reportQueueCount = value;
                ReportQueueCountChanged?.Invoke(_reportQueueCount);
            }
        }

        private readonly ILogger<IProjectService> _logger;
        private readonly IDbContextFactory<AppDbContext> _dbFactory;
        private readonly IInstallerApiService _installerApiService;
        private readonly IAuthenticationService _authService;
        private readonly IProductConfigService _productConfigService;
        private int _reportQueueCount = 0;

        public ProjectService(
            ILogger<IProjectService> logger,
            IDbContextFactory<AppDbContext> dbFactory,
            IInstallerApiService installerApiService,
            IAuthenticationService authService,
            IProductConfigService productConfigService)
        {
            _logger = logger;
            _dbFactory = dbFactory;
            _installerApiService = installerApiService;
            _authService = authService;
            _productConfigService = productConfigService;

            _reportQueueCount = 0;
        }

        public void Initialize()
        {
            using var context = _dbFactory.CreateDbContext();

            // Assigning through the property rather than the field raises ReportQueueCountChanged
            // when the stored count differs from the initial 0.
            ReportQueueCount = context.InterventionReports.Count();
        }

        public void ClearLocalDb()
        {
            using var context = _dbFactory.CreateDbContext();

            // Each RemoveRange enumerates its whole set to track the rows. The single SaveChanges
            // below then commits all the deletions together.
            context.LogEvents.RemoveRange(context.LogEvents);
            context.ProductConfigRecords.RemoveRange(context.ProductConfigRecords);
            context.InterventionReports.RemoveRange(context.InterventionReports);
            context.Interventions.RemoveRange(context.Interventions);
            context.Projects.RemoveRange(context.Projects);

            context.SaveChanges();
            // The table is now empty, so the count is set directly instead of being re-queried.
            ReportQueueCount = 0;
        }

        public void StoreProject(ProjectDetails projectDetails)
        {
            // Only the local database is written here; nothing is sent to the cloud.
            StoreProjectInLocalStorage(projectDetails);
        }

        public void StoreProjectInLocalStorage(ProjectDetails projectDetails)
        {
            using var context = _dbFactory.CreateDbContext();

            // This writes to the caller's object, so the default InstallationDate stays visible to
            // the caller after the call.
            projectDetails.InstallationDate ??= projectDetails.CreatedOn;

            _logger.LogInformation("Storing project '{project}' in db", projectDetails.NornetixBoxSerialNumber);
            // Acts as an upsert keyed on Id: Update writes a detached project that already has a
            // stored row, and Add inserts one that doesn't.
            if (context.Projects.Any(p => projectDetails.Id == p.Id))
            {
                context.Projects.Update(projectDetails);
            }
            else
            {
                context.Projects.Add(projectDetails);
            }
            context.SaveChanges();

        }

        public async Task<ProjectDetails> GetProjectByNornetixBoxSerial(string nornetixBoxSerial)
        {
            // The local copy wins. The cloud is asked only when no local project has this serial.
            ProjectDetails? localExistingProject = GetProjectByNornetixSerialFromLocalStorage(nornetixBoxSerial);
            if (localExistingProject != null) return localExistingProject;

            ProjectDetails project;
            // Neither the cloud result nor the offline placeholder, which carries only the serial,
            // is stored by this method.
            if (_installerApiService.IsCloudAvailable)
                project = await _installerApiService.GetProjectByNornetixBoxSerial(nornetixBoxSerial);
            else
                project = new ProjectDetails() { NornetixBoxSerialNumber = nornetixBoxSerial };

            return project;
        }

        /// <summary>
        /// Returns all the finished interventions for the project with the specified serial number.
        /// </summary>
        /// <param name="projectDetails">Project to retrieve interventions for.</param>
        /// <returns>Interventions of project from serial number</returns>
        public IEnumerable<Intervention> GetFinishedInterventionsForProject(ProjectDetails projectDetails)
        {
            // Throws ArgumentNullException when the project has no serial, before the database is
            // touched.
            ArgumentNullException.ThrowIfNull(projectDetails.NornetixBoxSerialNumber);

            // An unknown serial yields an empty sequence rather than null.
            IEnumerable<Intervention> interventions =
                GetProjectByNornetixSerialFromLocalStorage(projectDetails.NornetixBoxSerialNumber)?.Interventions
                ?? [];

            // Deferred filter over the already loaded collection; it runs in memory each time the
            // result is enumerated.
            return interventions.Where(i => i.IsFinishedIntervention);
        }

        private ProjectDetails? GetProjectByNornetixSerialFromLocalStorage(string nornetixBoxSerial)
        {
            using var context = _dbFactory.CreateDbContext();

            // The context is disposed on return, so interventions and reports are loaded eagerly
            // here. Only the first match is returned, or null when none exists.
            return context.Projects
                .Include(p => p.Interventions)
                .Include(p => p.Reports)
                .FirstOrDefault(p => p.NornetixBoxSerialNumber == nornetixBoxSerial);
        }

        public Intervention? GetUnfinishedInterventionForProject(string nornetixBoxSerial)
        {
            using var context = _dbFactory.CreateDbContext();

            _logger.LogInformation("Searching unfinished intervention for '{serial}'", nornetixBoxSerial);
            // ToList loads every stored intervention with its project, and the filter then runs in
            // memory on the loaded objects. The result is the first unfinished intervention for
            // the serial, or null.
            return
                context.Interventions
                .Include(i => i.Project)
                .ToList()
                .FirstOrDefault(
                    i =>
                    i.Project.NornetixBoxSerialNumber == nornetixBoxSerial
                    && !i.IsFinishedIntervention
                );

        }

        public Intervention CreateIntervention(string nornetixBoxSerial)
        {
            using var context = _dbFactory.CreateDbContext();

            // First throws InvalidOperationException when no project with this serial is stored,
            // so the project has to be stored locally beforehand.
            var projectDetails = context.Projects.First(p => p.NornetixBoxSerialNumber == nornetixBoxSerial);

            var newIntervention = new Intervention
            {
                Project = projectDetails
            };

            // The returned entity is the tracked instance after SaveChanges, handed back detached
            // once the context is disposed.
            var intervention = context.Interventions.Add(newIntervention).Entity;
            context.SaveChanges();

            _logger.LogInformation("db: new intervention added for {project}", projectDetails.NornetixBoxSerialNumber);
            return intervention;

        }

        public void StoreInitialSnapshot(
            Intervention intervention,
            SystemInfo systemInfo,
            SystemConfig systemConfig,
            IEnumerable<NodeInfo> allInfoNodes,
            IEnumerable<NodeConfig> allConfigNodes,
            string nornetixSerial,
            string appName,
            string appVersion,
            string productConfigVersion)
        {
            using var context = _dbFactory.CreateDbContext();
            // Metadata is tagged INITIAL so the serialized document records which of the two
            // snapshots it is.
            SnapshotMetaData snapshotMetaData = SnapshotFactory.CreateMetaData(appName, appVersion, Intervention.INITIAL, nornetixSerial, productConfigVersion);
            Dictionary<string, object> snapshot = SnapshotFactory.Create(systemInfo, systemConfig, allInfoNodes, allConfigNodes, snapshotMetaData);
            // The shared options leave out null-valued properties from the JSON.
            String initialSnapShotString = JsonSerializer.Serialize(snapshot, JsonSerializerOptions);

            intervention.InitialSnapshot = initialSnapShotString;
            // Update attaches the possibly detached intervention and writes all its columns,
            // including the new snapshot string.
            context.Interventions.Update(intervention);
            context.SaveChanges();
        }

        /// <summary>
        /// Store the final state of a box.
        /// </summary>
        /// <param name="intervention">Intervention to store the snapshot in</param>
        /// <param name="systemInfo">Current SystemInfo</param>
        /// <param name="systemConfig">Current SystemConfig</param>
        /// <param name="allInfoNodes">Current Info of all nodes</param>
        /// <param name="allConfigNodes">Current Configuration of all nodes</param>
        /// <param name="nornetixSerial">Serialnumber of the product</param>
        /// <param name="appName">The name of the application. To be stored in the document metadata.</param>
        /// <param name="appVersion">The version of the application. To be stored in the document metadata.</param>
        /// <param name="productConfigVersion">The version of the productconfig used. To be stored in the document metadata.</param>
        public void StoreFinalSnapshot(
            Intervention intervention,
            SystemInfo systemInfo,
            SystemConfig systemConfig,
            IEnumerable<NodeInfo> allInfoNodes,
            IEnumerable<NodeConfig> allConfigNodes,
            string nornetixSerial,
            string appName,
            string appVersion,
            string productConfigVersion)
        {
            using var context = _dbFactory.CreateDbContext();
            // Same steps as StoreInitialSnapshot, but tagged FINAL and written to FinalSnapshot.
            SnapshotMetaData snapshotMetaData = SnapshotFactory.CreateMetaData(appName, appVersion, Intervention.FINAL, nornetixSerial, productConfigVersion);
            Dictionary<string, object> snapshot = SnapshotFactory.Create(systemInfo, systemConfig, allInfoNodes, allConfigNodes, snapshotMetaData);
            String finalSnapShotString = JsonSerializer.Serialize(snapshot, JsonSerializerOptions);

            intervention.FinalSnapshot = finalSnapShotString;
            context.Interventions.Update(intervention);
            context.SaveChanges();
        }

        public void RemoveIntervention(Intervention intervention)
        {
            using var context = _dbFactory.CreateDbContext();

            // The intervention's log events are queued for removal with the intervention itself,
            // and one SaveChanges commits both. Reports pointing at the intervention are not
            // touched here.
            context.LogEvents.RemoveRange(
                context.LogEvents.Where(le => le.InterventionId == intervention.Id)
            );


            context.Interventions.Remove(intervention);
            context.SaveChanges();
        }

        public void SaveReport(InterventionReport interventionReport)
        {
            using var context = _dbFactory.CreateDbContext();

            context.InterventionReports.Add(interventionReport);
            context.SaveChanges();

            // Recounting from the table, rather than adding one, keeps the count equal to every
            // stored report.
            ReportQueueCount = context.InterventionReports.Count();
        }

        public async Task UploadQueue()
        {
            // Local projects already known to the cloud are swapped for their cloud copies before
            // anything is uploaded.
            await SyncLocalProjectIds();

            using var context = _dbFactory.CreateDbContext();

            // This builds a query without running it. It is enumerated once inside
            // UploadReportProjects and again by the loop below, so each pass queries the database.
            var reports =
                context.InterventionReports
                .Include(r => r.Project)
                .Include(r => r.Intervention)
                .Include(r => r.Intervention.LogEvents);

            await UploadReportProjects(reports);
            // Local countdown from the visible count. Each decrement goes through the setter and
            // raises the event: with 3 reports it reports 2, 1, then 0.
            int queueCount = ReportQueueCount;
            List<InterventionReport> uploadedReports = [];
            // If any upload throws, the loop stops and cleanup is never reached, so no report is
            // deleted.
            foreach (InterventionReport report in reports)
            {
                Intervention intervention = report.Intervention;

                await UploadSnapshots(intervention);
                await _installerApiService.UploadInterventionReport(report);
                // Terminal logs are sent only when the product configuration enables log upload.
                if (_productConfigService.IsTerminalLogUploadEnabled)
                {
                    await UploadTerminalLog(intervention);
                }

                ReportQueueCount = --queueCount;
                uploadedReports.Add(report);
                ReportUploaded?.Invoke(report);
            }

            // After every report has uploaded, only the uploaded reports and what they alone tie to
            // are deleted; reports saved meanwhile and unfinished interventions stay.
            CleanupReportQueue(context, uploadedReports);

            // The final recount replaces the countdown with what is really left, such as reports
            // saved while the upload ran.
            ReportQueueCount = context.InterventionReports.Count();
        }

        public async Task UploadSnapshots(Intervention intervention)
        {
            // The initial snapshot is uploaded before the final one, both for the same
            // intervention.
            await _installerApiService.UploadSnapshot(Intervention.INITIAL, intervention);
            await _installerApiService.UploadSnapshot(Intervention.FINAL, intervention);
        }

        public async Task UploadReportProjects(IEnumerable<InterventionReport> reports)
        {
            // Distinct drops repeated project objects, so a project with several queued reports is
            // uploaded once.
            List<ProjectDetails> projects = reports.Select(r => r.Project).Distinct().ToList();

            foreach (ProjectDetails project in projects)
            {
                await _installerApiService.UploadProject(project);
            }
        }

        public async Task UploadTerminalLog(Intervention intervention)
        {
            // Interventions without log events send nothing.
            if (intervention.LogEvents.Count > 0)
            {
                string log = string.Empty;
                // Each event becomes one line of timestamp, a space and the terminal output, so
                // two events give two newline-terminated lines.
                foreach (InterventionLogEvent logEvent in intervention.LogEvents)
                    log += $"{logEvent.TimeStamp} {logEvent.TerminalOutput}{Environment.NewLine}";

                await _installerApiService.UploadTerminalLog(log, intervention);
            }
        }

        public static void CleanupReportQueue(AppDbContext context, List<InterventionReport> uploadedReports)
        {
            // Static so the caller's context is used, letting it clear the uploaded reports in one
            // save: their interventions and log events go too, and their projects once no other
            // intervention is stored for them.
            List<Guid> interventionIds = uploadedReports.Select(r => r.InterventionId).ToList();
            // Log events go through the loaded Intervention navigation, so the reports must be
            // loaded with their interventions and log events.
            context.LogEvents.RemoveRange(uploadedReports.SelectMany(r => r.Intervention!.LogEvents));
            context.InterventionReports.RemoveRange(uploadedReports);
            context.Interventions.RemoveRange(uploadedReports.Select(r => r.Intervention!));
            // The Any query reads the database before SaveChanges, when the uploaded interventions
            // still exist, so those ids are excluded. A project whose interventions A (uploaded)
            // and B (still open) are stored is kept; with only A it is removed.
            context.Projects.RemoveRange(uploadedReports.Select(r => r.Project!).Distinct()
                .Where(p => !context.Interventions.Any(i => i.ProjectDetailsId == p.Id && !interventionIds.Contains(i.Id))));

            context.SaveChanges();
        }

        public async Task SyncLocalProjectIds()
        {
            List<ProjectDetails> localProjects = [];
            // All local projects and their children are read into memory, and the context is
            // closed before the slow cloud calls.
            using (var ctx = _dbFactory.CreateDbContext())
            {
                localProjects.AddRange(
                    ctx.Projects
                        .Include(p => p.Interventions)
                        .Include(p => p.Reports)
                );
            }

            // Iterate over all local projects and check on API if the cloud project is not empty, then don't need to upload local project
            // Delete interventions and reports from local DB for this project and change projectDetails id to cloud project guid and reinserting all to local database.
            foreach (ProjectDetails localProject in localProjects)
            {
                // One cloud lookup per local project, made in sequence.
                var cloudProject = await _installerApiService.GetProjectByNornetixBoxSerial(localProject.NornetixBoxSerialNumber);
                // An empty cloud project means the cloud doesn't know this serial, so the local
                // project stays as is and is uploaded later.
                if (cloudProject.IsEmptyProject)
                {
                    continue;
                }

                // the local project is already present on the cloud and doesn't need to be uploaded.
                ReplaceLocalProject(cloudProject, localProject);


            }
        }

        /// <summary>
        /// Rebuilds the local graph under the cloud project's Id. Local-only address and reference
        /// fields are copied onto the cloud project, and new intervention and report objects point
        /// at it. Intervention ids are kept, so reports and log events still link to them.
        /// </summary>
        public void ReplaceLocalProject(ProjectDetails cloudProject, ProjectDetails localProject)
        {
            ICollection<Intervention> intervList = localProject.Interventions;
            ICollection<InterventionReport> reportList = localProject.Reports;
            List<Intervention> newIntervList = [];
            List<InterventionReport> newReportList = [];
            List<InterventionLogEvent> newLogEventList = [];

            // Keep backup for fields that are updated locally, and not synced with the cloud.
            cloudProject.ProjectReference = localProject.ProjectReference;
            cloudProject.Street = localProject.Street;
            cloudProject.HouseNumber = localProject.HouseNumber;
            cloudProject.PostalCode = localProject.PostalCode;
            cloudProject.City = localProject.City;
            cloudProject.Country = localProject.Country;
            cloudProject.IsGroundBound = localProject.IsGroundBound;

            foreach (Intervention interv in intervList)
            {
                // Only Id, both snapshots and the project link are copied; any other intervention
                // fields are not carried over.
                newIntervList.Add(new Intervention
                {
                    Id = interv.Id,
                    FinalSnapshot = interv.FinalSnapshot,
                    ProjectDetailsId = cloudProject.Id,
                    InitialSnapshot = interv.InitialSnapshot,
                    Project = cloudProject
                });
            }

            foreach (InterventionReport report in reportList)
            {
                newReportList.Add(new InterventionReport
                {
                    InterventionId = report.InterventionId,
                    ProjectDetailsId = cloudProject.Id,
                    InterventionReference = report.InterventionReference,
                    InterventionRequesterName = report.InterventionRequesterName,
                    ReportMessage = report.ReportMessage
                });
            }

            using var ctx = _dbFactory.CreateDbContext();
            {
                foreach (Intervention intervention in intervList)
                {
                    // Log events are gathered from the database per intervention, because the
                    // loaded projects include interventions and reports but not their log events.
                    newLogEventList.AddRange(
                        ctx.LogEvents
                        .Where(le => le.InterventionId == intervention.Id)
                    );
                }

                ctx.LogEvents.RemoveRange(newLogEventList);
                ctx.Interventions.RemoveRange(intervList);
                ctx.InterventionReports.RemoveRange(reportList);
                ctx.Projects.Remove(localProject);
                // The old rows are deleted and saved before the new ones are added, because the
                // same intervention ids and log event instances are inserted again, and one
                // context cannot track a deleted and an added entity with the same key.
                ctx.SaveChanges();

                ctx.Projects.Add(cloudProject);
                ctx.Interventions.AddRange(newIntervList);
                ctx.InterventionReports.AddRange(newReportList);
                // The same log event objects are added back; once the first save has detached
                // them, they are inserted again under unchanged intervention ids.
                ctx.LogEvents.AddRange(newLogEventList);
                ctx.SaveChanges();
            }
        }

        public async Task UpdateCloudAvailability()
        {
            await _installerApiService.UpdateCloudAvailability();
        }

        /// <summary>
        /// Shared by both snapshot methods so that null properties are omitted from the stored
        /// JSON.
        /// </summary>
        private static readonly JsonSerializerOptions JsonSerializerOptions = new JsonSerializerOptions
        {
            DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull
        };
    }
}
