using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Migrations.Operations.Builders;
using Oqtane.Databases.Interfaces;
using Oqtane.Migrations;
using Oqtane.Migrations.EntityBuilders;

namespace JalneTro.Module.EventRegistration.Migrations.EntityBuilders
{
    /// <summary>
    /// Defines the table holding each member's response to an event, one row per response, with
    /// audit columns added after the own columns.
    /// </summary>
    public class EventResponseEntityBuilder : AuditableBaseEntityBuilder<EventResponseEntityBuilder>
    {
        private const string _entityTableName = "JalneTroEventResponse";

        private readonly PrimaryKey<EventResponseEntityBuilder> _primaryKey =
            new PrimaryKey<EventResponseEntityBuilder>("PK_JalneTroEventResponse",
                x => x.EventResponseId);

        /// <summary>
        /// The event and owner keys cascade, so deleting the event or the owning user also deletes
        /// the matching responses; the module key does not, as the module's events already cascade
        /// to their responses and a second path from the module is refused by some databases.
        /// </summary>
        private readonly ForeignKey<EventResponseEntityBuilder> _moduleForeignKey = new ForeignKey<EventResponseEntityBuilder>("FK_JalneTroEventResponse_Module",
                x => x.ModuleId, "Module", "ModuleId", ReferentialAction.NoAction);
        /// <summary>
        /// The event key points at the EventId column of the JalneTroEvent table, so that table must
        /// already exist when this one is created.
        /// </summary>
        private readonly ForeignKey<EventResponseEntityBuilder> _eventForeignKey = new ForeignKey<EventResponseEntityBuilder>("FK_JalneTroEventResponse_Event",
                x => x.EventRegistrationId, "JalneTroEvent", "EventId", ReferentialAction.Cascade);
        private readonly ForeignKey<EventResponseEntityBuilder> _ownerForeignKey = new ForeignKey<EventResponseEntityBuilder>("FK_JalneTroEventResponse_User_Owner",
                x => x.OwnerId, "User", "UserId", ReferentialAction.Cascade);

        /// <summary>
        /// Keys are registered here so the base builder can create them together with the table.
        /// </summary>
        public EventResponseEntityBuilder(MigrationBuilder migrationBuilder, IDatabase database) : base(
            migrationBuilder, database)
        {
            EntityTableName = _entityTableName;
            PrimaryKey = _primaryKey;

            ForeignKeys.Add(_moduleForeignKey);
            ForeignKeys.Add(_eventForeignKey);
            ForeignKeys.Add(_ownerForeignKey);
        }

        protected override EventResponseEntityBuilder BuildTable(ColumnsBuilder table)
        {
            EventResponseId = AddAutoIncrementColumn(table, "EventResponseId");
            // Stored as a boolean, so a response holds only one of two states.
            ResponseType = AddBooleanColumn(table, "ResponseType");
            OwnerId = AddIntegerColumn(table, "OwnerId");
            EventRegistrationId = AddIntegerColumn(table, "EventRegistrationId");
            ModuleId = AddIntegerColumn(table, "ModuleId");

            AddAuditableColumns(table);

            return this;
        }

        public OperationBuilder<AddColumnOperation> EventResponseId { get; set; }
        public OperationBuilder<AddColumnOperation> ResponseType { get; set; }
        public OperationBuilder<AddColumnOperation> OwnerId { get; set; }
        public OperationBuilder<AddColumnOperation> EventRegistrationId { get; set; }
        public OperationBuilder<AddColumnOperation> ModuleId { get; set; }
    }
}
