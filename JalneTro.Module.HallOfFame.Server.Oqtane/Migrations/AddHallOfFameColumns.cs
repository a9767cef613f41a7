/*
 * Extends the JalneTroHallOfFame table with six columns through an Entity Framework Core migration
 * that Oqtane can run on several database types. Up adds the columns and Down drops the same six,
 * so the two methods must stay in step whenever a column is added or renamed here.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Oqtane.Migrations;
using Oqtane.Databases.Interfaces;
using JalneTro.Module.HallOfFame.Repository;
using Microsoft.EntityFrameworkCore.Infrastructure;

namespace JalneTro.Module.HallOfFame.Migrations
{
    [DbContext(typeof(HallOfFameContext))]
    [Migration("JalneTro.Module.HallOfFame.01.00.00.01")]
    public class AddHallOfFameColumns : MultiDatabaseMigration
    {
        public AddHallOfFameColumns(IDatabase database) : base(database)
        {
        }

        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Non-nullable columns need a default so that rows already in the table get 0 when the
            // column is added.
            migrationBuilder.AddColumn<int>(
                    name: "Year",
                    table: "JalneTroHallOfFame",
                    nullable: false,
                    defaultValue: 0);

            migrationBuilder.AddColumn<string>(
                    name: "Description",
                    table: "JalneTroHallOfFame",
                    nullable: true);

            migrationBuilder.AddColumn<string>(
                    name: "Image",
                    table: "JalneTroHallOfFame",
                    nullable: true);

            migrationBuilder.AddColumn<string>(
                    name: "Link",
                    table: "JalneTroHallOfFame",
                    nullable: true);

            // Only Status has a length cap; the other text columns have none here.
            migrationBuilder.AddColumn<string>(
                name: "Status",
                table: "JalneTroHallOfFame",
                maxLength: 50,
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "UserId",
                table: "JalneTroHallOfFame",
                nullable: false,
                defaultValue: 0);

        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rolling back drops these columns, so any values stored in them are lost.
            migrationBuilder.DropColumn(name: "Year", table: "JalneTroHallOfFame");
            migrationBuilder.DropColumn(name: "Description", table: "JalneTroHallOfFame");
            migrationBuilder.DropColumn(name: "Image", table: "JalneTroHallOfFame");
            migrationBuilder.DropColumn(name: "Link", table: "JalneTroHallOfFame");
            migrationBuilder.DropColumn(name: "Status", table: "JalneTroHallOfFame");
            migrationBuilder.DropColumn(name: "UserId", table: "JalneTroHallOfFame");
        }
    }
}
