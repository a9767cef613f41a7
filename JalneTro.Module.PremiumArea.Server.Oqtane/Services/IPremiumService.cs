/*
 * Declares per-user premium checks, an optional expiry date, and month-based grants tagged with a
 * source.
 */
using System;

namespace JalneTro.Module.PremiumArea.Services
{
    public interface IPremiumService
    {
        bool IsPremium(int userId);
        DateTime? GetPremiumUntil(int userId);
        void GrantPremium(int userId, int durationMonths, string source, string referenceId = null);
    }
}
