/*
 * Describes the JalneTroHallOfFame table for Oqtane migrations. Its primary key is HallOfFameId,
 * and its foreign key to Module is set to cascade. The constructor hands the table name and keys
 * to the base builder, which uses them when the table is created. BuildTable adds only
 * HallOfFameId, ModuleId, Name and the audit columns. The other column properties are not set in
 * BuildTable.
 */
using Oqtane.Databases.Interfaces;
using Oqtane.Migrations;
using Oqtane.Migrations.EntityBuilders;
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Migrations.Operations.Builders;

namespace JalneTro.Module.HallOfFame.Migrations.EntityBuilders
{
    public class HallOfFameEntityBuilder : AuditableBaseEntityBuilder<HallOfFameEntityBuilder>
    {
        private const string _entityTableName = "JalneTroHallOfFame";
        private readonly PrimaryKey<HallOfFameEntityBuilder> _primaryKey = new("PK_JalneTroHallOfFame", x => x.HallOfFameId);
        /// <summary>
        /// With cascade, deleting a module row deletes all of its hall-of-fame rows.
        /// </summary>
        private readonly ForeignKey<HallOfFameEntityBuilder> _moduleForeignKey = new("FK_JalneTroHallOfFame_Module", x => x.ModuleId, "Module", "ModuleId", ReferentialAction.Cascade);

        public HallOfFameEntityBuilder(MigrationBuilder migrationBuilder, IDatabase database) : base(migrationBuilder, database)
        {
            // These must be set in the constructor so the base builder has the name and keys
            // before any table operation runs.
            EntityTableName = _entityTableName;
            PrimaryKey = _primaryKey;
            ForeignKeys.Add(_moduleForeignKey);
        }

        protected override HallOfFameEntityBuilder BuildTable(ColumnsBuilder table)
        {
            // This is the identity column the primary key refers to.
            HallOfFameId = AddAutoIncrementColumn(table, "HallOfFameId");
            // The false argument makes the column non-nullable, so every entry must belong to a
            // module.
            ModuleId = AddIntegerColumn(table, "ModuleId", false);
            Name = AddMaxStringColumn(table, "Name", false);
            // The base builder adds the shared audit columns here.
            AddAuditableColumns(table);
            // BuildTable returns the builder itself so the base class can chain further calls on
            // the same instance.
            return this;
        }

        public OperationBuilder<AddColumnOperation> HallOfFameId { get; set; }
        public OperationBuilder<AddColumnOperation> ModuleId { get; set; }
        public OperationBuilder<AddColumnOperation> Name { get; set; }
        public OperationBuilder<AddColumnOperation> Year { get; set; }
        public OperationBuilder<AddColumnOperation> Description { get; set; }
        public OperationBuilder<AddColumnOperation> Image { get; set; }
        public OperationBuilder<AddColumnOperation> Link { get; set; }
        public OperationBuilder<AddColumnOperation> Status { get; set; }
        public OperationBuilder<AddColumnOperation> UserId { get; set; }
    }
}
