using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using RenlaRa.Infrastructure.Data;

namespace RenlaRa.Infrastructure.Data.Sqlite.Migrations;

/// <summary>
/// Designer metadata for the <c>ExpandCategoryType</c> migration.
/// </summary>
[DbContext(typeof(RenlaRaDbContext))]
[Migration("20260312213112_ExpandCategoryType")]
public partial class ExpandCategoryType : Migration { }
