/*
 * Data access for hall of fame entries and their reports. Each method opens its own short-lived
 * context from the factory and disposes it before returning, so returned objects are detached;
 * UpdateHallOfFame reattaches them when an edit is saved. Entry reads and writes replace tab
 * characters in Description with spaces, and writes turn a null Image or Link into an empty
 * string. Deleting an entry removes its reports first.
 */
using System.Collections.Generic;
using System.Linq;
using JalneTro.Module.HallOfFame.Models;
using Microsoft.AspNetCore.Http;
using System;
using Microsoft.EntityFrameworkCore;
using Oqtane.Infrastructure;
using Oqtane.Modules;
using Oqtane.Repository;
using Oqtane.Shared;


namespace JalneTro.Module.HallOfFame.Repository
{
    public class HallOfFameRepository : IHallOfFameRepository, ITransientService
    {
        /// <summary>
        /// Factory for fresh contexts; no context is kept between calls.
        /// </summary>
        private readonly IDbContextFactory<HallOfFameContext> _factory;
        public HallOfFameRepository(IDbContextFactory<HallOfFameContext> factory)
        {
            _factory = factory;
        }

        public IEnumerable<JalneTro.Module.HallOfFame.Models.HallOfFame> GetHallOfFames(int ModuleId)
        {
            using var db = _factory.CreateDbContext();
            // Only entries of the given module, newest CreatedOn first. The list is materialized
            // before the context is disposed.
            var items = db.HallOfFame.Where(item => item.ModuleId == ModuleId)
                .OrderByDescending(item => item.CreatedOn).ToList();
            
            foreach (var item in items)
            {
                // Tabs are swapped on the returned objects only; the stored text keeps them until
                // the entry is saved again.
                if(item.Description != null)
                    item.Description = item.Description.Replace("\t", " ");
            }
            return items;
        }

        public JalneTro.Module.HallOfFame.Models.HallOfFame GetHallOfFame(int HallOfFameId)
        {
            // The one-argument overload takes the tracking path.
            return GetHallOfFame(HallOfFameId, true);
        }

        public JalneTro.Module.HallOfFame.Models.HallOfFame GetHallOfFame(int HallOfFameId, bool tracking)
        {
            using var db = _factory.CreateDbContext();
            JalneTro.Module.HallOfFame.Models.HallOfFame entry;
            if (tracking)
            {
                // Find looks the primary key up and returns null when no row has it.
                entry = db.HallOfFame.Find(HallOfFameId);
            }
            else
            {
                // No-tracking query for callers that only compare against the stored row, such as
                // the service's update check.
                entry = db.HallOfFame.AsNoTracking().FirstOrDefault(i => i.HallOfFameId == HallOfFameId);
                
            }
            if (entry != null)
            {
                if (entry.Description != null)
                    entry.Description = entry.Description.Replace("\t", " ");
            }
            return entry;
        }

        public JalneTro.Module.HallOfFame.Models.HallOfFame AddHallOfFame(JalneTro.Module.HallOfFame.Models.HallOfFame HallOfFame)
        {
            using var db = _factory.CreateDbContext();
            if (HallOfFame.Description != null)
                HallOfFame.Description = HallOfFame.Description.Replace("\t", " ");
            // Image and Link are stored as empty strings rather than null; for example, an entry
            // submitted without a picture is saved with Image = "".
            if (HallOfFame.Image == null) HallOfFame.Image = "";
            if (HallOfFame.Link == null) HallOfFame.Link = "";
            db.HallOfFame.Add(HallOfFame);
            db.SaveChanges();
            // Returns the same instance, carrying any values SaveChanges wrote back to it.
            return HallOfFame;
        }

        public JalneTro.Module.HallOfFame.Models.HallOfFame UpdateHallOfFame(JalneTro.Module.HallOfFame.Models.HallOfFame HallOfFame)
        {
            using var db = _factory.CreateDbContext();
            if (HallOfFame.Description != null)
                HallOfFame.Description = HallOfFame.Description.Replace("\t", " ");
            if (HallOfFame.Image == null) HallOfFame.Image = "";
            if (HallOfFame.Link == null) HallOfFame.Link = "";
            // Marking the entity Modified writes every mapped column from the passed object, so
            // fields the caller left unset overwrite the stored values. The row must already exist
            // for SaveChanges to succeed.
            db.Entry(HallOfFame).State = EntityState.Modified;
            db.SaveChanges();
            return HallOfFame;
        }


        public void DeleteHallOfFame(int HallOfFameId)
        {
            using (var db = _factory.CreateDbContext())
            {
                // Reports are removed in their own context and saved before the entry is touched,
                // so no report row is left naming a removed entry. If the entry does not exist,
                // its reports are still deleted.
                var reports = db.HallOfFameReport.Where(item => item.HallOfFameId == HallOfFameId).ToList();
                if (reports.Any())
                {
                    db.HallOfFameReport.RemoveRange(reports);
                    db.SaveChanges();
                }
            }

            using (var db = _factory.CreateDbContext())
            {
                JalneTro.Module.HallOfFame.Models.HallOfFame HallOfFame = db.HallOfFame.Find(HallOfFameId);
                if (HallOfFame != null)
                {
                    db.HallOfFame.Remove(HallOfFame);
                    db.SaveChanges();
                }
            }
        }
        public IEnumerable<HallOfFameReport> GetHallOfFameReports(int HallOfFameId)
        {
            using var db = _factory.CreateDbContext();
            return db.HallOfFameReport.Where(item => item.HallOfFameId == HallOfFameId)
                .OrderByDescending(item => item.CreatedOn).ToList();
        }

        public HallOfFameReport GetHallOfFameReport(int HallOfFameReportId)
        {
            using var db = _factory.CreateDbContext();
            // Null when the id has no row.
            return db.HallOfFameReport.Find(HallOfFameReportId);
        }

        public HallOfFameReport AddHallOfFameReport(HallOfFameReport HallOfFameReport)
        {
            using var db = _factory.CreateDbContext();
            db.HallOfFameReport.Add(HallOfFameReport);
            db.SaveChanges();
            return HallOfFameReport;
        }

        public void DeleteHallOfFameReport(int HallOfFameReportId)
        {
            using (var db = _factory.CreateDbContext())
            {
                db.ChangeTracker.Clear();
                // A missing id leaves the table unchanged.
                HallOfFameReport HallOfFameReport = db.HallOfFameReport.Find(HallOfFameReportId);
                if (HallOfFameReport != null)
                {
                    db.HallOfFameReport.Remove(HallOfFameReport);
                    db.SaveChanges();
                }
            }
        }
    }
}
