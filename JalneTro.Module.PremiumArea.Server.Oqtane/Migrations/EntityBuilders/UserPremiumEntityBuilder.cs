/*
 * Defines the user premium table for Oqtane migrations. It has an auto-increment Id primary key, a
 * required UserId, a nullable PremiumUntil date, a Source of up to 50 characters, and the standard
 * audit columns.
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
	public class UserPremiumEntityBuilder : AuditableBaseEntityBuilder<UserPremiumEntityBuilder>
	{
		private const string _entityTableName = "JalneTroUserPremium";
		/// <summary>
		/// No foreign key is declared, so the database does not check UserId against any other
		/// table.
		/// </summary>
		private readonly PrimaryKey<UserPremiumEntityBuilder> _primaryKey = new("PK_JalneTroUserPremium", x => x.Id);

		public UserPremiumEntityBuilder(MigrationBuilder migrationBuilder, IDatabase database) : base(migrationBuilder, database)
		{
			EntityTableName = _entityTableName;
			PrimaryKey = _primaryKey;
		}

		protected override UserPremiumEntityBuilder BuildTable(ColumnsBuilder table)
		{
			Id = AddAutoIncrementColumn(table,"Id");
			UserId = AddIntegerColumn(table,"UserId", false);
			// Nullable, so a row can exist without an end date.
			PremiumUntil = AddDateTimeColumn(table,"PremiumUntil", true);
			Source = AddStringColumn(table,"Source", 50, false, true);
			AddAuditableColumns(table);
			return this;
		}

		public OperationBuilder<AddColumnOperation> Id { get; set; }
		public OperationBuilder<AddColumnOperation> UserId { get; set; }
		public OperationBuilder<AddColumnOperation> PremiumUntil { get; set; }
		public OperationBuilder<AddColumnOperation> Source { get; set; }
	}
}
