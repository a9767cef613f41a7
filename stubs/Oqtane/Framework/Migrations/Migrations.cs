// Stand-in for Oqtane: migrations that run through the active IDatabase, and the entity builders
// that emit EF Core migration operations for a module's table.
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Migrations.Internal;
using Microsoft.EntityFrameworkCore.Migrations.Operations;
using Microsoft.EntityFrameworkCore.Migrations.Operations.Builders;
using Oqtane.Databases.Interfaces;
using Oqtane.Repository;

namespace Oqtane.Migrations
{
    public abstract class MultiDatabaseMigration : Migration
    {
        protected MultiDatabaseMigration(IDatabase database)
        {
            ActiveDatabase = database;
        }

        protected IDatabase ActiveDatabase { get; }
    }

    /// <summary>Creates each migration with the context's IDatabase.</summary>
#pragma warning disable EF1001
    public class MultiDatabaseMigrationsAssembly : MigrationsAssembly
    {
        private readonly ICurrentDbContext _currentContext;

        public MultiDatabaseMigrationsAssembly(ICurrentDbContext currentContext, IDbContextOptions options, IMigrationsIdGenerator idGenerator, IDiagnosticsLogger<DbLoggerCategory.Migrations> logger)
            : base(currentContext, options, idGenerator, logger)
        {
            _currentContext = currentContext;
        }

        public override Migration CreateMigration(TypeInfo migrationClass, string activeProvider)
        {
            if (migrationClass.GetConstructor(new[] { typeof(IDatabase) }) != null && _currentContext.Context is DBContextBase context)
            {
                var migration = (Migration)Activator.CreateInstance(migrationClass.AsType(), context.ActiveDatabase);
                migration.ActiveProvider = activeProvider;
                return migration;
            }
            return base.CreateMigration(migrationClass, activeProvider);
        }
    }
#pragma warning restore EF1001
}

namespace Oqtane.Migrations.EntityBuilders
{
    public class PrimaryKey<TEntityBuilder>
    {
        public PrimaryKey(string name, Expression<Func<TEntityBuilder, object>> columns)
        {
            Name = name;
            Columns = columns;
        }

        public string Name { get; }
        public Expression<Func<TEntityBuilder, object>> Columns { get; }
    }

    public class ForeignKey<TEntityBuilder>
    {
        public ForeignKey(string name, Expression<Func<TEntityBuilder, object>> column, string principalTable, string principalColumn, ReferentialAction onDelete)
        {
            Name = name;
            Column = column;
            PrincipalTable = principalTable;
            PrincipalColumn = principalColumn;
            OnDelete = onDelete;
        }

        public string Name { get; }
        public Expression<Func<TEntityBuilder, object>> Column { get; }
        public string PrincipalTable { get; }
        public string PrincipalColumn { get; }
        public ReferentialAction OnDelete { get; }
    }

    /// <summary>
    /// Builds one table: BuildTable adds its columns, and Create turns them, the primary key and the
    /// foreign keys (named by the builder's column properties) into a CreateTable operation.
    /// </summary>
    public abstract class BaseEntityBuilder<TEntityBuilder> where TEntityBuilder : BaseEntityBuilder<TEntityBuilder>
    {
        private readonly MigrationBuilder _migrationBuilder;

        protected BaseEntityBuilder(MigrationBuilder migrationBuilder, IDatabase database)
        {
            _migrationBuilder = migrationBuilder;
            ActiveDatabase = database;
        }

        protected IDatabase ActiveDatabase { get; }
        protected string EntityTableName { get; set; }
        protected PrimaryKey<TEntityBuilder> PrimaryKey { get; set; }
        protected List<ForeignKey<TEntityBuilder>> ForeignKeys { get; } = new List<ForeignKey<TEntityBuilder>>();

        private string TableName => ActiveDatabase.RewriteName(EntityTableName);

        protected abstract TEntityBuilder BuildTable(ColumnsBuilder table);

