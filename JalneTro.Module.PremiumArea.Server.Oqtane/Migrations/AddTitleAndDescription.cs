/*
 * Schema migration that adds a Title column of up to 256 characters and a ShortDescription column
 * of unbounded length to the engineer applications table, and drops both when migrating down.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Oqtane.Databases.Interfaces;
using Oqtane.Migrations;
using JalneTro.Module.PremiumArea.Migrations.EntityBuilders;
using JalneTro.Module.PremiumArea.Repository;

namespace JalneTro.Module.PremiumArea.Migrations
{
    [DbContext(typeof(PremiumAreaContext))]
    [Migration("JalneTro.Module.PremiumArea.01.00.00.03")]
    public class AddTitleAndDescription : MultiDatabaseMigration
    {
        public AddTitleAndDescription(IDatabase database) : base(database)
        {
        }

        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The builder is used only for its table name here; no table is created.
            var engineerApplicationEntity = new EngineerApplicationEntityBuilder(migrationBuilder, ActiveDatabase);

            // Both columns are nullable, so rows already in the table need no value.
            engineerApplicationEntity.AddStringColumn("Title", 256, true, true);
            engineerApplicationEntity.AddMaxStringColumn("ShortDescription", true, true);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            var engineerApplicationEntity = new EngineerApplicationEntityBuilder(migrationBuilder, ActiveDatabase);

            engineerApplicationEntity.DropColumn("Title");
            engineerApplicationEntity.DropColumn("ShortDescription");
        }
    }
}
