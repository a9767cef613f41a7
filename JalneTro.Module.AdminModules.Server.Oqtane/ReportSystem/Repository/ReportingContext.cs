/*
 * Entity Framework context for reports. It maps Reporting onto the JalneTroReportings table that
 * ReportingEntityBuilder defines. ITransientService and IMultiDatabase let Oqtane register the
 * context and pick the active database provider.
 */
using Microsoft.EntityFrameworkCore;
using Oqtane.Repository;
using Oqtane.Repository.Databases.Interfaces;
using Oqtane.Modules;
using JalneTro.Module.ReportSystem.Models;

namespace JalneTro.Module.ReportSystem.Repository
{
    public class ReportingContext : DBContextBase, ITransientService, IMultiDatabase
    {
        public virtual DbSet<JalneTro.Module.ReportSystem.Models.Reporting> Reportings { get; set; }

        public ReportingContext(IDBContextDependencies DBContextDependencies) : base(DBContextDependencies)
        {
        }

        protected override void OnModelCreating(ModelBuilder builder)
        {
            base.OnModelCreating(builder);
            // RewriteName adjusts the table name for the active provider, so the mapping matches
            // the table name as the migration builder would create it.
            builder.Entity<Reporting>().ToTable(ActiveDatabase.RewriteName("JalneTroReportings"));
        }
    }
}
