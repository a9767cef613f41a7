using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using JalneTro.Module.HallOfFame.Repository;
using Oqtane.Migrations;
using Oqtane.Databases.Interfaces;

namespace JalneTro.Module.HallOfFame.Migrations
{
    [DbContext(typeof(HallOfFameContext))]
    [Migration("JalneTro.Module.HallOfFame.01.00.00.02")]
    public class AddIsReported : MultiDatabaseMigration
    {
        public AddIsReported(IDatabase database) : base(database)
        {
        }

        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.AddColumn<bool>(
                name: "IsReported",
                table: "JalneTroHallOfFame",
                nullable: false,
                defaultValue: false);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(name: "IsReported", table: "JalneTroHallOfFame");
        }
    }
}
