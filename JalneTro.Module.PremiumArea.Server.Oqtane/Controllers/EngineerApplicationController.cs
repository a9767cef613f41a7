/*
 * Serves HTTP endpoints for a module's engineer applications. Listing, filtering by status,
 * fetching, creating, updating, deleting, approving, rejecting and reporting each hand off to
 * IEngineerApplicationService once the module id is parsed and passed through
 * IsAuthorizedEntityId. A refused request sets status 403 and returns null or nothing rather than
 * throwing. Upload writes a PDF under the content root's tenant and site folders, registers it as
 * an Oqtane file record, and returns that record's id. GetLog reaches into the service's private
 * repository and DbContext factory through reflection to list the SQLite columns of the
 * applications table.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Oqtane.Controllers;
using Oqtane.Models;
using Oqtane.Infrastructure;
using Oqtane.Repository;
using Oqtane.Enums;
using Oqtane.Shared;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using JalneTro.Module.PremiumArea.Models;
using JalneTro.Module.PremiumArea.Services;

namespace JalneTro.Module.PremiumArea.Controllers
{
    /// <summary>
    /// Routed as api/EngineerApplication through the [controller] token. ModuleControllerBase
    /// supplies the _logger and IsAuthorizedEntityId used below.
    /// </summary>
    [Route("api/[controller]")]
    public class EngineerApplicationController : ModuleControllerBase
    {
        /// <summary>
        /// All application reads and writes go through this service. GetLog also reads its private
        /// _repository field by name, so renaming that field or swapping the implementation breaks
        /// GetLog.
        /// </summary>
        private readonly IEngineerApplicationService _service;
        /// <summary>
        /// _files and _folders only register uploads in Oqtane's file and folder tables; Upload
        /// writes the bytes to disk itself.
        /// </summary>
        private readonly IFileRepository _files;
        private readonly IFolderRepository _folders;
        private readonly Oqtane.Managers.IUserManager _users;
        private readonly JalneTro.Module.PremiumArea.Repository.IUserPremiumRepository _premiums;
        /// <summary>
        /// Kept so Upload can read the site Alias from HttpContext.Items.
        /// </summary>
        private readonly IHttpContextAccessor _accessor;
        /// <summary>
        /// Supplies ContentRootPath, the base of the upload directory built in Upload.
        /// </summary>
        private readonly Microsoft.AspNetCore.Hosting.IWebHostEnvironment _environment;

        public EngineerApplicationController(IEngineerApplicationService service, IFileRepository files, IFolderRepository folders, Oqtane.Managers.IUserManager users, JalneTro.Module.PremiumArea.Repository.IUserPremiumRepository premiums, ILogManager logger, IHttpContextAccessor accessor, Microsoft.AspNetCore.Hosting.IWebHostEnvironment environment) : base(logger, accessor)
        {
            _service = service;
            _files = files;
            _folders = folders;
            _users = users;
            _premiums = premiums;
            _accessor = accessor;
            _environment = environment;
        }

        // GET: api/<controller>?moduleid=x
        [HttpGet]
        [Authorize(Policy = "ViewModule")]
        public async Task<IEnumerable<EngineerApplication>> Get(string moduleid)
        {
            // TryParse fails on a missing or non-numeric moduleid and short-circuits before the
            // permission check, so moduleid=abc gets the same 403 as an unauthorized 7.
            if (int.TryParse(moduleid, out int moduleId) && IsAuthorizedEntityId(EntityNames.Module, moduleId))
            {
                return await _service.GetApplicationsAsync(moduleId);
            }
            else
            {
                // Logs the raw string rather than the parsed value, so unparseable input appears
                // exactly as received.
                _logger.Log(LogLevel.Error, this, LogFunction.Security, "Unauthorized EngineerApplication Get Attempt {ModuleId}", moduleid);
                // The null result is sent with this 403 already set, instead of an exception.
                HttpContext.Response.StatusCode = 403;
                return null;
            }
        }

        // GET api/<controller>/status/{status}?moduleid=x
        [HttpGet("status/{status}")]
        [Authorize(Policy = "ViewModule")]
        public async Task<IEnumerable<EngineerApplication>> GetByStatus(string status, string moduleid)
        {
             if (int.TryParse(moduleid, out int moduleId) && IsAuthorizedEntityId(EntityNames.Module, moduleId))
            {
                // The status string is passed to the service unchanged; matching rules such as
                // case are left to the service.
                return await _service.GetApplicationsAsync(moduleId, status);
            }
            else
            {
                _logger.Log(LogLevel.Error, this, LogFunction.Security, "Unauthorized EngineerApplication GetByStatus Attempt {ModuleId}", moduleid);
                HttpContext.Response.StatusCode = 403;
                return null;
            }
        }

        // GET api/<controller>/5?moduleid=x
        [HttpGet("{id}")]
        [Authorize(Policy = "ViewModule")]
        public async Task<EngineerApplication> Get(int id, string moduleid)
        {
            if (int.TryParse(moduleid, out int mId) && IsAuthorizedEntityId(EntityNames.Module, mId))
            {
                // The application id is passed together with the authorized module id, leaving the
                // service to relate the two.
                return await _service.GetApplicationAsync(id, mId);
            }
            else
            {
                _logger.Log(LogLevel.Error, this, LogFunction.Security, "Unauthorized EngineerApplication Get Attempt {Id} {ModuleId}", id, moduleid);
                HttpContext.Response.StatusCode = 403;
                return null;
            }
        }

        // POST api/<controller>
        [HttpPost]
        [Authorize(Policy = "ViewModule")]
        public async Task<EngineerApplication> Post([FromBody] EngineerApplication Application)
        {
            // Authorization uses the ModuleId inside the posted body, so the caller is checked
            // against whichever module the payload names. An invalid model falls into the same 403
            // branch as a failed check, not a 400.
            if (ModelState.IsValid && IsAuthorizedEntityId(EntityNames.Module, Application.ModuleId))
            {
                try 
                {
                    // Records UserId, ModuleId and FileId before the insert, so a failed save can
                    // be matched to the values that were sent.
                    _logger.Log(LogLevel.Information, this, LogFunction.Create, "DEBUG: Attempting to save application. UserId: {UserId}, ModuleId: {ModuleId}, FileId: {FileId}", Application.UserId, Application.ModuleId, Application.FileId);
                    
                    // Check for 0 IDs which cause FK violations
                    if(Application.UserId == 0) { _logger.Log(LogLevel.Warning, this, LogFunction.Create, "DEBUG: UserId is 0!"); }
                    // Zero ids are only logged as warnings. The insert still runs, and any
                    // foreign-key error ends up in the catch below.
                    if(Application.FileId == 0) { _logger.Log(LogLevel.Warning, this, LogFunction.Create, "DEBUG: FileId is null or 0!"); }

                    // Whatever the service returns becomes the response body.
                    var saved = await _service.AddApplicationAsync(Application);
                    _logger.Log(LogLevel.Information, this, LogFunction.Create, "DEBUG: Save successful!");
                    return saved;
                }
                catch(System.Exception ex) 
                {
                    // EF Core save errors often carry the provider's message in the inner
                    // exception, so it is extracted; when there is none, the fixed placeholder
                    // text is logged.
                    string innerMessage = ex.InnerException?.Message ?? "No inner exception";
                    _logger.Log(LogLevel.Error, this, LogFunction.Create, ex, "CRITICAL DB ERROR: {Message}. Inner: {Inner}", ex.Message, innerMessage);
                    // The same details, plus the stack trace, are also printed to the console
                    // outside the Oqtane log.
                    System.Console.WriteLine("========================================");
                    System.Console.WriteLine("!!! DATABASE INSERT FAILED !!!");
                    System.Console.WriteLine("Error: " + ex.Message);
                    System.Console.WriteLine("Inner: " + innerMessage);
                    System.Console.WriteLine("Stack: " + ex.StackTrace);
                    System.Console.WriteLine("========================================");
                    // A failed save answers 500 with a null body, distinct from the 403 used for
                    // refused input.
                    HttpContext.Response.StatusCode = 500;
                    return null;
                }
            }
            else
            {
                // Reached for invalid models and for unauthorized modules alike; the whole posted
                // object goes into the log template.
                _logger.Log(LogLevel.Error, this, LogFunction.Security, "Unauthorized EngineerApplication Post Attempt {Application}", Application);
                HttpContext.Response.StatusCode = 403;
                return null;
            }
        }

        // PUT api/<controller>/5
        [HttpPut("{id}")]
        [Authorize(Policy = "ViewModule")]
        public async Task<EngineerApplication> Put(int id, [FromBody] EngineerApplication Application)
        {
            // The route id must equal the body's ApplicationId: PUT /5 with ApplicationId 6 is
            // refused with 403. Authorization again uses the body's ModuleId.
            if (ModelState.IsValid && Application.ApplicationId == id && IsAuthorizedEntityId(EntityNames.Module, Application.ModuleId))
            {
                try
                {
                    return await _service.UpdateApplicationAsync(Application);
                }
                catch(System.Exception ex)
                {
                    // Unlike Post, a missing inner exception is logged as null rather than as a
                    // placeholder.
                    _logger.Log(LogLevel.Error, this, LogFunction.Update, ex, "Error updating application: {Message}. Inner: {Inner}", ex.Message, ex.InnerException?.Message);
                    HttpContext.Response.StatusCode = 500;
                    return null;
                }
            }
            else
            {
                _logger.Log(LogLevel.Error, this, LogFunction.Security, "Unauthorized EngineerApplication Put Attempt {Application}", Application);
                HttpContext.Response.StatusCode = 403;
                return null;
            }
        }

        // DELETE api/<controller>/5?moduleid=x
        [HttpDelete("{id}")]
        [Authorize(Policy = "ViewModule")]
        public async Task Delete(int id, string moduleid)
        {
            // Delete returns no body, so success and refusal differ only in status code.
            if (int.TryParse(moduleid, out int mId) && IsAuthorizedEntityId(EntityNames.Module, mId))
            {
                await _service.DeleteApplicationAsync(id, mId);
            }
            else
            {
                _logger.Log(LogLevel.Error, this, LogFunction.Security, "Unauthorized EngineerApplication Delete Attempt {Id} {ModuleId}", id, moduleid);
                HttpContext.Response.StatusCode = 403;
            }
        }

        // POST api/<controller>/approve/5?moduleid=x
        [HttpPost("approve/{id}")]
        [Authorize(Policy = "EditModule")]
        public async Task Approve(int id, string moduleid)
        {
            // Approve and Reject require the EditModule policy, unlike the ViewModule actions
            // above, and they refuse with 403 without writing a log entry.
            if (int.TryParse(moduleid, out int mId) && IsAuthorizedEntityId(EntityNames.Module, mId))
            {
                await _service.ApproveApplicationAsync(id, mId);
            }
            else
            {
                HttpContext.Response.StatusCode = 403;
            }
        }

        // POST api/<controller>/reject/5?moduleid=x&reason=y
        [HttpPost("reject/{id}")]
        [Authorize(Policy = "EditModule")]
        public async Task Reject(int id, string moduleid, string reason)
        {
            if (int.TryParse(moduleid, out int mId) && IsAuthorizedEntityId(EntityNames.Module, mId))
            {
                // The reason comes from the query string and is null when omitted; the service
                // receives it unchanged.
                await _service.RejectApplicationAsync(id, mId, reason);
            }
            else
            {
                HttpContext.Response.StatusCode = 403;
            }
        }

        /// <summary>
        /// Admin-only diagnostic. It returns the column names and types of the
        /// JalneTroEngineerApplications table, or, if that query yields nothing, the names of
        /// tables whose name contains Engineer.
        /// </summary>
        [HttpGet("log")]
        [Authorize(Roles = RoleNames.Admin)]
        public IActionResult GetLog()
        {
            try 
            {
                // Reflection reads the service's private _repository field and casts it to
                // EngineerApplicationRepository. A different repository type makes the cast throw,
                // and a missing field leaves GetField null so GetValue throws; both end in the
                // catch.
                var repo = (Repository.EngineerApplicationRepository)_service.GetType().GetField("_repository", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                           .GetValue(_service);
                           
                // The same approach one level down: the repository's private _factory creates a
                // fresh PremiumAreaContext, which the using block disposes.
                using (var ctx = ((Microsoft.EntityFrameworkCore.IDbContextFactory<Repository.PremiumAreaContext>)repo.GetType().GetField("_factory", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(repo)).CreateDbContext())
                {
                    var conn = ctx.Database.GetDbConnection();
                    conn.Open();
                    using(var cmd = conn.CreateCommand())
                    {
                        // Check columns
                        cmd.CommandText = "PRAGMA table_info(JalneTroEngineerApplications);";
                        var cols = new System.Collections.Generic.List<string>();
                        using(var reader = cmd.ExecuteReader())
                        {
                            while(reader.Read()) cols.Add($"{reader["name"]} ({reader["type"]})");
                            
                            if(cols.Count == 0) {
                                // The first reader is closed before the same command runs the
                                // second query.
                                reader.Close();
                                // Check if table maybe exists with other name?
                                cmd.CommandText = "SELECT name FROM sqlite_master WHERE type='table' AND name LIKE '%Engineer%';";
                                using(var tableReader = cmd.ExecuteReader()) { while(tableReader.Read()) cols.Add($"Found table: {tableReader["name"]}"); }
                            }
                            // Answers 200 with whichever list was built, which is empty if no
                            // table name matches either.
                            return Ok(cols);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                _logger.Log(LogLevel.Error, this, LogFunction.Create, ex, "Error getting columns: {Message}. Inner: {Inner}", ex.Message, ex.InnerException?.Message);
                // Failures also answer 200, but with a message string as the body instead of a
                // list.
                return Ok("Error: " + ex.Message);
            }
        }

        /// <summary>
        /// Accepts a multipart form, uses only its first file, and requires both a PDF content type
        /// and a .pdf extension before the file is written.
        /// </summary>
        [HttpPost("upload")]
        [Authorize(Policy = "ViewModule")]
        public async Task<IActionResult> Upload(string moduleid)
        {
            if (int.TryParse(moduleid, out int mId) && IsAuthorizedEntityId(EntityNames.Module, mId))
            {
                try 
                {
                    // Any files after the first are ignored.
                    if (Request.Form.Files.Count == 0) return BadRequest("No file uploaded");
                    var file = Request.Form.Files[0];
                    
                    // ContentType is the value the client declared for the part, compared exactly,
                    // so "application/PDF" is refused.
                    if (file.ContentType != "application/pdf")
                        return BadRequest("Only PDF files are allowed");

                    // The Alias in HttpContext.Items supplies the site and tenant ids for both the
                    // folder lookup and the disk path.
                    var alias = _accessor.HttpContext.Items["Alias"] as Alias;
                    int siteId = alias.SiteId;
                    string folderPath = "EngineerApplications";
                    // The lookup uses the fixed path EngineerApplications, so all uploads for a
                    // site share one folder record.
                    var folder = _folders.GetFolder(siteId, folderPath);
                    
                    if(folder == null)
                    {
                        try
                        {
                            // Create folder with Administrators so success is guaranteed even if PermissionList == null
                            folder = new Oqtane.Models.Folder { 
                                SiteId = siteId, 
                                ParentId = null, 
                                Name = "EngineerApplications",
                                Path = folderPath,
                                PermissionList = new List<Oqtane.Models.Permission> {
                                    new Oqtane.Models.Permission("View", "Administrators", true),
                                    new Oqtane.Models.Permission("Edit", "Administrators", true)
                                }
                            };
                            // AddFolder returns the stored folder, whose FolderId the file record
                            // below needs.
                            folder = _folders.AddFolder(folder);
                        }
                        catch(System.Exception ex)
                        {
                            _logger.Log(LogLevel.Error, this, LogFunction.Create, ex, "Error creating folder: {Message}", ex.Message);
                            // A folder failure answers 400 with the exception message, and nothing
                            // is written to disk.
                            return BadRequest("Folder creation failed: " + ex.Message);
                        }
                    }

                    // Secure Physical Path: Content/Tenants/{TenantId}/Sites/{SiteId}/EngineerApplications/{FileName}
                    // We do NOT use folder.Path because it is relative in Oqtane and might resolve to root (exposed)
                    
                    // 1. Sanitize Extension
                    string ext = Path.GetExtension(file.FileName).ToLower();
                    // The extension is lowercased before the check, so report.PDF passes as .pdf.
                    // A name with no extension yields an empty string and is refused.
                    if (ext != ".pdf") return BadRequest("Invalid file extension");

                    // 2. Build Secure Path
                    int tenantId = alias.TenantId; 
                    
                    // Construct path manually to be safe: ContentRoot/Content/Tenants/{Tenant}/Sites/{Site}/EngineerApplications
                    // Note: Oqtane folder Path is usually "Tenants/{Tenant}/Sites/{Site}/Folder"
                    
                    var pathParts = new[] { _environment.ContentRootPath, "Content", "Tenants", tenantId.ToString(), "Sites", siteId.ToString(), folderPath };
                    // Example: content root /app, tenant 1 and site 2 give
                    // /app/Content/Tenants/1/Sites/2/EngineerApplications, with the platform's
                    // separator.
                    var serverPath = Path.Combine(pathParts);

                    // CreateDirectory also creates any missing parent directories along the path.
                    if (!Directory.Exists(serverPath)) Directory.CreateDirectory(serverPath);

                    // A GUID plus the lowercased extension becomes the stored name; the client's
                    // file name is only echoed back in the response.
                    var uniqueName = $"{System.Guid.NewGuid()}{ext}";
                    var filePath = Path.Combine(serverPath, uniqueName);
                    
                    // FileMode.Create overwrites any existing file with the same name.
                    using (var stream = new FileStream(filePath, FileMode.Create))
                    {
                        await file.CopyToAsync(stream);
                    }

                    // IMPORTANT: Oqtane_File.Name must be a RELATIVE path.
                    // The `Name` property stores only the filename (uniqueName), NOT the full path.
                    // The `Path` property converts Name into Content/Tenants/{tid}/Sites/{sid}/{folder}/{name}.
                    // Storing a full server path in Name breaks Path() and causes DB errors.
                    var fileRecord = new Oqtane.Models.File { 
                        FolderId = folder.FolderId, 
                        Name = uniqueName,  // <-- RELATIVE: just the filename, no directory!
                        Extension = ext.Substring(1), 
                        Size = (int)file.Length,
                        ImageHeight = 0,
                        ImageWidth = 0
                    };
                    try {
                        // The record stores Extension without the dot ("pdf") and Size as the byte
                        // length cast to int. AddFile returns the record with its assigned FileId,
                        // which is sent back alongside the client's original file name.
                        fileRecord = _files.AddFile(fileRecord);
                        return Ok(new { id = fileRecord.FileId, name = file.FileName });
                    }
                    catch(System.Exception ex)
                    {
                        _logger.Log(LogLevel.Error, this, LogFunction.Create, ex, "Error saving file record to DB: {Message}. Inner: {Inner}", ex.Message, ex.InnerException?.Message);
                        System.Console.WriteLine("UPLOAD DB ERROR: " + ex.Message + " | " + ex.InnerException?.Message);
                        // A failed record save answers 400 with the exception message.
                        return BadRequest("Database error during file registration: " + ex.Message);
                    }
                }
                catch(System.Exception ex)
                {
                    _logger.Log(LogLevel.Error, this, LogFunction.Create, ex, "General Upload Error: {Message}", ex.Message);
                    // Any other failure, such as a missing Alias, a request without a form, or a
                    // disk error, is also answered with 400.
                    return BadRequest(ex.Message);
                }
            }
            // Reached only when moduleid fails to parse or authorize; answers 403 with no body.
            return StatusCode(403);
        }

        // POST api/<controller>/report/5?moduleid=x
        [HttpPost("report/{id}")]
        [Authorize(Policy = "ViewModule")]
        public async Task Report(int id, [FromBody] string reason, string moduleid)
        {
            // The reason is bound from the request body as a single JSON string, while id and
            // moduleid come from the route and the query.
            if (int.TryParse(moduleid, out int mId) && IsAuthorizedEntityId(EntityNames.Module, mId))
            {
                await _service.ReportApplicationAsync(id, mId, reason);
            }
            else
            {
                HttpContext.Response.StatusCode = 403;
            }
        }

        // Serves files securely (since they are in the Tenant root)
        private async Task<IActionResult> ServeFile(int fileId, string downloadName)
        {
            // Looks up the record, resolves its disk path through the file repository, and returns
            // the bytes as a PDF named downloadName, or the stored Name when that is null. A
            // missing record and a missing file both give 404.
            var file = _files.GetFile(fileId);
            if (file != null)
            {
                var path = _files.GetFilePath(file);
                if (System.IO.File.Exists(path))
                {
                    // The whole file is read into memory before the response is built.
                    var memory = await System.IO.File.ReadAllBytesAsync(path);
                    return File(memory, "application/pdf", downloadName ?? file.Name);
                }
            }
            return NotFound();
        }
    }
}
