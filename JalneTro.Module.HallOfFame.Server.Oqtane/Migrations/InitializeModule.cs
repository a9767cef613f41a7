/*
 * First schema migration of the module. Up builds the entry table through HallOfFameEntityBuilder
 * and Down drops it, both against the active database provider.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using JalneTro.Module.HallOfFame.Repository;
using Oqtane.Migrations;
using Oqtane.Migrations.EntityBuilders;
using Oqtane.Databases.Interfaces;
using JalneTro.Module.HallOfFame.Migrations.EntityBuilders;

namespace JalneTro.Module.HallOfFame.Migrations
{
    [DbContext(typeof(HallOfFameContext))]
    [Migration("JalneTro.Module.HallOfFame.01.00.00.00")]
    public class InitializeModule : MultiDatabaseMigration
    {
        public InitializeModule(IDatabase database) : base(database)
        {
        }

        protected override void Up(MigrationBuilder migrationBuilder)
        {
            var entityBuilder = new HallOfFameEntityBuilder(migrationBuilder, ActiveDatabase);
            entityBuilder.Create();
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            var entityBuilder = new HallOfFameEntityBuilder(migrationBuilder, ActiveDatabase);
            entityBuilder.Drop();
        }
    }
}
