/*
 * Adds the engineer application, user premium and premium event tables as one versioned migration.
 * Up creates the three tables through their entity builders against the active database, and Down
 * drops the same three.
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
    /// The attribute binds this migration to PremiumAreaContext, and the id ending in .01 orders it
    /// after the module's .00 migration.
    /// </summary>
    [DbContext(typeof(PremiumAreaContext))]
    [Migration("JalneTro.Module.PremiumArea.01.00.00.01")]
    public class AddPremiumTables : MultiDatabaseMigration
    {
        public AddPremiumTables(IDatabase database) : base(database)
        {
        }

        protected override void Up(MigrationBuilder migrationBuilder)
        {
            var engineerBuilder = new EngineerApplicationEntityBuilder(migrationBuilder, ActiveDatabase);
            engineerBuilder.Create();

            var userPremiumBuilder = new UserPremiumEntityBuilder(migrationBuilder, ActiveDatabase);
            userPremiumBuilder.Create();

            var premiumEventBuilder = new PremiumEventEntityBuilder(migrationBuilder, ActiveDatabase);
            premiumEventBuilder.Create();
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Drops in the same order Up created the tables, not in reverse.
            var engineerBuilder = new EngineerApplicationEntityBuilder(migrationBuilder, ActiveDatabase);
            engineerBuilder.Drop();

            var userPremiumBuilder = new UserPremiumEntityBuilder(migrationBuilder, ActiveDatabase);
            userPremiumBuilder.Drop();

            var premiumEventBuilder = new PremiumEventEntityBuilder(migrationBuilder, ActiveDatabase);
            premiumEventBuilder.Drop();
        }
    }
}
