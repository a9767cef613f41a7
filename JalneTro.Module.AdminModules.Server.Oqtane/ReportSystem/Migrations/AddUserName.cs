/*
 * Second ReportSystem migration; its id ends in 01 and sorts after InitializeModule's 00, so it
 * runs after the table exists. Up adds a UserName string column of length 256 to the reporting
 * table through the entity builder, and Down drops that column.
 */
using Oqtane.Migrations;
using Oqtane.Databases.Interfaces;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Oqtane.Modules;
using JalneTro.Module.AdminModules.Migrations.EntityBuilders;

namespace JalneTro.Module.ReportSystem.Migrations
{
    /// <summary>
    /// This attribute binds the migration to ReportingContext, so the manager's Migrate call with
    /// that context picks it up.
    /// </summary>
    [DbContext(typeof(JalneTro.Module.ReportSystem.Repository.ReportingContext))]
    [Migration("JalneTro.Module.ReportSystem.01.00.00.01")]
    public class AddUserName : MultiDatabaseMigration
    {
        public AddUserName(IDatabase database) : base(database)
        {
        }

        protected override void Up(MigrationBuilder migrationBuilder)
        {
            var entityBuilder = new ReportingEntityBuilder(migrationBuilder, ActiveDatabase);
            entityBuilder.AddStringColumn("UserName", 256, false, false, "");
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            var entityBuilder = new ReportingEntityBuilder(migrationBuilder, ActiveDatabase);
            entityBuilder.DropColumn("UserName");
        }
    }
}
