/*
 * Defines the premium areas table for Oqtane migrations. It has an auto-increment PremiumAreaId as
 * primary key, a required ModuleId linked to the Module table, a required Name of unbounded
 * length, and the standard audit columns.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Migrations.Operations;
using Microsoft.EntityFrameworkCore.Migrations.Operations.Builders;
using Oqtane.Databases.Interfaces;
using Oqtane.Migrations;
using Oqtane.Migrations.EntityBuilders;

namespace JalneTro.Module.PremiumArea.Migrations.EntityBuilders
{
	public class PremiumAreaEntityBuilder : AuditableBaseEntityBuilder<PremiumAreaEntityBuilder>
	{
		private const string _entityTableName = "JalneTroPremiumArea";
		private readonly PrimaryKey<PremiumAreaEntityBuilder> _primaryKey = new PrimaryKey<PremiumAreaEntityBuilder>("PK_JalneTroPremiumArea", x => x.PremiumAreaId);
		/// <summary>
		/// Cascade removes a module's premium areas when the module is deleted.
		/// </summary>
		private readonly ForeignKey<PremiumAreaEntityBuilder> _moduleForeignKey = new ForeignKey<PremiumAreaEntityBuilder>("FK_JalneTroPremiumArea_Module", x => x.ModuleId, "Module", "ModuleId", Microsoft.EntityFrameworkCore.Migrations.ReferentialAction.Cascade);

		public PremiumAreaEntityBuilder(MigrationBuilder migrationBuilder, IDatabase database) : base(migrationBuilder, database)
		{
			EntityTableName = _entityTableName;
			PrimaryKey = _primaryKey;
			ForeignKeys.Add(_moduleForeignKey);
		}

		protected override PremiumAreaEntityBuilder BuildTable(ColumnsBuilder table)
		{
			PremiumAreaId = AddAutoIncrementColumn(table,"PremiumAreaId");
			ModuleId = AddIntegerColumn(table,"ModuleId", false);
			// Name is required, and it is the only field import copies from each exported record.
			Name = AddMaxStringColumn(table,"Name", false, true);
			AddAuditableColumns(table);
			return this;
		}

		public OperationBuilder<AddColumnOperation> PremiumAreaId { get; set; }
		public OperationBuilder<AddColumnOperation> ModuleId { get; set; }
		public OperationBuilder<AddColumnOperation> Name { get; set; }
	}
}
