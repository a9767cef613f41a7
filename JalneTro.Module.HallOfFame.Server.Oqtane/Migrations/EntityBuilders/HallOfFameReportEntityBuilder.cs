/*
 * Describes the JalneTroHallOfFameReport table, which holds reports filed against hall-of-fame
 * entries. It has an auto-increment key, a HallOfFameId link, a non-null Reason and the audit
 * columns. Its foreign key references JalneTroHallOfFame, so that table must exist before this one
 * is created.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Migrations.Operations.Builders;
using Oqtane.Databases.Interfaces;
using Oqtane.Migrations;
using Oqtane.Migrations.EntityBuilders;
using System.Linq.Expressions;

namespace JalneTro.Module.HallOfFame.Migrations.EntityBuilders
{
    public class HallOfFameReportEntityBuilder : AuditableBaseEntityBuilder<HallOfFameReportEntityBuilder>
    {
        private const string _entityTableName = "JalneTroHallOfFameReport";
        private readonly PrimaryKey<HallOfFameReportEntityBuilder> _primaryKey = new("PK_JalneTroHallOfFameReport", x => x.HallOfFameReportId);
        /// <summary>
        /// With cascade, deleting an entry removes its reports. Because entries also cascade from
        /// Module, deleting a module clears both tables.
        /// </summary>
        private readonly ForeignKey<HallOfFameReportEntityBuilder> _hallOfFameForeignKey = new("FK_JalneTroHallOfFameReport_HallOfFame", x => x.HallOfFameId, "JalneTroHallOfFame", "HallOfFameId", ReferentialAction.Cascade);

        public HallOfFameReportEntityBuilder(MigrationBuilder migrationBuilder, IDatabase database) : base(migrationBuilder, database)
        {
            EntityTableName = _entityTableName;
            PrimaryKey = _primaryKey;
            ForeignKeys.Add(_hallOfFameForeignKey);
        }

        protected override HallOfFameReportEntityBuilder BuildTable(ColumnsBuilder table)
        {
            HallOfFameReportId = AddAutoIncrementColumn(table, "HallOfFameReportId");
            // This column is non-nullable, so every report must point at an entry.
            HallOfFameId = AddIntegerColumn(table, "HallOfFameId", false);
            // Reason cannot be null in the database, so a report stored without a reason is
            // rejected at insert.
            Reason = AddMaxStringColumn(table, "Reason", false);
            AddAuditableColumns(table);
            return this;
        }

        public OperationBuilder<AddColumnOperation> HallOfFameReportId { get; set; }
        public OperationBuilder<AddColumnOperation> HallOfFameId { get; set; }
        public OperationBuilder<AddColumnOperation> Reason { get; set; }
    }
}
