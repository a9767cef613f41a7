/*
 * Server-side reporting service that also acts as the report handler. Each operation checks the
 * current HTTP user's permission, writes a log entry, and calls the repository synchronously,
 * wrapping the result in a completed task. The constructor resolves the site alias and this
 * module's definition id once. Creating checks Utilize on the module definition, reading checks
 * View on the module, and updating or deleting checks Edit on the module and that the stored
 * report belongs to that module. Report builds a record from an IReportable and sends it through
 * create, so the same checks apply.
 */
using Oqtane.Repository;
using Oqtane.Models;
using Oqtane.Enums;
using Oqtane.Infrastructure;
using Oqtane.Security;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Oqtane.Modules;
using Oqtane.Shared;
using Interfaces;
using JalneTro.Module.ReportSystem;
using JalneTro.Module.ReportSystem.Models;
using JalneTro.Module.ReportSystem.Repository;

namespace JalneTro.Module.ReportSystem.Services
{
    public class ServerReportSystemReportingService : IReportSystemReportingService, IReportingHandler
    {
        private readonly IModuleDefinitionRepository _moduleDefinitionRepository;
        private readonly IReportingRepository _reportSystemRepository;
        private readonly IUserPermissions _userPermissions;
        private readonly ILogManager _logger;
        private readonly IHttpContextAccessor _accessor;
        private readonly Alias _alias;
        /// <summary>
        /// Stays 0 when the module definition is not found; create checks are then made against
        /// definition id 0.
        /// </summary>
        private readonly int _moduleDefinitionId;

        public ServerReportSystemReportingService(IModuleDefinitionRepository moduleDefinitionRepository, IReportingRepository reportSystemRepository, IUserPermissions userPermissions, ITenantManager tenantManager, ILogManager logger, IHttpContextAccessor accessor)
        {
            _moduleDefinitionRepository = moduleDefinitionRepository;
            _reportSystemRepository = reportSystemRepository;
            _userPermissions = userPermissions;
            _logger = logger;
            _accessor = accessor;
            // The alias supplies the SiteId used by every permission check in this class.
            _alias = tenantManager.GetAlias();
            // The definition is matched by name against ModuleInfo's definition name and must be
            // enabled; disabled or differently named definitions are skipped.
            var moduleDefinition = _moduleDefinitionRepository.GetModuleDefinitions(_alias.SiteId).ToList()
                .Find(md => md.IsEnabled && md.Name == new ModuleInfo().ModuleDefinition.Name);
            if (moduleDefinition == null)
            {
                _logger.Log(LogLevel.Error, this, LogFunction.Security, "Reporting Module Not Found {ModuleName}", new ModuleInfo().ModuleDefinition.Name);
                return;
            }
            _moduleDefinitionId = moduleDefinition.ModuleDefinitionId;
        }
        public Task<Reporting> CreateReportAsync(Reporting Reporting)
        {
            // Creation is authorized against the module definition, not the record's own ModuleId.
            if (_userPermissions.IsAuthorized(_accessor.HttpContext.User, _alias.SiteId, EntityNames.ModuleDefinition, _moduleDefinitionId, PermissionNames.Utilize))
            {
                _logger.Log(LogLevel.Information, this, LogFunction.Update, "Reporting created {Reporting}", Reporting);
                return Task.FromResult(_reportSystemRepository.AddReporting(Reporting));
            }
            else
            {
                _logger.Log(LogLevel.Error, this, LogFunction.Security, "Unauthorized Reporting create attempt {Reporting}", Reporting);
                return Task.FromResult<Reporting>(null);
            }
        }

        public Task<List<Reporting>> GetReportsAsync(int ModuleId)
        {
            if (_userPermissions.IsAuthorized(_accessor.HttpContext.User, _alias.SiteId, EntityNames.Module, ModuleId, PermissionNames.View))
            {
                // All reportings are loaded and then filtered in memory to the requested module.
                return Task.FromResult(_reportSystemRepository.GetReportings().Where(r => r.ModuleId == ModuleId).ToList());
            }
            else
            {
                _logger.Log(LogLevel.Error, this, LogFunction.Security, "Unauthorized Reportings Get Attempt {ModuleId}", ModuleId);
                return Task.FromResult<List<Reporting>>(null);
            }
        }

