/*
 * Lets members of a module search for other users and send them messages as Oqtane notifications.
 * Both methods require an authenticated caller with View permission on the given module in the
 * current site, and both return empty results quietly otherwise. A search returns at most 20 users
 * matched on display name or username, reduced to id, names and photo. Sending a message stores
 * two undelivered notifications for the recipient: one with an empty ToEmail and the raw message,
 * and one addressed to the recipient's email with an HTML-encoded body. Both methods finish
 * synchronously and hand back completed tasks.
 */
using Oqtane.Enums;
using Oqtane.Infrastructure;
using Oqtane.Models;
using Oqtane.Repository;
using Oqtane.Security;
using Oqtane.Shared;
using JalneTro.Module.PremiumArea.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace JalneTro.Module.PremiumArea.Services
{
    public class ServerUserContactService : IUserContactService
    {
        private readonly IUserRepository _userRepository;
        private readonly INotificationRepository _notificationRepository;
        private readonly IUserPermissions _userPermissions;
        private readonly ILogManager _logger;
        private readonly IHttpContextAccessor _accessor;
        private readonly ITenantManager _tenantManager;
        /// <summary>
        /// Resolved once in the constructor, so every call uses the site of the alias current at
        /// construction.
        /// </summary>
        private readonly Alias _alias;

        public ServerUserContactService(
            IUserRepository userRepository, 
            INotificationRepository notificationRepository,
            IUserPermissions userPermissions,
            ITenantManager tenantManager,
            ILogManager logger,
            IHttpContextAccessor accessor)
        {
            _userRepository = userRepository;
            _notificationRepository = notificationRepository;
            _userPermissions = userPermissions;
            _logger = logger;
            _accessor = accessor;
            _tenantManager = tenantManager;
            _alias = _tenantManager.GetAlias();
        }

        public Task<List<User>> SearchUsersAsync(string query, int moduleId)
        {
            // Queries shorter than three characters, such as "ab", return empty before any
            // permission check or user lookup.
            if (string.IsNullOrWhiteSpace(query) || query.Length < 3)
            {
                return Task.FromResult(new List<User>());
            }

            // Anonymous callers and callers without View on the module get an empty list, not an
            // error, so the caller cannot tell rejection from no match.
            if (!_accessor.HttpContext.User.Identity!.IsAuthenticated || !_userPermissions.IsAuthorized(_accessor.HttpContext.User, _alias.SiteId, EntityNames.Module, moduleId, PermissionNames.View))
            {
                return Task.FromResult(new List<User>());
            }

            // Matching is ordinal and ignores case, so "ann" finds "Joanne". Take(20) keeps the
            // first 20 matches in the order GetUsers yields them, and only the four projected
            // fields are copied into new User objects.
            var result = _userRepository.GetUsers()
                .Where(u => (u.DisplayName != null && u.DisplayName.Contains(query, StringComparison.OrdinalIgnoreCase)) || (u.Username != null && u.Username.Contains(query, StringComparison.OrdinalIgnoreCase)))
                .Take(20)
                .Select(u => new User 
                { 
                    UserId = u.UserId, 
                    Username = u.Username, 
                    DisplayName = u.DisplayName,
                    PhotoFileId = u.PhotoFileId
                }) // Don't send email or sensitive info
                .ToList();

            return Task.FromResult(result);
        }

        public Task SendMessageAsync(int recipientUserId, string message, int moduleId)
        {
            // Unauthenticated senders, senders without View on the module and unknown recipients
            // all return silently without creating anything.
            var user = _accessor.HttpContext!.User;
            if (!user.Identity!.IsAuthenticated || !_userPermissions.IsAuthorized(user, _alias.SiteId, EntityNames.Module, moduleId, PermissionNames.View))
            {
                return Task.CompletedTask;
            }

            // The sender id is read from the current request's user.
            int senderId = _accessor.HttpContext.GetUserId();
            var recipient = _userRepository.GetUser(recipientUserId);

            // A recipientUserId with no matching user ends here, before any notification is
            // stored.
            if (recipient == null)
            {
                return Task.CompletedTask;
            }

            // 1. Create a Notification record for the recipient (with ToEmail = "")
            var notification = new Oqtane.Models.Notification
            {
                SiteId = _alias.SiteId,
                FromUserId = senderId,
                ToUserId = recipientUserId,
                ToEmail = "",
                Subject = "New Message from " + user.Identity.Name,
                Body = message,
                ParentId = null,
                CreatedOn = DateTime.UtcNow,
                IsDelivered = false,
                DeliveredOn = null
            };
            // The subject uses the sender's identity name, and the body holds the message as
            // typed.
            _notificationRepository.AddNotification(notification);

            // 2. Also create a notification for the recipient's email
            var emailNotification = new Oqtane.Models.Notification
            {
                SiteId = _alias.SiteId,
                FromUserId = senderId,
                ToUserId = recipientUserId,
                ToEmail = recipient.Email,
                Subject = "New Connection Request from " + user.Identity.Name,
                Body = $"Hello {WebUtility.HtmlEncode(recipient.DisplayName)},<br><br>{WebUtility.HtmlEncode(user.Identity.Name)} sent you a message:<br><blockquote>{WebUtility.HtmlEncode(message)}</blockquote><br><br>Login to reply.",
                ParentId = null,
                CreatedOn = DateTime.UtcNow,
                IsDelivered = false
            };
            // The recipient's display name, the sender name and the message are HTML-encoded
            // because they go into an HTML body; for example, "<b>" in a message arrives as
            // literal text.
            _notificationRepository.AddNotification(emailNotification);

            // The log entry records only the two user ids, not the message.
            _logger.Log(LogLevel.Information, this, LogFunction.Create, "Message sent from {SenderId} to {RecipientId}", senderId, recipientUserId);

            return Task.CompletedTask;
        }
    }
}
