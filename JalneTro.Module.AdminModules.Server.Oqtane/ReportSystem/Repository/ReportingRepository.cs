/*
 * Data access for reporting rows. Each method creates its own context from the factory and
 * disposes it when the method returns, so returned entities are no longer tracked by any context.
 * Updates therefore attach the entity again, and deletes load the row before removing it, each in
 * a new context.
 */
using Microsoft.EntityFrameworkCore;
using JalneTro.Module.ReportSystem.Models;
using System.Collections.Generic;
using JalneTro.Module.AdminModules.Repository;
using System.Linq;
using Oqtane.Modules;
using System.Linq.Expressions;

namespace JalneTro.Module.ReportSystem.Repository
{
    public class ReportingRepository : IReportingRepository, ITransientService
    {
        private readonly IDbContextFactory<ReportingContext> _factory;

        public ReportingRepository(IDbContextFactory<ReportingContext> factory)
        {
            _factory = factory;
        }

        public IEnumerable<Reporting> GetReportings()
        {
            using var db = _factory.CreateDbContext();
            // ToList runs the query before the context is disposed; returning the unevaluated
            // query would fail once the context is gone.
            return db.Reportings.ToList();
        }

        public Reporting GetReporting(int ReportingID)
        {
            return GetReporting(ReportingID, true);
        }

        public Reporting GetReporting(int ReportingID, bool tracking)
        {
            using var db = _factory.CreateDbContext();
            if (tracking)
            {
                // Find looks in the context's local cache first, but in a fresh context it always
                // queries the database; it returns null for an unknown id.
                return db.Reportings.Find(ReportingID);
            }
            else
            {
                // Both branches return null for a missing id; since the context is disposed on
                // return, the flag only changes how the row is queried.
                return db.Reportings.AsNoTracking().FirstOrDefault(item => item.ReportingID == ReportingID);
            }
        }

        public Reporting AddReporting(Reporting Reporting)
        {
            using var db = _factory.CreateDbContext();
            db.Reportings.Add(Reporting);
            db.SaveChanges();
            return Reporting;
        }

        public Reporting UpdateReporting(Reporting Reporting)
        {
            using var db = _factory.CreateDbContext();
            // Marking the entity Modified makes SaveChanges write every mapped column from this
            // object, so its key must already be set.
            db.Entry(Reporting).State = EntityState.Modified;
            db.SaveChanges();
            return Reporting;
        }

        public void DeleteReporting(int ReportingID)
        {
            using var db = _factory.CreateDbContext();
            // An unknown id finds nothing and the delete does nothing.
            Reporting Reporting = db.Reportings.Find(ReportingID); 
            if (Reporting != null)
            {
                db.Reportings.Remove(Reporting);
                db.SaveChanges();
            }
        }
    }
}
