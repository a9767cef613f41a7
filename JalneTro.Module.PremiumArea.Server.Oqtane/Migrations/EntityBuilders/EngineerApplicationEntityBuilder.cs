/*
 * Describes the engineer applications table for Oqtane migrations: its columns, a primary key on
 * ApplicationId, and a foreign key from ModuleId to the Module table. BuildTable defines the
 * columns when a migration creates the table. The builder can also be instantiated just to alter
 * the existing table, as AddTitleAndDescription does.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Migrations.Operations;
using Microsoft.EntityFrameworkCore.Migrations.Operations.Builders;
using Oqtane.Databases.Interfaces;
using Oqtane.Migrations;
using Oqtane.Migrations.EntityBuilders;

namespace JalneTro.Module.PremiumArea.Migrations.EntityBuilders
{
    public class EngineerApplicationEntityBuilder : AuditableBaseEntityBuilder<EngineerApplicationEntityBuilder>
    {
        private const string _entityTableName = "JalneTroEngineerApplications";
        /// <summary>
        /// The key selectors point at properties that BuildTable assigns.
        /// </summary>
        private readonly PrimaryKey<EngineerApplicationEntityBuilder> _primaryKey = new("PK_" + _entityTableName, x => x.ApplicationId);
        /// <summary>
        /// With cascade, deleting a module deletes its applications.
        /// </summary>
        private readonly ForeignKey<EngineerApplicationEntityBuilder> _moduleForeignKey = new("FK_" + _entityTableName + "_Module", x => x.ModuleId, "Module", "ModuleId", ReferentialAction.Cascade);

        public EngineerApplicationEntityBuilder(MigrationBuilder migrationBuilder, IDatabase database) : base(migrationBuilder, database)
        {
            EntityTableName = _entityTableName;
            PrimaryKey = _primaryKey;
            ForeignKeys.Add(_moduleForeignKey);
        }

        /// <summary>
        /// The table as AddPremiumTables first made it; later migrations drop the reporting columns
        /// and add Title and ShortDescription, so fresh installs and upgrades end up the same.
        /// </summary>
        protected override EngineerApplicationEntityBuilder BuildTable(ColumnsBuilder table)
        {
            // Auto-increment identity column, the target of the primary key.
            ApplicationId = AddAutoIncrementColumn(table, "ApplicationId");
            UserId = AddIntegerColumn(table, "UserId", false);
            ModuleId = AddIntegerColumn(table, "ModuleId", false);
            // FileId is nullable, so an application row can exist without a file id.
            FileId = AddIntegerColumn(table, "FileId", true);
            // Title and ShortDescription are added by the AddTitleAndDescription migration.
            PdfFileName = AddStringColumn(table, "PdfFileName", 256, false, true);
            // Status is capped at 50 characters and is not nullable.
            Status = AddStringColumn(table, "Status", 50, false, true);
            // AdminReviewedBy and AdminReviewedAt are nullable, while AdminNote below is not.
            AdminReviewedBy = AddIntegerColumn(table, "AdminReviewedBy", true);
            AdminReviewedAt = AddDateTimeColumn(table, "AdminReviewedAt", true);
            AdminNote = AddMaxStringColumn(table, "AdminNote", false, true);
            SubmittedOn = AddDateTimeColumn(table, "SubmittedOn", true);
            ApprovedOn = AddDateTimeColumn(table, "ApprovedOn", true);
            // IsReported and ReportCount are non-nullable, unlike ReportReason.
            IsReported = AddBooleanColumn(table, "IsReported", false);
            ReportReason = AddMaxStringColumn(table, "ReportReason", true, true);
            ReportCount = AddIntegerColumn(table, "ReportCount", false);

            // Adds the shared audit columns CreatedBy, CreatedOn, ModifiedBy and ModifiedOn.
            AddAuditableColumns(table);
            return this;
        }

        /// <summary>
        /// Each property holds the operation for its column once BuildTable runs; the key selectors
        /// above use ApplicationId and ModuleId.
        /// </summary>
        public OperationBuilder<AddColumnOperation> ApplicationId { get; set; }

        public OperationBuilder<AddColumnOperation> UserId { get; set; }

        public OperationBuilder<AddColumnOperation> ModuleId { get; set; }

        public OperationBuilder<AddColumnOperation> FileId { get; set; }

        /// <summary>
        /// Left null by BuildTable, as is ShortDescription.
        /// </summary>
        public OperationBuilder<AddColumnOperation> Title { get; set; }

        public OperationBuilder<AddColumnOperation> ShortDescription { get; set; }

        public OperationBuilder<AddColumnOperation> PdfFileName { get; set; }

        public OperationBuilder<AddColumnOperation> Status { get; set; }

        public OperationBuilder<AddColumnOperation> AdminReviewedBy { get; set; }

        public OperationBuilder<AddColumnOperation> AdminReviewedAt { get; set; }

        public OperationBuilder<AddColumnOperation> AdminNote { get; set; }

        public OperationBuilder<AddColumnOperation> SubmittedOn { get; set; }

        public OperationBuilder<AddColumnOperation> ApprovedOn { get; set; }

        public OperationBuilder<AddColumnOperation> IsReported { get; set; }

        public OperationBuilder<AddColumnOperation> ReportReason { get; set; }

        public OperationBuilder<AddColumnOperation> ReportCount { get; set; }
    }
}
