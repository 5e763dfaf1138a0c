using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace RenlaRa.Infrastructure.Data.Sqlite.Migrations;

[DbContext(typeof(RenlaRaDbContext))]
[Migration("20260217165237_AddOperationType")]
public partial class AddOperationType : Migration
{
}
