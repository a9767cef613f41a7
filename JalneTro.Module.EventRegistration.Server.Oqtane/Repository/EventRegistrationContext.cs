/*
 * Provides the EF Core context for the module. It exposes events and responses and maps both
 * entities to their tables on whichever database the base class reports as active. Repositories
 * create short-lived instances of it through the registered context factory.
 */
using Microsoft.EntityFrameworkCore;
using Oqtane.Migrations;
using Oqtane.Modules;
using Oqtane.Repository;
using Oqtane.Repository.Databases.Interfaces;
using JalneTro.Module.EventRegistration.Models;

namespace JalneTro.Module.EventRegistration.Repository
{
    public class EventRegistrationContext : DBContextBase, ITransientService, IMultiDatabase
    {
        public virtual DbSet<Models.Event> Event { get; set; }
        public virtual DbSet<Response> Response { get; set; }

        public EventRegistrationContext(IDBContextDependencies DBContextDependencies) : base(DBContextDependencies)
        {
        }


        protected override void OnModelCreating(ModelBuilder builder)
        {
            base.OnModelCreating(builder);
            // This table name matches the one EventEntityBuilder creates, and RewriteName lets the
            // active database adjust it.
            builder.Entity<Models.Event>().ToTable(ActiveDatabase.RewriteName("JalneTroEvent"));
            builder.Entity<Response>().ToTable(ActiveDatabase.RewriteName("JalneTroEventResponse"));
        }
    }
}
