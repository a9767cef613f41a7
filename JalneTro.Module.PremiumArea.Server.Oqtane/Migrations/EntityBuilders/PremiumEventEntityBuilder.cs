/*
 * Defines the premium events table for Oqtane migrations. It has an auto-increment Id as primary
 * key, a required UserId, a required integer DeltaDays, a Source of up to 50 characters, a
 * ReferenceId of unbounded length, and the standard audit columns.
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
	public class PremiumEventEntityBuilder : AuditableBaseEntityBuilder<PremiumEventEntityBuilder>
	{
		private const string _entityTableName = "JalneTroPremiumEvents";
		/// <summary>
		/// Unlike the area and application builders, this one registers no foreign key, so deleting
		/// a user or module does not remove these rows through the database. The table also has no
		/// ModuleId column.
		/// </summary>
		private readonly PrimaryKey<PremiumEventEntityBuilder> _primaryKey = new("PK_JalneTroPremiumEvents", x => x.Id);

		public PremiumEventEntityBuilder(MigrationBuilder migrationBuilder, IDatabase database) : base(migrationBuilder, database)
		{
			EntityTableName = _entityTableName;
			PrimaryKey = _primaryKey;
		}

		protected override PremiumEventEntityBuilder BuildTable(ColumnsBuilder table)
		{
			Id = AddAutoIncrementColumn(table,"Id");
			UserId = AddIntegerColumn(table,"UserId", false);
			DeltaDays = AddIntegerColumn(table,"DeltaDays", false);
			Source = AddStringColumn(table,"Source", 50, false, true);
			ReferenceId = AddMaxStringColumn(table,"ReferenceId", false, true);
			AddAuditableColumns(table);
			return this;
		}

		public OperationBuilder<AddColumnOperation> Id { get; set; }
		public OperationBuilder<AddColumnOperation> UserId { get; set; }
		public OperationBuilder<AddColumnOperation> DeltaDays { get; set; }
		public OperationBuilder<AddColumnOperation> Source { get; set; }
		public OperationBuilder<AddColumnOperation> ReferenceId { get; set; }
	}
}
