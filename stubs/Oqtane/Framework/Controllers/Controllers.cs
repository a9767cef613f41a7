// Stand-in for Oqtane: the base of every module API controller.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Oqtane.Infrastructure;

namespace Oqtane.Controllers
{
    public class ModuleControllerBase : Controller
    {
        protected readonly ILogManager _logger;
        /// <summary>The auth{entity}id values of the request's query, e.g. Module = 5 for authmoduleid=5.</summary>
        protected Dictionary<string, int> AuthEntityId { get; } = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

        public ModuleControllerBase(ILogManager logger, IHttpContextAccessor accessor)
        {
            _logger = logger;
            foreach (var item in accessor.HttpContext?.Request.Query ?? Enumerable.Empty<KeyValuePair<string, Microsoft.Extensions.Primitives.StringValues>>())
            {
                if (item.Key.StartsWith("auth", StringComparison.OrdinalIgnoreCase) && item.Key.EndsWith("id", StringComparison.OrdinalIgnoreCase) && item.Key.Length > 6 && int.TryParse(item.Value, out int id))
                {
                    AuthEntityId[item.Key.Substring(4, item.Key.Length - 6)] = id;
                }
            }
        }

        /// <summary>True when the request's auth{entity}id, which the policy checked, names this entity.</summary>
        protected bool IsAuthorizedEntityId(string entityName, int entityId)
        {
            return AuthEntityId.TryGetValue(entityName, out int id) && id == entityId;
        }
    }
}
