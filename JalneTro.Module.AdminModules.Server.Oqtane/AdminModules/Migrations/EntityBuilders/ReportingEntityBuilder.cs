/*
 * Defines the JalneTroReportings table for reports. Each row has an identity key, the module id
 * and entity id the report concerns, a note and a reason, plus the audit columns. The constructor
 * names the table and its key, and BuildTable fills the column properties that the key lambda
 * reads when the table is created.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Migrations.Operations.Builders;
using Oqtane.Databases.Interfaces;
using Oqtane.Migrations;
using Oqtane.Migrations.EntityBuilders;

namespace JalneTro.Module.AdminModules.Migrations.EntityBuilders
{
    public class ReportingEntityBuilder : AuditableBaseEntityBuilder<ReportingEntityBuilder>
    {

        
        private const string _entityTableName = "JalneTroReportings";
        private readonly PrimaryKey<ReportingEntityBuilder> _primaryKey = new("PK_ReportingEntityBuilder", x => x.ReportingID);

        /// <summary>
        /// Only a primary key is set and no foreign key is added, so this builder puts no
        /// referential constraint on ModuleId or EntityId.
        /// </summary>
        public ReportingEntityBuilder(MigrationBuilder migrationBuilder, IDatabase database) : base(migrationBuilder, database)
        {
            EntityTableName = _entityTableName;
            PrimaryKey = _primaryKey;
        }

        protected override ReportingEntityBuilder BuildTable(ColumnsBuilder table)
        {
            ReportingID = AddAutoIncrementColumn(table, "ReportingID");
            ModuleId = AddIntegerColumn(table, "ModuleId", false);
            EntityId = AddIntegerColumn(table, "EntityId", false);
            Note = AddMaxStringColumn(table, "Note", false,true);
            Reason = AddMaxStringColumn(table, "Reason", false, true);

            AddAuditableColumns(table);

            return this;
        }

        public OperationBuilder<AddColumnOperation> ReportingID { get; set; }
        public OperationBuilder<AddColumnOperation> ModuleId { get; set; }
        public OperationBuilder<AddColumnOperation> EntityId { get; set; }
        public OperationBuilder<AddColumnOperation> Note { get; set; }
        public OperationBuilder<AddColumnOperation> Reason { get; set; }
    }
}
