/*
 * Maps the module's four entity sets onto Oqtane's DBContextBase using the injected context
 * dependencies. OnModelCreating binds each entity to a table whose name is passed through the
 * active database's RewriteName.
 */
using Microsoft.EntityFrameworkCore;
using Oqtane.Modules;
using Oqtane.Repository;
using Oqtane.Repository.Databases.Interfaces;
using JalneTro.Module.PremiumArea.Models;

namespace JalneTro.Module.PremiumArea.Repository
{
    public class PremiumAreaContext : DBContextBase, ITransientService, IMultiDatabase
    {
        public virtual DbSet<Models.PremiumArea> PremiumArea { get; set; }
        public virtual DbSet<EngineerApplication> EngineerApplication { get; set; }
        public virtual DbSet<UserPremium> UserPremium { get; set; }
        public virtual DbSet<PremiumEvent> PremiumEvent { get; set; }

        public PremiumAreaContext(IDBContextDependencies DBContextDependencies) : base(DBContextDependencies)
        {
        }

        protected override void OnModelCreating(ModelBuilder builder)
        {
            // Applies the base configuration before these table mappings.
            base.OnModelCreating(builder);
            // Models.PremiumArea is qualified because PremiumArea is also a namespace segment and
            // this class's property name.
            builder.Entity<Models.PremiumArea>().ToTable(ActiveDatabase.RewriteName("JalneTroPremiumArea"));
            builder.Entity<EngineerApplication>().ToTable(ActiveDatabase.RewriteName("JalneTroEngineerApplications"));
            builder.Entity<UserPremium>().ToTable(ActiveDatabase.RewriteName("JalneTroUserPremium"));
            builder.Entity<PremiumEvent>().ToTable(ActiveDatabase.RewriteName("JalneTroPremiumEvents"));
        }
    }
}
