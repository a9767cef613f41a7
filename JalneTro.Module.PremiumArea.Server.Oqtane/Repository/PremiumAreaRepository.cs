/*
 * Reads and writes premium area rows for a module. Each method opens a fresh context from the
 * injected factory and disposes it on return. Adds stamp audit fields, with "system" as the
 * default user and UTC now as the time. Updates copy only Name onto the stored row and refresh its
 * modified fields. Database errors are not caught here, so they reach the caller unchanged.
 */
using Microsoft.EntityFrameworkCore;
using Oqtane.Infrastructure;
using JalneTro.Module.PremiumArea.Models;
using System.Collections.Generic;
using System.Linq;

namespace JalneTro.Module.PremiumArea.Repository
{
    public class PremiumAreaRepository : IPremiumAreaRepository, Oqtane.Modules.ITransientService
    {
        private readonly IDbContextFactory<PremiumAreaContext> _factory;

        public PremiumAreaRepository(IDbContextFactory<PremiumAreaContext> factory)
        {
            _factory = factory;
        }

        public IEnumerable<Models.PremiumArea> GetPremiumAreas(int ModuleId)
        {
            using var db = _factory.CreateDbContext();
            return db.PremiumArea
                     .Where(item => item.ModuleId == ModuleId)
                     .ToList();
        }

        public Models.PremiumArea? GetPremiumArea(int PremiumAreaId)
        {
            return GetPremiumArea(PremiumAreaId, true);
        }

        /// <summary>
        /// Both paths query a new context, so the result is detached once the method returns.
        /// </summary>
        public Models.PremiumArea? GetPremiumArea(int PremiumAreaId, bool tracking)
        {
            using var db = _factory.CreateDbContext();
            if (tracking)
            {
                return db.PremiumArea.Find(PremiumAreaId);
            }
            else
            {
                return db.PremiumArea.AsNoTracking().FirstOrDefault(item => item.PremiumAreaId == PremiumAreaId);
            }
        }

        public Models.PremiumArea AddPremiumArea(Models.PremiumArea PremiumArea)
        {
            using var db = _factory.CreateDbContext();
            PremiumArea.CreatedBy = PremiumArea.CreatedBy ?? "system";
            // CreatedOn is set here whatever the caller passed.
            PremiumArea.CreatedOn = System.DateTime.UtcNow;
            PremiumArea.ModifiedBy = PremiumArea.ModifiedBy ?? "system";
            PremiumArea.ModifiedOn = System.DateTime.UtcNow;
            db.PremiumArea.Add(PremiumArea);
            db.SaveChanges();
            return PremiumArea;
        }

        public Models.PremiumArea UpdatePremiumArea(Models.PremiumArea PremiumArea)
        {
            using var db = _factory.CreateDbContext();
            // An unknown PremiumAreaId skips the save without an error.
            var existing = db.PremiumArea.Find(PremiumArea.PremiumAreaId);
            if(existing != null)
            {
                // Name is the only content field an update changes.
                existing.Name = PremiumArea.Name;
                existing.ModifiedBy = PremiumArea.ModifiedBy ?? "system";
                existing.ModifiedOn = System.DateTime.UtcNow;
                db.SaveChanges();
            }
            // Returns the input, so its ModifiedBy and ModifiedOn do not show what was saved.
            return PremiumArea;
        }

        public void DeletePremiumArea(int PremiumAreaId)
        {
            using var db = _factory.CreateDbContext();
            var PremiumArea = db.PremiumArea.Find(PremiumAreaId);
            db.PremiumArea.Remove(PremiumArea);
            db.SaveChanges();
        }
    }
}
