/*
 * Holds the report permission name; nameof makes the constant's value "Report".
 */
namespace JalneTro.Module.ReportSystem.Permissions
{
     public class ReportSystemPermissionNames
     {
         public const string Report = nameof(Report);
     }
};
