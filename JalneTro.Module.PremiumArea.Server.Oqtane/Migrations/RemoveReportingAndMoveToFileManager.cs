/*
 * Removes seven columns from the engineer application table: the PDF file name plus the reporting
 * and admin review fields. Up drops the seven columns one by one through the entity builder, and
 * Down adds each back with a type method and arguments matching that column.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Oqtane.Databases.Interfaces;
using Oqtane.Migrations;
using JalneTro.Module.PremiumArea.Migrations.EntityBuilders;
using JalneTro.Module.PremiumArea.Repository;

namespace JalneTro.Module.PremiumArea.Migrations
{
    /// <summary>
    /// The id ending in .02 orders this after the migration that adds the premium tables.
    /// </summary>
    [DbContext(typeof(PremiumAreaContext))]
    [Migration("JalneTro.Module.PremiumArea.01.00.00.02")]
    public class RemoveReportingAndMoveToFileManager : MultiDatabaseMigration
    {
        public RemoveReportingAndMoveToFileManager(IDatabase database) : base(database)
        {
        }

        protected override void Up(MigrationBuilder migrationBuilder)
        {
            var engineerBuilder = new EngineerApplicationEntityBuilder(migrationBuilder, ActiveDatabase);
            // Each DropColumn is its own schema operation, and whatever the column held is
            // discarded with it.
            engineerBuilder.DropColumn("PdfFileName");
            engineerBuilder.DropColumn("IsReported");
            engineerBuilder.DropColumn("ReportReason");
            engineerBuilder.DropColumn("ReportCount");
            engineerBuilder.DropColumn("AdminReviewedBy");
            engineerBuilder.DropColumn("AdminReviewedAt");
            engineerBuilder.DropColumn("AdminNote");
        }

        /// <summary>
        /// Reverses Up by adding the columns back as the table first declared them; the values
        /// they held are lost.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            var engineerBuilder = new EngineerApplicationEntityBuilder(migrationBuilder, ActiveDatabase);
            // Columns come back in the order Up dropped them, with PdfFileName limited to 256
            // characters.
            engineerBuilder.AddStringColumn("PdfFileName", 256, false, true);
            engineerBuilder.AddBooleanColumn("IsReported", false);
            engineerBuilder.AddMaxStringColumn("ReportReason", true, true);
            engineerBuilder.AddIntegerColumn("ReportCount", false);
            engineerBuilder.AddIntegerColumn("AdminReviewedBy", true);
            engineerBuilder.AddDateTimeColumn("AdminReviewedAt", true);
            engineerBuilder.AddMaxStringColumn("AdminNote", false, true);
        }
    }
}
