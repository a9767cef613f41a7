/*
 * Keeps one premium expiry per user and a log row for each grant. IsPremium and GetPremiumUntil
 * only read that record. GrantPremium reads it, moves the expiry forward, saves it, then appends
 * an event with the number of days added. A user counts as premium only while the UTC expiry is
 * strictly in the future.
 */
using System;
using Oqtane.Infrastructure;
using Oqtane.Modules;
using JalneTro.Module.PremiumArea.Repository;
using JalneTro.Module.PremiumArea.Models;
using Oqtane.Enums;
using Oqtane.Shared;

namespace JalneTro.Module.PremiumArea.Services
{
    public class PremiumService : IPremiumService, ITransientService
    {
        private readonly IUserPremiumRepository _userPremiumRepository;
        private readonly ILogManager _logger;

        public PremiumService(IUserPremiumRepository userPremiumRepository, ILogManager logger)
        {
            _userPremiumRepository = userPremiumRepository;
            _logger = logger;
        }

        /// <summary>
        /// False when there is no record, no expiry, or an expiry at or before the current UTC
        /// time.
        /// </summary>
        public bool IsPremium(int userId)
        {
            var userPremium = _userPremiumRepository.GetUserPremium(userId);
            return userPremium != null && userPremium.PremiumUntil.HasValue && userPremium.PremiumUntil.Value > DateTime.UtcNow;
        }

        /// <summary>
        /// Returns the stored expiry even if it has already passed, and null when the user has no
        /// record.
        /// </summary>
        public DateTime? GetPremiumUntil(int userId)
        {
            var userPremium = _userPremiumRepository.GetUserPremium(userId);
            return userPremium?.PremiumUntil;
        }

        public void GrantPremium(int userId, int durationMonths, string source, string referenceId = null)
        {
            var userPremium = _userPremiumRepository.GetUserPremium(userId);
            var now = DateTime.UtcNow;
            
            // An active membership is extended from its current expiry, and an expired or missing
            // one from now, so remaining paid time is kept rather than overwritten.
            DateTime baseDate = now;
            if (userPremium != null && userPremium.PremiumUntil.HasValue && userPremium.PremiumUntil.Value > now)
            {
                baseDate = userPremium.PremiumUntil.Value;
            }

            var newExpiry = baseDate.AddMonths(durationMonths);
            
            // Counts whole days between the two instants, so the calendar length of the months
            // decides the result: 12 months over a span without a leap day gives 365.
            var actualDeltaDays = (newExpiry - baseDate).Days; // Simple approximation

            if (userPremium == null)
            {
                userPremium = new UserPremium
                {
                    UserId = userId,
                    CreatedOn = now,
                    ModifiedOn = now
                };
            }

            userPremium.PremiumUntil = newExpiry;
            userPremium.Source = source;
            userPremium.ModifiedOn = now;
            _userPremiumRepository.SaveUserPremium(userPremium);

            var premiumEvent = new PremiumEvent
            {
                UserId = userId,
                DeltaDays = actualDeltaDays,
                Source = source,
                ReferenceId = referenceId,
                CreatedOn = now,
                ModifiedOn = now
            };
            _userPremiumRepository.AddPremiumEvent(premiumEvent);
            
            _logger.Log(LogLevel.Information, this, LogFunction.Update, "Granted Premium for User {UserId} until {Until}", userId, newExpiry);
        }
    }
}
