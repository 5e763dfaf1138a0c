#nullable disable
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using RenlaRa.Infrastructure.Data.SqlServer;

namespace RenlaRa.Infrastructure.Data.SqlServer.Migrations;

[DbContext(typeof(RenlaRaDbContext))]
[Migration("20260318191812_AddStatementFetchProfiles")]
public partial class AddStatementFetchProfiles : Migration
{
}
