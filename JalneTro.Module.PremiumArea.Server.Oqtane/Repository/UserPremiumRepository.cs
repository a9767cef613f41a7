/*
 * Keeps a premium record per user and a log of premium events. SaveUserPremium picks insert or
 * update from the Id: a positive Id updates the stored row, and zero or below inserts a new one.
 * Events are only ever added and read back newest first. Each method opens and disposes its own
 * context from the injected factory.
 */
using Microsoft.EntityFrameworkCore;
using Oqtane.Infrastructure;
using JalneTro.Module.PremiumArea.Models;
using System.Collections.Generic;
using System.Linq;

namespace JalneTro.Module.PremiumArea.Repository
{
    public class UserPremiumRepository : IUserPremiumRepository, Oqtane.Modules.ITransientService
    {
        private readonly IDbContextFactory<PremiumAreaContext> _factory;

        public UserPremiumRepository(IDbContextFactory<PremiumAreaContext> factory)
        {
            _factory = factory;
        }

        public UserPremium? GetUserPremium(int UserId)
        {
            using var db = _factory.CreateDbContext();
            // No order is applied, so if several rows share the UserId any one may come back; null
            // when the user has none.
            return db.UserPremium.FirstOrDefault(item => item.UserId == UserId);
        }

        public UserPremium SaveUserPremium(UserPremium UserPremium)
        {
            using var db = _factory.CreateDbContext();
            // Example: Id 0 inserts a new row, and Id 7 updates row 7; if row 7 is missing,
            // nothing is written and the input is returned as given.
            if (UserPremium.Id > 0)
            {
                var existing = db.UserPremium.Find(UserPremium.Id);
                if(existing != null)
                {
                    // UserId is copied as well, so an update can move the record to another user.
                    existing.UserId = UserPremium.UserId;
                    existing.PremiumUntil = UserPremium.PremiumUntil;
                    existing.Source = UserPremium.Source;
                    existing.ModifiedBy = UserPremium.ModifiedBy ?? "system";
                    existing.ModifiedOn = System.DateTime.UtcNow;
                    db.SaveChanges();
                }
            }
            else
            {
                UserPremium.CreatedBy = UserPremium.CreatedBy ?? "system";
                UserPremium.CreatedOn = System.DateTime.UtcNow;
                UserPremium.ModifiedBy = UserPremium.ModifiedBy ?? "system";
                UserPremium.ModifiedOn = System.DateTime.UtcNow;
                // On insert, SaveChanges sets any store-generated Id on the returned object.
                db.UserPremium.Add(UserPremium);
                db.SaveChanges();
            }
            return UserPremium;
        }

        public void AddPremiumEvent(PremiumEvent premiumEvent)
        {
            using var db = _factory.CreateDbContext();
            premiumEvent.CreatedBy = premiumEvent.CreatedBy ?? "system";
            premiumEvent.CreatedOn = System.DateTime.UtcNow;
            premiumEvent.ModifiedBy = premiumEvent.ModifiedBy ?? "system";
            premiumEvent.ModifiedOn = System.DateTime.UtcNow;
            // Events are appended here; nothing in this class updates or deletes them.
            db.PremiumEvent.Add(premiumEvent);
            db.SaveChanges();
        }

        public IEnumerable<PremiumEvent> GetPremiumEvents(int UserId)
        {
            using var db = _factory.CreateDbContext();
            // Newest first by CreatedOn, which AddPremiumEvent always sets at insert time.
            return db.PremiumEvent
                     .Where(item => item.UserId == UserId)
                     .OrderByDescending(x => x.CreatedOn)
                     .ToList();
        }
    }
}
