/*
 * Registers the module's first schema migration for AdminModulesContext. Up creates the template
 * table through its entity builder and Down drops it, in both cases on whichever database is
 * active.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Oqtane.Databases.Interfaces;
using Oqtane.Migrations;
using JalneTro.Module.AdminModules.Repository;
using JalneTro.Module.AdminModules.Migrations.EntityBuilders;

namespace JalneTro.Module.AdminModules.Migrations
{
    /// <summary>
    /// The DbContext attribute ties this migration to AdminModulesContext. EF Core records the
    /// migration id below once the migration is applied, so Up runs only once per database.
    /// </summary>
    [DbContext(typeof(AdminModulesContext))]
    [Migration("JalneTro.Module.AdminModules.01.00.00.00")]
    public class InitializeModule: MultiDatabaseMigration
    {
        public InitializeModule(IDatabase database) : base(database)
        {
        }

        protected override void Up(MigrationBuilder migrationBuilder)
        {
            new JalneTro.Module.AdminModules.Migrations.EntityBuilders.MassMailingTemplateEntityBuilder(migrationBuilder, ActiveDatabase).Create();
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            new JalneTro.Module.AdminModules.Migrations.EntityBuilders.MassMailingTemplateEntityBuilder(migrationBuilder, ActiveDatabase).Drop();
        }
    }
}
