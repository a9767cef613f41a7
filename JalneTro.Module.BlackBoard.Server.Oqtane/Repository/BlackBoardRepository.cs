/*
 * Stores board entries with Entity Framework. Every method opens its own short-lived
 * BlackBoardContext from the factory and disposes it before returning, so no change tracking
 * carries over between calls.
 */
using Microsoft.EntityFrameworkCore;
using Oqtane.Modules;
using System.Collections.Generic;
using System.Linq;

namespace JalneTro.Module.BlackBoard.Repository
{
    public class BlackBoardRepository : IBlackBoardRepository, ITransientService
    {
        private readonly IDbContextFactory<BlackBoardContext> _factory;

        public BlackBoardRepository(IDbContextFactory<BlackBoardContext> factory)
        {
            _factory = factory;
        }

        public IEnumerable<Models.BlackBoard> GetBlackBoards(int ModuleId)
        {
            using var db = _factory.CreateDbContext();
            // ToList runs the query before the context is disposed; returning the bare query would
            // fail once the context is gone.
            return db.BlackBoard.Where(item => item.ModuleId == ModuleId).ToList();
        }

        public Models.BlackBoard GetBlackBoard(int BlackBoardId)
        {
            // The one-argument overload uses the tracking path, that is, Find.
            return GetBlackBoard(BlackBoardId, true);
        }

        public Models.BlackBoard GetBlackBoard(int BlackBoardId, bool tracking)
        {
            using var db = _factory.CreateDbContext();
            if (tracking)
            {
                // Find gives null for an unknown id, and FirstOrDefault in the other branch does
                // the same.
                return db.BlackBoard.Find(BlackBoardId);
            }
            else
            {
                return db.BlackBoard.AsNoTracking().FirstOrDefault(item => item.BlackBoardId == BlackBoardId);
            }
        }

        public Models.BlackBoard AddBlackBoard(Models.BlackBoard BlackBoard)
        {
            using var db = _factory.CreateDbContext();
            db.BlackBoard.Add(BlackBoard);
            db.SaveChanges();
            return BlackBoard;
        }

        public Models.BlackBoard UpdateBlackBoard(Models.BlackBoard BlackBoard)
        {
            using var db = _factory.CreateDbContext();
            // Marks every column as modified, so the whole row is written from the passed object,
            // including fields the caller left unset.
            db.Entry(BlackBoard).State = EntityState.Modified;
            db.SaveChanges();
            return BlackBoard;
        }

        public void DeleteBlackBoard(int BlackBoardId)
        {
            using var db = _factory.CreateDbContext();
            // Loads the entry into this context first, since Remove works on an entity the context
            // tracks.
            Models.BlackBoard BlackBoard = db.BlackBoard.Find(BlackBoardId);
            db.BlackBoard.Remove(BlackBoard);
            db.SaveChanges();
        }
    }
}
