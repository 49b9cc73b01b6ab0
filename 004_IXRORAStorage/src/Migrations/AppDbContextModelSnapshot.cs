/*
 * Holds the EF Core model snapshot for AppDbContext: five entities mapped to the SQLite tables
 * Interventions, LogEvents, InterventionReports, ProductConfigRecords and Projects, with their
 * columns, keys, indexes and relationships. When a new migration is added, EF Core compares the
 * current model against this snapshot to work out the schema changes. It must therefore match the
 * mapping the migrations produced, and a wrong edit yields wrong migrations. Guids, strings and
 * DateTimes are stored as TEXT and ints and bools as INTEGER, the SQLite storage types. The later
 * blocks wire the relationships. A project has many interventions and many reports, an
 * intervention has many log events and one report, and every link is required with cascade delete.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Sqlite.Metadata;

#nullable disable

namespace IXRORA.Storage.Migrations
{
    [DbContext(typeof(AppDbContext))]
    partial class AppDbContextModelSnapshot : ModelSnapshot
    {
        /// <summary>
        /// Entities are named by string, so the snapshot does not depend on the model classes
        /// compiling in their current form.
        /// </summary>
        protected override void BuildModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            modelBuilder.HasAnnotation("ProductVersion", "9.0.9");

            modelBuilder.Entity("IXRORA.Storage.Models.Intervention", b =>
                {
                    // A Guid key generated on add lets EF Core assign the Guid itself when a new
                    // intervention is added without one.
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    // Both snapshot columns are nullable, so an intervention row can exist before
                    // either snapshot is stored.
                    b.Property<string>("FinalSnapshot")
                        .HasColumnType("TEXT");

                    b.Property<string>("InitialSnapshot")
                        .HasColumnType("TEXT");

                    b.Property<Guid>("ProjectDetailsId")
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    // Indexing the foreign key speeds up finding all interventions of one project.
                    b.HasIndex("ProjectDetailsId");

                    // The null schema argument places the table in the database's default schema.
                    b.ToTable("Interventions", (string)null);
                });

            modelBuilder.Entity("IXRORA.Storage.Models.InterventionLogEvent", b =>
                {
                    // An integer key generated on add becomes the SQLite autoincrement key created
                    // in the LogEvents migration.
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<Guid>("InterventionId")
                        .HasColumnType("TEXT");

                    // Required, so saving a null output fails; DbLogger turns a null message into
                    // an empty string.
                    b.Property<string>("TerminalOutput")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    // The timestamp is a non-nullable DateTime stored as TEXT, so every row
                    // carries a value.
                    b.Property<DateTime>("TimeStamp")
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    b.HasIndex("InterventionId");

                    b.ToTable("LogEvents", (string)null);
                });

            modelBuilder.Entity("IXRORA.Storage.Models.InterventionReport", b =>
                {
                    // JsonPropertyName annotations record the JSON names of the properties, here
                    // "id" for the key.
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT")
                        .HasAnnotation("Relational:JsonPropertyName", "id");

                    // The JSON name installationId differs from the column name InterventionId, so
                    // JSON and database field names must not be confused.
                    b.Property<Guid>("InterventionId")
                        .HasColumnType("TEXT")
                        .HasAnnotation("Relational:JsonPropertyName", "installationId");

                    b.Property<string>("InterventionReference")
                        .HasColumnType("TEXT");

                    b.Property<string>("InterventionRequesterName")
                        .HasColumnType("TEXT");

                    b.Property<Guid>("ProjectDetailsId")
                        .HasColumnType("TEXT");

                    // The report text is required and appears in JSON as "report".
                    b.Property<string>("ReportMessage")
                        .IsRequired()
                        .HasColumnType("TEXT")
                        .HasAnnotation("Relational:JsonPropertyName", "report");

                    b.HasKey("Id");

                    // A unique index on InterventionId allows at most one report per intervention,
                    // matching the one-to-one link declared below.
                    b.HasIndex("InterventionId")
                        .IsUnique();

                    // A plain index on the project foreign key supports listing a project's
                    // reports.
                    b.HasIndex("ProjectDetailsId");

                    b.ToTable("InterventionReports", (string)null);
                });

            modelBuilder.Entity("IXRORA.Storage.Models.ProductConfigRecord", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    // The download time is nullable, so a record can exist without one.
                    b.Property<DateTime?>("DownloadedOn")
                        .HasColumnType("TEXT");

                    // The config JSON itself is required text.
                    b.Property<string>("JsonFile")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    b.ToTable("ProductConfigRecords", (string)null);
                });

            modelBuilder.Entity("IXRORA.Storage.Models.ProjectDetails", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT")
                        .HasAnnotation("Relational:JsonPropertyName", "id");

                    b.Property<string>("City")
                        .IsRequired()
                        .HasColumnType("TEXT")
                        .HasAnnotation("Relational:JsonPropertyName", "city");

                    b.Property<string>("Country")
                        .IsRequired()
                        .HasColumnType("TEXT")
                        .HasAnnotation("Relational:JsonPropertyName", "country");

                    b.Property<DateTime>("CreatedOn")
                        .HasColumnType("TEXT")
                        .HasAnnotation("Relational:JsonPropertyName", "createdOn");

                    // The serial is required but has no JSON name annotation, unlike the address
                    // and reference fields.
                    b.Property<string>("NornetixBoxSerialNumber")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("HouseNumber")
                        .IsRequired()
                        .HasColumnType("TEXT")
                        .HasAnnotation("Relational:JsonPropertyName", "houseNumber");

                    // The installation date is nullable, so a project can be stored before it has
                    // one.
                    b.Property<DateTime?>("InstallationDate")
                        .HasColumnType("TEXT")
                        .HasAnnotation("Relational:JsonPropertyName", "installationDate");

                    // A nullable bool stored as INTEGER gives three states: true, false and
                    // unknown. It has no JSON name.
                    b.Property<bool?>("IsExistingCloudProject")
                        .HasColumnType("INTEGER");

                    // The property IsGroundBound appears in JSON as "groundBound".
                    b.Property<bool>("IsGroundBound")
                        .HasColumnType("INTEGER")
                        .HasAnnotation("Relational:JsonPropertyName", "groundBound");

                    b.Property<string>("PostalCode")
                        .IsRequired()
                        .HasColumnType("TEXT")
                        .HasAnnotation("Relational:JsonPropertyName", "postalCode");

                    b.Property<string>("ProjectReference")
                        .IsRequired()
                        .HasColumnType("TEXT")
                        .HasAnnotation("Relational:JsonPropertyName", "projectReference");

                    b.Property<string>("Street")
                        .IsRequired()
                        .HasColumnType("TEXT")
                        .HasAnnotation("Relational:JsonPropertyName", "street");

                    b.HasKey("Id");

                    b.ToTable("Projects", (string)null);
                });

            modelBuilder.Entity("IXRORA.Storage.Models.Intervention", b =>
                {
                    // A required link with cascade delete: removing a project removes its
                    // interventions.
                    b.HasOne("IXRORA.Storage.Models.ProjectDetails", "Project")
                        .WithMany("Interventions")
                        .HasForeignKey("ProjectDetailsId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Project");
                });

            modelBuilder.Entity("IXRORA.Storage.Models.InterventionLogEvent", b =>
                {
                    // The null navigation means a log event has no reference back to its
                    // intervention, only Intervention.LogEvents exists. Cascade removes the log
                    // events with their intervention.
                    b.HasOne("IXRORA.Storage.Models.Intervention", null)
                        .WithMany("LogEvents")
                        .HasForeignKey("InterventionId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            modelBuilder.Entity("IXRORA.Storage.Models.InterventionReport", b =>
                {
                    // One-to-one link with the foreign key on InterventionReport; removing the
                    // intervention removes its report.
                    b.HasOne("IXRORA.Storage.Models.Intervention", "Intervention")
                        .WithOne("Report")
                        .HasForeignKey("IXRORA.Storage.Models.InterventionReport", "InterventionId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    // Reports also cascade from their project directly, so deleting a project
                    // removes its reports both through this link and through its interventions.
                    b.HasOne("IXRORA.Storage.Models.ProjectDetails", "Project")
                        .WithMany("Reports")
                        .HasForeignKey("ProjectDetailsId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Intervention");

                    b.Navigation("Project");
                });

            // Registers the collection and reference navigations on the intervention side of the
            // links above.
            modelBuilder.Entity("IXRORA.Storage.Models.Intervention", b =>
                {
                    b.Navigation("LogEvents");

                    b.Navigation("Report");
                });

            // Registers the project's collections of interventions and reports.
            modelBuilder.Entity("IXRORA.Storage.Models.ProjectDetails", b =>
                {
                    b.Navigation("Interventions");

                    b.Navigation("Reports");
                });
#pragma warning restore 612, 618
        }
    }
}
