/*
 * Creates the SQLite schema for product config records, projects, interventions and intervention
 * reports, and drops it again in reverse. Up creates each parent table before the tables whose
 * foreign keys point at it, then indexes every foreign-key column. Down removes children before
 * parents.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace IXRORA.Storage.Migrations
{
    /// <inheritdoc />
    public partial class InitialCreate : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // This is a standalone table with no foreign keys. Its Id is an autoincrementing
            // integer, unlike the Guid keys elsewhere. JsonFile is required, while DownloadedOn
            // may be null.
            migrationBuilder.CreateTable(
                name: "ProductConfigRecords",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    JsonFile = table.Column<string>(type: "TEXT", nullable: false),
                    DownloadedOn = table.Column<DateTime>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ProductConfigRecords", x => x.Id);
                });

            // Projects must exist before Interventions and InterventionReports, which reference
            // it. Guids and DateTimes are stored as TEXT and bools as INTEGER, since SQLite has no
            // native types for them.
            migrationBuilder.CreateTable(
                name: "Projects",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    ProjectReference = table.Column<string>(type: "TEXT", nullable: false),
                    CreatedOn = table.Column<DateTime>(type: "TEXT", nullable: false),
                    Street = table.Column<string>(type: "TEXT", nullable: false),
                    HouseNumber = table.Column<string>(type: "TEXT", nullable: false),
                    PostalCode = table.Column<string>(type: "TEXT", nullable: false),
                    City = table.Column<string>(type: "TEXT", nullable: false),
                    Country = table.Column<string>(type: "TEXT", nullable: false),
                    IsGroundBound = table.Column<bool>(type: "INTEGER", nullable: false),
                    InstallationDate = table.Column<DateTime>(type: "TEXT", nullable: true),
                    NornetixBoxSerialNumber = table.Column<string>(type: "TEXT", nullable: false),
                    IsExistingCloudProject = table.Column<bool>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Projects", x => x.Id);
                });

            // Both snapshot columns may be null, so an intervention row can exist without either
            // snapshot.
            migrationBuilder.CreateTable(
                name: "Interventions",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    InitialSnapshot = table.Column<string>(type: "TEXT", nullable: true),
                    FinalSnapshot = table.Column<string>(type: "TEXT", nullable: true),
                    ProjectDetailsId = table.Column<Guid>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Interventions", x => x.Id);
                    // Deleting a project deletes its interventions.
                    table.ForeignKey(
                        name: "FK_Interventions_Projects_ProjectDetailsId",
                        column: x => x.ProjectDetailsId,
                        principalTable: "Projects",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Each report references both an intervention and a project, so this table is created
            // last.
            migrationBuilder.CreateTable(
                name: "InterventionReports",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    InterventionId = table.Column<Guid>(type: "TEXT", nullable: false),
                    ProjectDetailsId = table.Column<Guid>(type: "TEXT", nullable: false),
                    InterventionReference = table.Column<string>(type: "TEXT", nullable: true),
                    InterventionRequesterName = table.Column<string>(type: "TEXT", nullable: true),
                    ReportMessage = table.Column<string>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_InterventionReports", x => x.Id);
                    // Deleting an intervention deletes its report.
                    table.ForeignKey(
                        name: "FK_InterventionReports_Interventions_InterventionId",
                        column: x => x.InterventionId,
                        principalTable: "Interventions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // A project's reports are therefore removed when it is deleted, directly as
                    // well as through their interventions.
                    table.ForeignKey(
                        name: "FK_InterventionReports_Projects_ProjectDetailsId",
                        column: x => x.ProjectDetailsId,
                        principalTable: "Projects",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Because this index is unique, an intervention can have at most one report, matching
            // the one-to-one mapping.
            migrationBuilder.CreateIndex(
                name: "IX_InterventionReports_InterventionId",
                table: "InterventionReports",
                column: "InterventionId",
                unique: true);

            // These non-unique indexes on the foreign keys serve lookups by project and the
            // cascading deletes.
            migrationBuilder.CreateIndex(
                name: "IX_InterventionReports_ProjectDetailsId",
                table: "InterventionReports",
                column: "ProjectDetailsId");

            migrationBuilder.CreateIndex(
                name: "IX_Interventions_ProjectDetailsId",
                table: "Interventions",
                column: "ProjectDetailsId");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Reports go first, because they reference both interventions and projects.
            migrationBuilder.DropTable(
                name: "InterventionReports");

            // This table has no relations, so its place in the drop order does not matter.
            migrationBuilder.DropTable(
                name: "ProductConfigRecords");

            // Interventions is dropped before Projects, which it references.
            migrationBuilder.DropTable(
                name: "Interventions");

            migrationBuilder.DropTable(
                name: "Projects");
        }
    }
}
