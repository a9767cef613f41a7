/*
 * Declares the data-access contract for BlackBoard records: list a module's boards, then fetch,
 * add, update or delete a single board.
 */
using System.Collections.Generic;

namespace JalneTro.Module.BlackBoard.Repository
{
    public interface IBlackBoardRepository
    {
        IEnumerable<Models.BlackBoard> GetBlackBoards(int ModuleId);
        Models.BlackBoard GetBlackBoard(int BlackBoardId);
        /// <summary>
        /// Overload taking a tracking flag; what the flag changes is left to implementations.
        /// </summary>
        Models.BlackBoard GetBlackBoard(int BlackBoardId, bool tracking);
        Models.BlackBoard AddBlackBoard(Models.BlackBoard BlackBoard);
        Models.BlackBoard UpdateBlackBoard(Models.BlackBoard BlackBoard);
        void DeleteBlackBoard(int BlackBoardId);
    }
}
