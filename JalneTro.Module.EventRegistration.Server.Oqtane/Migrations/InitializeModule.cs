/*
 * Creates the module's two tables on install, the event table first and then the response table,
 * and drops them on removal. Its id ends in 00, so it sorts before the later migration that adds
 * columns to the event table.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Oqtane.Databases.Interfaces;
using Oqtane.Migrations;
using JalneTro.Module.EventRegistration.Migrations.EntityBuilders;
using JalneTro.Module.EventRegistration.Repository;

namespace JalneTro.Module.EventRegistration.Migrations
{
    [DbContext(typeof(EventRegistrationContext))]
    [Migration("JalneTro.Module.EventRegistration.01.00.00.00")]
    public class InitializeModule : MultiDatabaseMigration
    {
        public InitializeModule(IDatabase database) : base(database) { }

        protected override void Up(MigrationBuilder migrationBuilder)
        {

            new EventEntityBuilder(migrationBuilder, ActiveDatabase).Create();
            new EventResponseEntityBuilder(migrationBuilder, ActiveDatabase).Create();
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // This reverses the order used in Up, so the table created last is dropped first.
            new EventResponseEntityBuilder(migrationBuilder, ActiveDatabase).Drop();
            new EventEntityBuilder(migrationBuilder, ActiveDatabase).Drop();

        }
    }
}
