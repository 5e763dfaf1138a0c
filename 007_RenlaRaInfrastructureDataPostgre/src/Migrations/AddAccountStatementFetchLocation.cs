using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace RenlaRa.Infrastructure.Data.PostgreSql.Migrations;

[DbContext(typeof(RenlaRaDbContext))]
[Migration("20260422181559_AddAccountStatementFetchLocation")]
public partial class AddAccountStatementFetchLocation : Migration
{
}
