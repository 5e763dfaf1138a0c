#nullable disable
#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using RenlaRa.Infrastructure.Data;

namespace RenlaRa.Infrastructure.Data.PostgreSql.Migrations;

/// <inheritdoc />
[DbContext(typeof(RenlaRaDbContext))]
[Migration("20260311170458_AddMarketplaceProductCosts")]
public partial class AddMarketplaceProductCosts : Migration {
}
