// Stand-in for Oqtane: the repositories the modules call (the host implements them) and the base
// of every module's database context.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Migrations.Internal;
using Oqtane.Databases;
using Oqtane.Databases.Interfaces;
using Oqtane.Infrastructure;
using Oqtane.Migrations;
using Oqtane.Models;

namespace Oqtane.Repository
{
    public interface IRoleRepository
    {
        IEnumerable<Role> GetRoles(int siteId);
    }

    public interface IUserRepository
    {
        IEnumerable<User> GetUsers();
        User GetUser(int userId);
    }

    public interface IUserRoleRepository
    {
        IEnumerable<UserRole> GetUserRoles(string roleName, int siteId);
    }

    public interface INotificationRepository
    {
        Notification AddNotification(Notification notification);
    }

    public interface IModuleDefinitionRepository
    {
        IEnumerable<ModuleDefinition> GetModuleDefinitions(int siteId);
    }

    public interface IFileRepository
    {
        File GetFile(int fileId);
        File AddFile(File file);
        /// <summary>Where the file's bytes lie on the server.</summary>
        string GetFilePath(File file);
    }

    public interface IFolderRepository
    {
        Folder GetFolder(int siteId, string path);
        Folder AddFolder(Folder folder);
    }

    /// <summary>What a module's context needs from the host: the request and the tenant's database.</summary>
    public interface IDBContextDependencies
    {
        IHttpContextAccessor Accessor { get; }
        ITenantManager TenantManager { get; }
    }

    /// <summary>
    /// Connects to the tenant's database through its IDatabase, runs the module's migrations with
    /// that IDatabase, and fills the audit fields with the signed-in user's name on save.
    /// </summary>
    public class DBContextBase : DbContext
    {
        private readonly IDBContextDependencies _dependencies;
        private readonly Tenant _tenant;

        public DBContextBase(IDBContextDependencies DBContextDependencies)
        {
            _dependencies = DBContextDependencies;
            _tenant = DBContextDependencies.TenantManager.GetTenant();
            // In this stub every tenant gets the SQLite engine, whatever its DBType holds, whereas
            // Oqtane creates the IDatabase type that the tenant's DBType names, so other engines
            // are never used here.
            ActiveDatabase = DatabaseTypes.Create(_tenant.DBType);
        }

        public IDatabase ActiveDatabase { get; }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            ActiveDatabase.UseDatabase(optionsBuilder, _tenant.DBConnectionString);
            optionsBuilder.ReplaceService<IMigrationsAssembly, MultiDatabaseMigrationsAssembly>();
            optionsBuilder.ConfigureWarnings(warnings => warnings.Ignore(RelationalEventId.PendingModelChangesWarning));
            base.OnConfiguring(optionsBuilder);
        }

        public override int SaveChanges(bool acceptAllChangesOnSuccess)
        {
            Audit(ChangeTracker, _dependencies.Accessor?.HttpContext?.User?.Identity?.Name);
            return base.SaveChanges(acceptAllChangesOnSuccess);
        }

        public override System.Threading.Tasks.Task<int> SaveChangesAsync(bool acceptAllChangesOnSuccess, System.Threading.CancellationToken cancellationToken = default)
        {
            Audit(ChangeTracker, _dependencies.Accessor?.HttpContext?.User?.Identity?.Name);
            return base.SaveChangesAsync(acceptAllChangesOnSuccess, cancellationToken);
        }

        /// <summary>New rows get creator and modifier, changed rows the modifier; the creator stays.</summary>
        public static void Audit(ChangeTracker changeTracker, string userName)
        {
            var now = DateTime.UtcNow;
            foreach (var entry in changeTracker.Entries<IAuditable>())
            {
                if (entry.State == EntityState.Added)
                {
                    entry.Entity.CreatedBy = userName ?? "";
                    entry.Entity.CreatedOn = now;
                }
                if (entry.State == EntityState.Modified)
                {
                    entry.Property(nameof(IAuditable.CreatedBy)).IsModified = false;
                    entry.Property(nameof(IAuditable.CreatedOn)).IsModified = false;
                }
                if (entry.State == EntityState.Added || entry.State == EntityState.Modified)
                {
                    entry.Entity.ModifiedBy = userName ?? "";
                    entry.Entity.ModifiedOn = now;
                }
            }
        }
    }
}

namespace Oqtane.Repository.Databases.Interfaces
{
    /// <summary>Marks a context whose migrations run through the tenant's IDatabase.</summary>
    public interface IMultiDatabase
    {
    }
}

namespace Oqtane.Databases.Interfaces
{
    /// <summary>One database engine: how to connect, name tables and change columns on it.</summary>
    public interface IDatabase
    {
        string Name { get; }
        string Provider { get; }
        DbContextOptionsBuilder UseDatabase(DbContextOptionsBuilder optionsBuilder, string connectionString);
        string RewriteName(string name);
        Microsoft.EntityFrameworkCore.Migrations.Operations.Builders.OperationBuilder<Microsoft.EntityFrameworkCore.Migrations.Operations.AddColumnOperation> AddAutoIncrementColumn(Microsoft.EntityFrameworkCore.Migrations.Operations.Builders.ColumnsBuilder table, string name);
        void DropColumn(MigrationBuilder builder, string name, string table);
    }
}

namespace Oqtane.Databases
{
    using Microsoft.EntityFrameworkCore.Migrations.Operations;
    using Microsoft.EntityFrameworkCore.Migrations.Operations.Builders;

    public class SqliteDatabase : IDatabase
    {
        public string Name => "Sqlite";
        public string Provider => "Microsoft.EntityFrameworkCore.Sqlite";

        public DbContextOptionsBuilder UseDatabase(DbContextOptionsBuilder optionsBuilder, string connectionString) =>
            optionsBuilder.UseSqlite(connectionString).ReplaceService<IMigrationsSqlGenerator, SqliteDropColumnSqlGenerator>();

        public string RewriteName(string name) => name;

        public OperationBuilder<AddColumnOperation> AddAutoIncrementColumn(ColumnsBuilder table, string name)
        {
            return table.Column<int>(name: name, nullable: false).Annotation("Sqlite:Autoincrement", true);
        }

        public void DropColumn(MigrationBuilder builder, string name, string table)
        {
            builder.DropColumn(name, table);
        }
    }

    /// <summary>
    /// Drops a column with SQLite's own ALTER TABLE DROP COLUMN: the provider rebuilds the table
    /// only when a migration carries a target model, and module migrations carry none.
    /// </summary>
    public class SqliteDropColumnSqlGenerator : SqliteMigrationsSqlGenerator
    {
        public SqliteDropColumnSqlGenerator(MigrationsSqlGeneratorDependencies dependencies, Microsoft.EntityFrameworkCore.Metadata.IRelationalAnnotationProvider migrationsAnnotations) : base(dependencies, migrationsAnnotations)
        {
        }

        protected override void Generate(DropColumnOperation operation, Microsoft.EntityFrameworkCore.Metadata.IModel model, MigrationCommandListBuilder builder, bool terminate = true)
        {
            var sql = Dependencies.SqlGenerationHelper;
            builder.Append("ALTER TABLE ").Append(sql.DelimitIdentifier(operation.Table)).Append(" DROP COLUMN ").Append(sql.DelimitIdentifier(operation.Name));
            if (terminate) builder.AppendLine(sql.StatementTerminator).EndCommand();
        }
    }

    public static class DatabaseTypes
    {
        public static IDatabase Create(string dbType) => new SqliteDatabase();
    }
}
