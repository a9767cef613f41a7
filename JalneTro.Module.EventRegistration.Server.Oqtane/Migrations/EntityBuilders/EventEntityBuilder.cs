/*
 * Describes the JalneTroEvent table for migrations: its name, a primary key on EventId, a
 * cascading foreign key from ModuleId to the Module table, and the initial columns plus the shared
 * audit columns. Migrations construct it and then call Create, Drop or column helpers on it.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Migrations.Operations;
using Microsoft.EntityFrameworkCore.Migrations.Operations.Builders;
using Oqtane.Databases.Interfaces;
using Oqtane.Migrations;
using Oqtane.Migrations.EntityBuilders;

namespace JalneTro.Module.EventRegistration.Migrations.EntityBuilders
{
    public class EventEntityBuilder : AuditableBaseEntityBuilder<EventEntityBuilder>
    {
        private const string _entityTableName = "JalneTroEvent";
        private readonly PrimaryKey<EventEntityBuilder> _primaryKey = new("PK_JalneTroEvent", x => x.EventId);
        /// <summary>
        /// Cascade means that deleting a Module row also deletes that module's events in the
        /// database.
        /// </summary>
        private readonly ForeignKey<EventEntityBuilder> _moduleForeignKey = new("FK_JalneTroEvent_Module", x => x.ModuleId, "Module", "ModuleId", ReferentialAction.Cascade);

        public EventEntityBuilder(MigrationBuilder migrationBuilder, IDatabase database) : base(migrationBuilder, database)
        {
            EntityTableName = _entityTableName;
            PrimaryKey = _primaryKey;
            ForeignKeys.Add(_moduleForeignKey);
        }
        protected override EventEntityBuilder BuildTable(ColumnsBuilder table)
        {
            // EventId and ModuleId must be assigned here, because the key definitions above read
            // them through x.EventId and x.ModuleId.
            EventId = AddAutoIncrementColumn(table, "EventId");
            ModuleId = AddIntegerColumn(table, "ModuleId", false);
            Name = AddMaxStringColumn(table, "Name", false);
            AddAuditableColumns(table);
            return this;
        }

        public OperationBuilder<AddColumnOperation> EventId { get; set; }
        public OperationBuilder<AddColumnOperation> ModuleId { get; set; }
        public OperationBuilder<AddColumnOperation> Name { get; set; }

    }
}