        public Task<Reporting> GetReportAsync(int ReportingId, int ModuleId)
        {
            // The record is fetched before the permission check; an unknown id gives null.
            Reporting reporting = _reportSystemRepository.GetReporting(ReportingId);
            // With a null record, the null-conditional comparison is false, so a missing id is
            // rejected. For example, report 7 stored under module 3 but requested with module 4
            // returns null.
            if (_userPermissions.IsAuthorized(_accessor.HttpContext.User, _alias.SiteId, EntityNames.Module, ModuleId, PermissionNames.View) && reporting?.ModuleId == ModuleId)
            {
                return Task.FromResult(reporting);
            }
            else
            {
                _logger.Log(LogLevel.Error, this, LogFunction.Security, "Unauthorized Reporting Get Attempt {ModuleId} {ReportingId}", ModuleId, ReportingId);
                return Task.FromResult<Reporting>(null);
            }
        }

        public Task<Reporting> UpdateReport(Reporting Reporting)
        {
            // The stored record must carry the same ModuleId as the incoming one. A body that
            // changes ModuleId, or names an unknown id, is rejected, so an update cannot move a
            // report to another module.
            if (_userPermissions.IsAuthorized(_accessor.HttpContext.User, _alias.SiteId, EntityNames.Module, Reporting.ModuleId, PermissionNames.Edit) && _reportSystemRepository.GetReporting(Reporting.ReportingID)?.ModuleId == Reporting.ModuleId)
            {
                Reporting = _reportSystemRepository.UpdateReporting(Reporting);
                _logger.Log(LogLevel.Information, this, LogFunction.Update, "Reporting Updated {Reporting}", Reporting);
            }
            else
            {
                _logger.Log(LogLevel.Error, this, LogFunction.Security, "Unauthorized Reporting Update Attempt {Reporting}", Reporting);
                Reporting = null;
            }
            return Task.FromResult(Reporting);
        }
        public Task DeleteReportingAsync(int ReportingId, int ModuleId)
        {
            // The same ownership check as for updates: the stored report must belong to ModuleId
            // before it is deleted.
            if (_userPermissions.IsAuthorized(_accessor.HttpContext.User, _alias.SiteId, EntityNames.Module, ModuleId, PermissionNames.Edit) && _reportSystemRepository.GetReporting(ReportingId)?.ModuleId == ModuleId)
            {
                _reportSystemRepository.DeleteReporting(ReportingId);
                _logger.Log(LogLevel.Information, this, LogFunction.Delete, "Reporting Deleted {ReportingId}", ReportingId);
            }
            else
            {
                _logger.Log(LogLevel.Error, this, LogFunction.Security, "Unauthorized Reporting Delete Attempt {ReportingId} {ModuleId}", ReportingId, ModuleId);
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Being async void, callers cannot await it or see failures. Everything runs inside the
        /// try, so exceptions, including one thrown when no HTTP context is present, are only
        /// logged.
        /// </summary>
        public async void Report(IReportable reportable, string note)
        {
            try
            {
                // CreateReportAsync returns an already completed task, so this await continues
                // synchronously; a null result means the create permission check failed.
                Reporting reporting = await CreateReportAsync(
                     new Reporting()
                     {
                         ModuleId = reportable.ModuleID,
                         EntityId = reportable.EntityID,
                         UserName = reportable.UserName,
                         Note = note,
                         Reason = "Default Reason"
                     });
                if (reporting != null)
                {
                    _logger.Log(LogLevel.Information, this, LogFunction.Delete, "Reporting recieved {ReportingId}", reporting.ReportingID);
                }
                else
                {
                    _logger.Log(LogLevel.Error, this, LogFunction.Security, "Unauthorized Reporting Delete Attempt {EntityId} {ModuleId}", reportable.EntityID, reportable.ModuleID);
                }
            }
            catch (Exception ex)
            {
                // The exception and its message are both passed to the log along with the entity
                // and module ids.
                _logger.Log(LogLevel.Error, this, LogFunction.Create, ex, "Reporting Create Failed {EntityId} {ModuleId} {Error}", reportable.EntityID, reportable.ModuleID, ex.Message);
            }
        }
    }
}
