using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Sqlite.Migrations.Internal;

#nullable disable

namespace IXRORA.Storage.Migrations
{
    [DbContext(typeof(AppDbContext))]
    [Migration("20251014081649_InterventionLogEventTable")]
    partial class InterventionLogEventTable
    {
        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            modelBuilder.HasAnnotation("ProductVersion", "9.0.9");

            modelBuilder.Entity("IXRORA.Storage.Models.InterventionLogEvent", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<Guid>("InterventionId")
                        .HasColumnType("TEXT");

                    b.Property<string>("TerminalOutput")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("TimeStamp")
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    b.HasIndex("InterventionId");

                    b.ToTable("LogEvents", (string)null);
                });

            modelBuilder.Entity("IXRORA.Storage.Models.InterventionLogEvent", b =>
                {
                    b.HasOne("IXRORA.Storage.Models.Intervention", null)
                        .WithMany("LogEvents")
                        .HasForeignKey("InterventionId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });
#pragma warning restore 612, 618
        }
    }
}
