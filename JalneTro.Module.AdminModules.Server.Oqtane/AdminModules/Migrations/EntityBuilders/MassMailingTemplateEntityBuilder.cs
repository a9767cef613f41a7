/*
 * Defines the JalneTroAdminModules table, which stores mass-mailing templates. Each row has an
 * identity key, the id of the module that owns it, a template name and its content, plus the audit
 * columns. The constructor sets the table name, the primary key and the module foreign key.
 * Create, from the base builder, then calls BuildTable, which fills the column properties that the
 * key lambdas read.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Migrations.Operations.Builders;
using Oqtane.Databases.Interfaces;
using Oqtane.Migrations;
using Oqtane.Migrations.EntityBuilders;

namespace JalneTro.Module.AdminModules.Migrations.EntityBuilders
{
    public class MassMailingTemplateEntityBuilder : AuditableBaseEntityBuilder<MassMailingTemplateEntityBuilder>
    {
        private const string _entityTableName = "JalneTroAdminModules";
        private readonly PrimaryKey<MassMailingTemplateEntityBuilder> _primaryKey = new("PK_JalneTroAdminModules", x => x.AdminModulesId);

        
        /// <summary>
        /// Cascade delete means that removing a Module row also removes every template row that
        /// points at it.
        /// </summary>
        private readonly ForeignKey<MassMailingTemplateEntityBuilder> _moduleForeignKey = new(
            name: "FK_JalneTroAdminModules_Module",
            column: x => x.ModuleId,
            principalTable: "Module",
            principalColumn: "ModuleId",
            onDelete: ReferentialAction.Cascade);

        public MassMailingTemplateEntityBuilder(MigrationBuilder migrationBuilder, IDatabase database) : base(migrationBuilder, database)
        {
            EntityTableName = _entityTableName;
            PrimaryKey = _primaryKey;
            ForeignKeys.Add(_moduleForeignKey);
        }

        protected override MassMailingTemplateEntityBuilder BuildTable(ColumnsBuilder table)
        {
            AdminModulesId = AddAutoIncrementColumn(table, "AdminModulesId");
            // Not nullable, so each template must belong to a module. This is the column that the
            // cascade key ties to Module.ModuleId.
            ModuleId = AddIntegerColumn(table, "ModuleId", false);
            Name = AddMaxStringColumn(table, "Name", false, true);
            Content = AddMaxStringColumn(table, "Content", false, true);

            AddAuditableColumns(table);

            return this;
        }

        /// <summary>
        /// These are set by BuildTable. The primary and foreign key lambdas above read them, so
        /// they stay null until BuildTable has run.
        /// </summary>
        public OperationBuilder<AddColumnOperation> AdminModulesId { get; set; }
        public OperationBuilder<AddColumnOperation> ModuleId { get; set; }
        public OperationBuilder<AddColumnOperation> Name { get; set; }
        public OperationBuilder<AddColumnOperation> Content { get; set; }
    }
}
