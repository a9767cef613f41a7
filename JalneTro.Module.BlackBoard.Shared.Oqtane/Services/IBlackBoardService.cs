using System.Collections.Generic;
using System.Threading.Tasks;

namespace JalneTro.Module.BlackBoard.Services
{
    /// <summary>
    /// Shared by client and server; every call takes the module instance id, so entries stay
    /// scoped to one module instance.
    /// </summary>
    public interface IBlackBoardService
    {
        Task<List<Models.BlackBoard>> GetBlackBoardsAsync(int ModuleId);
        Task<Models.BlackBoard> GetBlackBoardAsync(int BlackBoardId, int ModuleId);
        Task<Models.BlackBoard> AddBlackBoardAsync(Models.BlackBoard BlackBoard);
        Task<Models.BlackBoard> UpdateBlackBoardAsync(Models.BlackBoard BlackBoard);
        Task DeleteBlackBoardAsync(int BlackBoardId, int ModuleId);
    }
}