        public void Create()
        {
            var operation = new CreateTableOperation { Name = TableName };
            var self = BuildTable(new ColumnsBuilder(operation));
            // Only a key lambda that returns a single column builder works here, because a lambda
            // returning an anonymous object of several columns fails this cast. Oqtane instead
            // passes the lambda to EF Core's table builder, which also accepts composite keys.
            string Column(Expression<Func<TEntityBuilder, object>> column) => ((IInfrastructure<AddColumnOperation>)column.Compile()(self)).Instance.Name;
            operation.PrimaryKey = new AddPrimaryKeyOperation { Name = PrimaryKey.Name, Table = TableName, Columns = new[] { Column(PrimaryKey.Columns) } };
            foreach (var foreignKey in ForeignKeys)
            {
                operation.ForeignKeys.Add(new AddForeignKeyOperation
                {
                    Name = foreignKey.Name,
                    Table = TableName,
                    Columns = new[] { Column(foreignKey.Column) },
                    PrincipalTable = ActiveDatabase.RewriteName(foreignKey.PrincipalTable),
                    PrincipalColumns = new[] { foreignKey.PrincipalColumn },
                    OnDelete = foreignKey.OnDelete
                });
            }
            _migrationBuilder.Operations.Add(operation);
        }

        public void Drop() => _migrationBuilder.DropTable(TableName);

        public void DropColumn(string name) => ActiveDatabase.DropColumn(_migrationBuilder, name, TableName);

        protected OperationBuilder<AddColumnOperation> AddAutoIncrementColumn(ColumnsBuilder table, string name) => ActiveDatabase.AddAutoIncrementColumn(table, name);

        protected OperationBuilder<AddColumnOperation> AddIntegerColumn(ColumnsBuilder table, string name, bool nullable = false) => table.Column<int>(name: name, nullable: nullable);

        protected OperationBuilder<AddColumnOperation> AddBooleanColumn(ColumnsBuilder table, string name, bool nullable = false) => table.Column<bool>(name: name, nullable: nullable);

        protected OperationBuilder<AddColumnOperation> AddDateTimeColumn(ColumnsBuilder table, string name, bool nullable = false) => table.Column<DateTime>(name: name, nullable: nullable);

        protected OperationBuilder<AddColumnOperation> AddDecimalColumn(ColumnsBuilder table, string name, int precision, int scale, bool nullable = false) => table.Column<decimal>(name: name, nullable: nullable, precision: precision, scale: scale);

        protected OperationBuilder<AddColumnOperation> AddStringColumn(ColumnsBuilder table, string name, int length, bool nullable = false, bool unicode = true) => table.Column<string>(name: name, maxLength: length, nullable: nullable, unicode: unicode);

        protected OperationBuilder<AddColumnOperation> AddMaxStringColumn(ColumnsBuilder table, string name, bool nullable = false, bool unicode = true) => table.Column<string>(name: name, nullable: nullable, unicode: unicode);

        /// <summary>Adds a column to the existing table; a required column starts at its type's empty value.</summary>
        public void AddIntegerColumn(string name, bool nullable = false) => _migrationBuilder.AddColumn<int>(name, TableName, nullable: nullable, defaultValue: nullable ? null : 0);

        public void AddBooleanColumn(string name, bool nullable = false) => _migrationBuilder.AddColumn<bool>(name, TableName, nullable: nullable, defaultValue: nullable ? null : false);

        public void AddDateTimeColumn(string name, bool nullable = false) => _migrationBuilder.AddColumn<DateTime>(name, TableName, nullable: nullable, defaultValue: nullable ? null : DateTime.MinValue);

        public void AddStringColumn(string name, int length, bool nullable = false, bool unicode = true, string defaultValue = null) => _migrationBuilder.AddColumn<string>(name, TableName, maxLength: length, nullable: nullable, unicode: unicode, defaultValue: defaultValue ?? (nullable ? null : ""));

        public void AddMaxStringColumn(string name, bool nullable = false, bool unicode = true) => _migrationBuilder.AddColumn<string>(name, TableName, nullable: nullable, unicode: unicode, defaultValue: nullable ? null : "");
    }

    public abstract class AuditableBaseEntityBuilder<TEntityBuilder> : BaseEntityBuilder<TEntityBuilder> where TEntityBuilder : AuditableBaseEntityBuilder<TEntityBuilder>
    {
        protected AuditableBaseEntityBuilder(MigrationBuilder migrationBuilder, IDatabase database) : base(migrationBuilder, database)
        {
        }

        protected void AddAuditableColumns(ColumnsBuilder table)
        {
            AddStringColumn(table, "CreatedBy", 256);
            AddDateTimeColumn(table, "CreatedOn");
            AddStringColumn(table, "ModifiedBy", 256);
            AddDateTimeColumn(table, "ModifiedOn");
        }
    }
}

namespace Oqtane.Migrations.Tenant
{
    /// <summary>Migration ids of the tenant database that module migrations may follow.</summary>
    public static class MigrationVersions
    {
        public const string Initial = "Tenant.01.00.00.00";
    }
}
