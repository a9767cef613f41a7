/*
 * Describes the JalneTroBlackBoard table for migrations: an auto-increment key, a ModuleId that
 * points at the Module table, columns for name, description and image id, and the audit columns
 * from the base builder.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Migrations.Operations;
using Microsoft.EntityFrameworkCore.Migrations.Operations.Builders;
using Oqtane.Databases.Interfaces;
using Oqtane.Migrations;
using Oqtane.Migrations.EntityBuilders;

namespace JalneTro.Module.BlackBoard.Migrations.EntityBuilders
{
    public class BlackBoardEntityBuilder : AuditableBaseEntityBuilder<BlackBoardEntityBuilder>
    {
        private const string _entityTableName = "JalneTroBlackBoard";
        private readonly PrimaryKey<BlackBoardEntityBuilder> _primaryKey = new("PK_JalneTroBlackBoard", x => x.BlackBoardId);
        /// <summary>
        /// Cascade: deleting a module row also deletes its board entries.
        /// </summary>
        private readonly ForeignKey<BlackBoardEntityBuilder> _moduleForeignKey = new("FK_JalneTroBlackBoard_Module", x => x.ModuleId, "Module", "ModuleId", ReferentialAction.Cascade);

        public BlackBoardEntityBuilder(MigrationBuilder migrationBuilder, IDatabase database) : base(migrationBuilder, database)
        {
            EntityTableName = _entityTableName;
            PrimaryKey = _primaryKey;
            ForeignKeys.Add(_moduleForeignKey);
        }

        protected override BlackBoardEntityBuilder BuildTable(ColumnsBuilder table)
        {
            BlackBoardId = AddAutoIncrementColumn(table, "BlackBoardId");
            ModuleId = AddIntegerColumn(table, "ModuleId", false);
            Name = AddMaxStringColumn(table, "Name", false);
            // Description is the only nullable column; ModuleId, Name and ImageID pass false, so
            // every row needs them.
            Description = AddMaxStringColumn(table, "Description", true);
            ImageID = AddIntegerColumn(table, "ImageID", false);
            // Adds the created and modified audit columns that the search indexing later reads
            // ModifiedOn and ModifiedBy from.
            AddAuditableColumns(table);
            return this;
        }

        public OperationBuilder<AddColumnOperation> BlackBoardId { get; set; }
        public OperationBuilder<AddColumnOperation> ModuleId { get; set; }
        public OperationBuilder<AddColumnOperation> Name { get; set; }
        public OperationBuilder<AddColumnOperation> Description { get; set; }
        public OperationBuilder<AddColumnOperation> ImageID { get; set; }
    }
}
