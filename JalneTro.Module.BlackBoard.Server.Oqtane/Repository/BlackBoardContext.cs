/*
 * Entity Framework context for board entries; it maps Models.BlackBoard to the JalneTroBlackBoard
 * table.
 */
using Microsoft.EntityFrameworkCore;
using Oqtane.Modules;
using Oqtane.Repository;
using Oqtane.Repository.Databases.Interfaces;

namespace JalneTro.Module.BlackBoard.Repository
{
    public class BlackBoardContext : DBContextBase, ITransientService, IMultiDatabase
    {
        public virtual DbSet<Models.BlackBoard> BlackBoard { get; set; }

        public BlackBoardContext(IDBContextDependencies DBContextDependencies) : base(DBContextDependencies)
        {
        }

        protected override void OnModelCreating(ModelBuilder builder)
        {
            base.OnModelCreating(builder);
            // The table name passes through ActiveDatabase.RewriteName so it follows the active
            // database's naming.
            builder.Entity<Models.BlackBoard>().ToTable(ActiveDatabase.RewriteName("JalneTroBlackBoard"));
        }
    }
}
