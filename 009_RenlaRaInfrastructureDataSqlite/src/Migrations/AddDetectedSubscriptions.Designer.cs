using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace RenlaRa.Infrastructure.Data.Sqlite.Migrations;

[DbContext(typeof(RenlaRaDbContext))]
[Migration("20260228200244_AddDetectedSubscriptions")]
public partial class AddDetectedSubscriptions : Migration
{
}
