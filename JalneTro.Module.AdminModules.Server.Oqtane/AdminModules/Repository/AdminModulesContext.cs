/*
 * Entity Framework context for the mass-mailing templates. It maps the AdminModules entity onto
 * the JalneTroAdminModules table that MassMailingTemplateEntityBuilder creates.
 */
using Microsoft.EntityFrameworkCore;
using Oqtane.Repository;
using Oqtane.Repository.Databases.Interfaces;
using Oqtane.Modules;
using JalneTro.Module.AdminModules.Models;
using JalneTro.Module.ReportSystem.Models;

namespace JalneTro.Module.AdminModules.Repository
{
    public class AdminModulesContext : DBContextBase, ITransientService, IMultiDatabase
    {
        public virtual DbSet<AdminModules.Models.AdminModules> AdminModules { get; set; }

        public AdminModulesContext(IDBContextDependencies DBContextDependencies) : base(DBContextDependencies)
        {
        }
        protected override void OnModelCreating(ModelBuilder builder)
        {
            base.OnModelCreating(builder);
            // RewriteName lets the active database provider adjust the table name, so the mapping
            // matches the name that the migration created.
            builder.Entity<JalneTro.Module.AdminModules.Models.AdminModules>().ToTable(ActiveDatabase.RewriteName("JalneTroAdminModules"));
        }
    }
}
