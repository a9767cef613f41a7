/*
 * Adds three columns to the JalneTroEvent table: a required unbounded Description, an EventDate
 * date-time column and a required Location of up to 100 characters. Down drops the same three
 * columns through the same entity builder, so a column added to Up needs a matching drop in Down.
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
    [Migration("JalneTro.Module.EventRegistration.01.00.00.05")]
    public class AddDescriptionDateTimeLocation : MultiDatabaseMigration
    {
        public AddDescriptionDateTimeLocation(IDatabase database) : base(database) { }


        protected override void Up(MigrationBuilder migrationBuilder)
        {
            var eventBuilder = new EventEntityBuilder(migrationBuilder, ActiveDatabase);
            eventBuilder.AddMaxStringColumn("Description", false);
            eventBuilder.AddDateTimeColumn("EventDate");
            eventBuilder.AddStringColumn("Location", 100, false);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            var eventBuilder = new EventEntityBuilder(migrationBuilder, ActiveDatabase);
            eventBuilder.DropColumn("Description");
            eventBuilder.DropColumn("EventDate");
            eventBuilder.DropColumn("Location");
        }
    }
}
