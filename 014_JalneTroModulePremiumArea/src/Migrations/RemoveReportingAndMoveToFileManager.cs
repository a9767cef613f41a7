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
    /// This migration runs after the tables are added and removes columns from the applications
    /// table.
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
            // Columns dropped here no longer exist for the EngineerApplication entity to map to.
            engineerBuilder.DropColumn("PdfFileName");
            engineerBuilder.DropColumn("IsReported");
            engineerBuilder.DropColumn("ReportReason");
            engineerBuilder.DropColumn("ReportCount");
            engineerBuilder.DropColumn("AdminReviewedBy");
            engineerBuilder.DropColumn("AdminReviewedAt");
            // This class declares no Down override, so none of these dropped columns is recreated
            // by it.
            engineerBuilder.DropColumn("AdminNote");
        }
    }
}
