using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace IXRORA.Storage.Migrations
{
    [DbContext(typeof(AppDbContext))]
    [Migration("20251014081248_InitialCreate")]
    partial class InitialCreate
    {
        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            modelBuilder.HasAnnotation("ProductVersion", "9.0.9");

            modelBuilder.Entity("IXRORA.Storage.Models.Intervention", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    b.Property<string>("FinalSnapshot")
                        .HasColumnType("TEXT");

                    b.Property<string>("InitialSnapshot")
                        .HasColumnType("TEXT");

                    b.Property<Guid>("ProjectDetailsId")
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    b.HasIndex("ProjectDetailsId");

                    b.ToTable("Interventions", (string)null);
                });

            modelBuilder.Entity("IXRORA.Storage.Models.InterventionReport", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT")
                        .HasAnnotation("Relational:JsonPropertyName", "id");

                    b.Property<Guid>("InterventionId")
                        .HasColumnType("TEXT")
                        .HasAnnotation("Relational:JsonPropertyName", "installationId");

                    b.Property<string>("InterventionReference")
                        .HasColumnType("TEXT");

                    b.Property<string>("InterventionRequesterName")
                        .HasColumnType("TEXT");

                    b.Property<Guid>("ProjectDetailsId")
                        .HasColumnType("TEXT");

                    b.Property<string>("ReportMessage")
                        .IsRequired()
                        .HasColumnType("TEXT")
                        .HasAnnotation("Relational:JsonPropertyName", "report");

                    b.HasKey("Id");

                    b.HasIndex("InterventionId")
                        .IsUnique();

                    b.HasIndex("ProjectDetailsId");

                    b.ToTable("InterventionReports", (string)null);
                });

            modelBuilder.Entity("IXRORA.Storage.Models.ProductConfigRecord", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<DateTime?>("DownloadedOn")
                        .HasColumnType("TEXT");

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

                    b.Property<string>("NornetixBoxSerialNumber")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("HouseNumber")
                        .IsRequired()
                        .HasColumnType("TEXT")
                        .HasAnnotation("Relational:JsonPropertyName", "houseNumber");

                    b.Property<DateTime?>("InstallationDate")
                        .HasColumnType("TEXT")
                        .HasAnnotation("Relational:JsonPropertyName", "installationDate");

                    b.Property<bool?>("IsExistingCloudProject")
                        .HasColumnType("INTEGER");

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
                    b.HasOne("IXRORA.Storage.Models.ProjectDetails", "Project")
                        .WithMany("Interventions")
                        .HasForeignKey("ProjectDetailsId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Project");
                });

            modelBuilder.Entity("IXRORA.Storage.Models.InterventionReport", b =>
                {
                    b.HasOne("IXRORA.Storage.Models.Intervention", "Intervention")
                        .WithOne("Report")
                        .HasForeignKey("IXRORA.Storage.Models.InterventionReport", "InterventionId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("IXRORA.Storage.Models.ProjectDetails", "Project")
                        .WithMany("Reports")
                        .HasForeignKey("ProjectDetailsId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Intervention");

                    b.Navigation("Project");
                });

            modelBuilder.Entity("IXRORA.Storage.Models.Intervention", b =>
                {
                    b.Navigation("Report");
                });

            modelBuilder.Entity("IXRORA.Storage.Models.ProjectDetails", b =>
                {
                    b.Navigation("Interventions");

                    b.Navigation("Reports");
                });
#pragma warning restore 612, 618
        }
    }
}
