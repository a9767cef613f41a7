/*
 * Entity Framework context that holds the module's two entity sets, entries and their reports. The
 * constructor only forwards the dependencies object to DBContextBase, and OnModelCreating binds
 * each entity to its table.
 */
using Microsoft.AspNetCore.Http;
using Oqtane.Infrastructure;
using JalneTro.Module.HallOfFame.Models;
using Microsoft.EntityFrameworkCore;
using Oqtane.Modules;
using Oqtane.Repository.Databases.Interfaces;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Oqtane.Migrations;
using Oqtane.Migrations.EntityBuilders;
using Oqtane.Repository;

namespace JalneTro.Module.HallOfFame.Repository
{
    public class HallOfFameContext : DBContextBase, ITransientService, IMultiDatabase
    {
        public virtual DbSet<JalneTro.Module.HallOfFame.Models.HallOfFame> HallOfFame { get; set; }
        public virtual DbSet<HallOfFameReport> HallOfFameReport { get; set; }

        public HallOfFameContext(IDBContextDependencies DBContextDependencies) : base(DBContextDependencies)
        {
        }

        protected override void OnModelCreating(ModelBuilder builder)
        {
            // Base configuration runs first so the table mappings below are applied after it.
            base.OnModelCreating(builder);
            // RewriteName adapts the table name to the active database's conventions. Changing
            // either name here would point the context at a table other than the one holding
            // existing rows.
            builder.Entity<JalneTro.Module.HallOfFame.Models.HallOfFame>().ToTable(ActiveDatabase.RewriteName("JalneTroHallOfFame"));
            builder.Entity<HallOfFameReport>().ToTable(ActiveDatabase.RewriteName("JalneTroHallOfFameReport"));
        }
    }
}
