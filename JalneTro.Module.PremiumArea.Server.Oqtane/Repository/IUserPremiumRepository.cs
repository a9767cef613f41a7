/*
 * Declares storage for each user's premium record and for a per-user list of premium events that
 * can be added and read back.
 */
using JalneTro.Module.PremiumArea.Models;

namespace JalneTro.Module.PremiumArea.Repository
{
    public interface IUserPremiumRepository
    {
        UserPremium GetUserPremium(int UserId);
        UserPremium SaveUserPremium(UserPremium UserPremium);
        void AddPremiumEvent(PremiumEvent premiumEvent);
        System.Collections.Generic.IEnumerable<PremiumEvent> GetPremiumEvents(int UserId);
    }
}
