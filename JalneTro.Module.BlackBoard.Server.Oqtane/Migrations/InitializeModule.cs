/*
 * The module's first migration: Up creates the JalneTroBlackBoard table through
 * BlackBoardEntityBuilder and Down drops it, on whichever database ActiveDatabase names.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Oqtane.Databases.Interfaces;
using Oqtane.Migrations;
using JalneTro.Module.BlackBoard.Migrations.EntityBuilders;
using JalneTro.Module.BlackBoard.Repository;

namespace JalneTro.Module.BlackBoard.Migrations
{
    /// <summary>
    /// DbContext ties this migration to BlackBoardContext, the context that Install and Uninstall
    /// pass to Migrate.
    /// </summary>
    [DbContext(typeof(BlackBoardContext))]
    [Migration("JalneTro.Module.BlackBoard.01.00.00.00")]
    public class InitializeModule : MultiDatabaseMigration
    {
        public InitializeModule(IDatabase database) : base(database) { }

        protected override void Up(MigrationBuilder migrationBuilder)
        {
            new BlackBoardEntityBuilder(migrationBuilder, ActiveDatabase).Create();
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            new BlackBoardEntityBuilder(migrationBuilder, ActiveDatabase).Drop();
        }
    }
}
