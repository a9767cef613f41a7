/*
 * Reads and writes template rows through AdminModulesContext. Every method asks the factory for a
 * new context and disposes it before returning. Returned entities are therefore detached, and no
 * change tracking carries over between calls. Callers pass whole entities back in for updates.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Oqtane.Modules;
using JalneTro.Module.AdminModules.Models;



namespace JalneTro.Module.AdminModules.Repository
{
    public class AdminModulesRepository : IAdminModulesRepository, ITransientService
    {
        private readonly IDbContextFactory<AdminModulesContext> _factory;

        public AdminModulesRepository(IDbContextFactory<AdminModulesContext> factory)
        {
            _factory = factory;
        }

        public IEnumerable<AdminModules.Models.AdminModules> GetAdminModuless(int ModuleId)
        {
            using var db = _factory.CreateDbContext();
            return db.AdminModules.Where(item => item.ModuleId == ModuleId).ToList();
        }

        public AdminModules.Models.AdminModules GetAdminModules(int AdminModulesId)
        {
            // Defaults to tracking. Because the context is disposed on return, either path hands
            // back a detached entity.
            return GetAdminModules(AdminModulesId, true);
        }

        public AdminModules.Models.AdminModules GetAdminModules(int AdminModulesId, bool tracking)
        {
            using var db = _factory.CreateDbContext();
            if (tracking)
            {
                return db.AdminModules.Find(AdminModulesId);
            }
            else
            {
                // Returns null when no row has this id.
                return db.AdminModules.AsNoTracking().FirstOrDefault(item => item.AdminModulesId == AdminModulesId);
            }
        }

        public AdminModules.Models.AdminModules AddAdminModules(AdminModules.Models.AdminModules AdminModules)
        {
            using var db = _factory.CreateDbContext();
            db.AdminModules.Add(AdminModules);
            // SaveChanges writes the row, and EF Core fills the generated AdminModulesId into the
            // passed object, which is then returned.
            db.SaveChanges();
            return AdminModules;
        }

        public AdminModules.Models.AdminModules UpdateAdminModules(AdminModules.Models.AdminModules AdminModules)
        {
            using var db = _factory.CreateDbContext();
            // Marking the entity Modified makes SaveChanges update every mapped column from the
            // passed values, without reading the row first.
            db.Entry(AdminModules).State = EntityState.Modified;
            db.SaveChanges();
            return AdminModules;
        }

        public void DeleteAdminModules(int AdminModulesId)
        {
            using var db = _factory.CreateDbContext();
            AdminModules.Models.AdminModules AdminModules = db.AdminModules.Find(AdminModulesId);
            // An unknown id is a silent no-op.
            if (AdminModules != null)
            {
                db.AdminModules.Remove(AdminModules);
                db.SaveChanges();
            }
        }


    }
}
