using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using RenlaRa.Infrastructure.Data.PostgreSql;

#nullable disable

namespace RenlaRa.Infrastructure.Data.PostgreSql.Migrations;

[DbContext(typeof(RenlaRaDbContext))]
[Migration("20260309200805_AddMarketplace")]
public partial class AddMarketplace : Migration
{
}
