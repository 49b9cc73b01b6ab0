/*
 * Adds the LogEvents table as an EF Core migration. Up creates the table with an autoincrement
 * integer key, a required foreign key to Interventions with cascade delete, and an index on
 * InterventionId. Down drops the table again. The Interventions table must already exist when Up
 * runs, because the foreign key refers to it.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Sqlite.Metadata;

#nullable disable

namespace IXRORA.Storage.Migrations
{
    /// <inheritdoc />
    public partial class InterventionLogEventTable : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The four columns are non-nullable, matching the snapshot, where TimeStamp is a
            // non-nullable DateTime and TerminalOutput is required.
            migrationBuilder.CreateTable(
                name: "LogEvents",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    InterventionId = table.Column<Guid>(type: "TEXT", nullable: false),
                    TimeStamp = table.Column<DateTime>(type: "TEXT", nullable: false),
                    TerminalOutput = table.Column<string>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_LogEvents", x => x.Id);
                    // Cascade is set in the database itself, so deleting an intervention row
                    // removes its log rows even outside EF Core change tracking.
                    table.ForeignKey(
                        name: "FK_LogEvents_Interventions_InterventionId",
                        column: x => x.InterventionId,
                        principalTable: "Interventions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // The index supports looking up log rows by intervention and the cascade deletes on
            // that column.
            migrationBuilder.CreateIndex(
                name: "IX_LogEvents_InterventionId",
                table: "LogEvents",
                column: "InterventionId");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table also removes its index and foreign key, and every stored log row
            // is lost.
            migrationBuilder.DropTable(
                name: "LogEvents");
        }
    }
}
