/*
 * Reads and writes engineer application rows for the premium area module. Each method opens its
 * own context from the injected factory and disposes it on return, so lists are materialized with
 * ToList first and returned objects are no longer tracked. Adds and updates stamp audit fields,
 * with "system" as the default user and UTC now as the time. Their failures are printed to the
 * console and rethrown wrapped. Updates copy a fixed set of fields onto the stored row instead of
 * attaching the caller's object.
 */
using Microsoft.EntityFrameworkCore;
using Oqtane.Infrastructure;
using JalneTro.Module.PremiumArea.Models;
using System.Collections.Generic;
using System.Linq;

namespace JalneTro.Module.PremiumArea.Repository
{
    public class EngineerApplicationRepository : IEngineerApplicationRepository, Oqtane.Modules.ITransientService
    {
        private readonly IDbContextFactory<PremiumAreaContext> _factory;

        public EngineerApplicationRepository(IDbContextFactory<PremiumAreaContext> factory)
        {
            _factory = factory;
        }

        /// <summary>
        /// Returns every application for the module, or an empty list when none match.
        /// </summary>
        public IEnumerable<EngineerApplication> GetEngineerApplications(int ModuleId)
        {
            using var db = _factory.CreateDbContext();
            return db.EngineerApplication
                     .Where(item => item.ModuleId == ModuleId)
                     .ToList();
        }

        /// <summary>
        /// Status must equal the given value as compared by the database.
        /// </summary>
        public IEnumerable<EngineerApplication> GetEngineerApplications(int ModuleId, string status)
        {
            using var db = _factory.CreateDbContext();
            return db.EngineerApplication
                     .Where(item => item.ModuleId == ModuleId && item.Status == status)
                     .ToList();
        }

        public EngineerApplication? GetEngineerApplication(int ApplicationId)
        {
            return GetEngineerApplication(ApplicationId, true);
        }

        /// <summary>
        /// The context is new on each call, so both paths query the database, and once the context
        /// is disposed the tracked result is detached as well.
        /// </summary>
        public EngineerApplication? GetEngineerApplication(int ApplicationId, bool tracking)
        {
            using var db = _factory.CreateDbContext();
            if (tracking)
            {
                return db.EngineerApplication.Find(ApplicationId);
            }
            else
            {
                return db.EngineerApplication.AsNoTracking().FirstOrDefault(item => item.ApplicationId == ApplicationId);
            }
        }

        public EngineerApplication AddEngineerApplication(EngineerApplication EngineerApplication)
        {
            using var db = _factory.CreateDbContext();
            try
            {
                // Ensure audit columns are populated
                EngineerApplication.CreatedBy = EngineerApplication.CreatedBy ?? "system";
                // CreatedOn is always overwritten, even when the caller supplied one.
                EngineerApplication.CreatedOn = System.DateTime.UtcNow;
                EngineerApplication.ModifiedBy = EngineerApplication.ModifiedBy ?? "system";
                EngineerApplication.ModifiedOn = System.DateTime.UtcNow;

                db.EngineerApplication.Add(EngineerApplication);
                // SaveChanges writes the row, and any store-generated key is set on the same
                // object that is returned.
                db.SaveChanges();
            }
            catch (System.Exception ex)
            {
                // Surface DB/validation problems to server logs for debugging
                var msg = $"DB Error: {ex.Message} | Inner: {ex.InnerException?.Message}";
                System.Console.WriteLine(msg);
                // The new message carries the inner exception's text as well, and the original
                // stays as InnerException.
                throw new System.Exception(msg, ex);
            }

            return EngineerApplication;
        }

        public EngineerApplication UpdateEngineerApplication(EngineerApplication EngineerApplication)
        {
            using var db = _factory.CreateDbContext();
            try
            {
                // Only the fields copied below change; ModuleId, CreatedBy and CreatedOn keep
                // their stored values.
                var existing = db.EngineerApplication.Find(EngineerApplication.ApplicationId);
                // An unknown ApplicationId saves nothing and raises no error.
                if(existing != null)
                {
                    existing.FileId = EngineerApplication.FileId;
                    existing.Title = EngineerApplication.Title;
                    existing.ShortDescription = EngineerApplication.ShortDescription;
                    existing.Status = EngineerApplication.Status;
                    existing.SubmittedOn = EngineerApplication.SubmittedOn;
                    existing.ApprovedOn = EngineerApplication.ApprovedOn;

                    existing.ModifiedBy = EngineerApplication.ModifiedBy ?? "system";
                    existing.ModifiedOn = System.DateTime.UtcNow;

                    db.SaveChanges();
                }
            }
            catch (System.Exception ex)
            {
                var msg = $"DB Error (Update): {ex.Message} | Inner: {ex.InnerException?.Message}";
                System.Console.WriteLine(msg);
                throw new System.Exception(msg, ex);
            }
            // Returns the caller's object, not the stored row, so its ModifiedOn is not the value
            // just saved.
            return EngineerApplication;
        }

        public void DeleteEngineerApplication(int ApplicationId)
        {
            using var db = _factory.CreateDbContext();
            var EngineerApplication = db.EngineerApplication.Find(ApplicationId);
            db.EngineerApplication.Remove(EngineerApplication);
            db.SaveChanges();
        }
    }
}
