/*
 * Creates the module's base premium area table as its first versioned migration, and Down drops it
 * again through the same entity builder.
 */
using Oqtane.Databases.Interfaces;
using Oqtane.Migrations;
using JalneTro.Module.PremiumArea.Migrations.EntityBuilders;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;      // for DbContext
using Microsoft.EntityFrameworkCore.Migrations;         // for Migration, MigrationBuilder
using JalneTro.Module.PremiumArea.Repository;

namespace JalneTro.Module.PremiumArea.Migrations
{
    /// <summary>
    /// The id ending in .00 makes this the first of the module's migrations; the ones ending in .01
    /// and .02 follow it.
    /// </summary>
    [DbContext(typeof(PremiumAreaContext))]
    [Migration("JalneTro.Module.PremiumArea.01.00.00.00")]
    public class InitializeModule : MultiDatabaseMigration
    {
        public InitializeModule(IDatabase database) : base(database)
        {
        }

        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // ActiveDatabase comes from the base class, which was handed the injected IDatabase.
            var PremiumAreaEntityBuilder = new PremiumAreaEntityBuilder(migrationBuilder, ActiveDatabase);
            PremiumAreaEntityBuilder.Create();
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            var PremiumAreaEntityBuilder = new PremiumAreaEntityBuilder(migrationBuilder, ActiveDatabase);
            PremiumAreaEntityBuilder.Drop();
        }
    }
}
