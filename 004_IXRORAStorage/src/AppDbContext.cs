using IXRORA.Storage.Models;
using Microsoft.EntityFrameworkCore;

namespace IXRORA.Storage;

/// <summary>
/// Each instance opens the SQLite file under the app data directory whose name carries DbVersion,
/// so changing DbVersion points the app at a new, empty file rather than migrating the old one.
/// </summary>
public class AppDbContext : DbContext
{
    public DbSet<ProjectDetails> Projects { get; set; }
    public DbSet<Intervention> Interventions { get; set; }
    public DbSet<InterventionReport> InterventionReports { get; set; }
    public DbSet<ProductConfigRecord> ProductConfigRecords { get; set; }
    public DbSet<InterventionLogEvent> LogEvents { get; set; }

    public string DbFilePath { get; }
    
    public string StatusMessage { get; set; } = string.Empty;
    
    public const string DbVersion = "1.0.5";

    /// <summary>
    /// With DbVersion "1.0.5" this yields "ixrora_v1.0.5.db".
    /// </summary>
    public static string DbFileName => $"ixrora_v{DbVersion}.db";

    public AppDbContext()
    {
        DbFilePath = Path.Join(Common.GlobalConstants.AppDataDirectory, DbFileName);
    }

    protected override void OnConfiguring(DbContextOptionsBuilder options)
        => options.UseSqlite($"Data Source={DbFilePath}");
    
    /// <summary>
    /// Order matters: the fresh-file case must be deleted before Migrate, because a database made
    /// by EnsureCreated has no migration history and Migrate would then try to create tables that
    /// already exist.
    /// </summary>
    public void ApplyMigrations()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(DbFilePath)!); // SQLite creates the file but not its folder
        if (Database.EnsureCreated()) // Create db if it doesn't exist
            Database.EnsureDeleted(); // Delete db immediately if it did not exist (needed for migration support)
        else if (!HasMigrationSupport()) // Check if the database has support for migrations
            FixMigrationSupport(); // Add __EFMigrations structure to enable migration support
        
        Database.Migrate(); // Apply pending migrations to the database
    }

    /// <summary>
    /// Opens and closes the connection itself so the raw command can run before EF has opened one;
    /// returns true only when the history table is listed in sqlite_master.
    /// </summary>
    private bool HasMigrationSupport()
    {
        Database.OpenConnection();
        
        using var command = Database.GetDbConnection().CreateCommand();
        command.CommandText = "SELECT name FROM sqlite_master WHERE type='table' AND name='__EFMigrationsHistory'";

        bool hasSupport = command.ExecuteScalar() != null;
        
        Database.CloseConnection();
        return hasSupport;
    }

    /// <summary>
    /// Marks an existing database made without migrations as already at the initial migration, so
    /// Migrate applies only the later ones instead of recreating the schema.
    /// </summary>
    private void FixMigrationSupport()
    {
        const string initialMigration = "20251014081248_InitialCreate";
        const string efVersion = "9.0.9";
        
        Database.ExecuteSqlRaw("CREATE TABLE \"__EFMigrationsHistory\" (\"MigrationId\" TEXT NOT NULL CONSTRAINT \"PK___EFMigrationsHistory\" PRIMARY KEY,\"ProductVersion\" TEXT NOT NULL)");
        Database.ExecuteSqlRaw("CREATE TABLE \"__EFMigrationsLock\" (\"Id\" INTEGER NOT NULL CONSTRAINT \"PK___EFMigrationsLock\" PRIMARY KEY,\"Timestamp\" TEXT NOT NULL)");
        // The recorded migration id must match the initial migration class exactly, or Migrate
        // will rerun it against tables that already exist.
        Database.ExecuteSqlRaw($"INSERT INTO __EFMigrationsHistory (MigrationId, ProductVersion) VALUES('{initialMigration}','{efVersion}')");
    }
}
