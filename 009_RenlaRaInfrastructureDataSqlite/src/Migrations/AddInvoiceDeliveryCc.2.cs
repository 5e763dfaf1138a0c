using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace RenlaRa.Infrastructure.Data.Sqlite.Migrations;

[DbContext(typeof(RenlaRaDbContext))]
[Migration("20260827003718_AddInvoiceDeliveryCc")]
public partial class AddInvoiceDeliveryCc : Migration
{
}
