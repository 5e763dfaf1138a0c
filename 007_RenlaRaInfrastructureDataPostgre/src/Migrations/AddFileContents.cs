using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace RenlaRa.Infrastructure.Data.PostgreSql.Migrations;

/// <inheritdoc />
[DbContext(typeof(RenlaRaDbContext))]
[Migration("20260602003452_AddFileContents")]
public partial class AddFileContents : Migration
{
}
