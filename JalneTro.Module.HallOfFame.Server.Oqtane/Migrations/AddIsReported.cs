/*
 * Adds an IsReported flag column to the hall-of-fame table when the migration runs up and removes
 * it when it runs down. Each direction builds its own entity builder over the database this
 * migration was constructed with.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using JalneTro.Module.HallOfFame.Repository;
using Oqtane.Migrations;
using Oqtane.Databases.Interfaces;
using JalneTro.Module.HallOfFame.Migrations.EntityBuilders;

namespace JalneTro.Module.HallOfFame.Migrations
{
    /// <summary>
    /// EF Core applies migrations in the order of these id strings, so this one runs after any
    /// module migration whose id sorts lower.
    /// </summary>
    [DbContext(typeof(HallOfFameContext))]
    [Migration("JalneTro.Module.HallOfFame.01.00.00.02")]
    public class AddIsReported : MultiDatabaseMigration
    {
        public AddIsReported(IDatabase database) : base(database)
        {
        }

        protected override void Up(MigrationBuilder migrationBuilder)
        {
            var entityBuilder = new HallOfFameEntityBuilder(migrationBuilder, ActiveDatabase);
            entityBuilder.AddBooleanColumn("IsReported");
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            var entityBuilder = new HallOfFameEntityBuilder(migrationBuilder, ActiveDatabase);
            entityBuilder.DropColumn("IsReported");
        }
    }
}
