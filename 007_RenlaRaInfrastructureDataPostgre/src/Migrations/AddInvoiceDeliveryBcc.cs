using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace RenlaRa.Infrastructure.Data.PostgreSql.Migrations;

[Microsoft.EntityFrameworkCore.Infrastructure.DbContext(typeof(RenlaRaDbContext))]
[Microsoft.EntityFrameworkCore.Migrations.Migration("20260827023854_AddInvoiceDeliveryBcc")]
public partial class AddInvoiceDeliveryBcc : Migration
{
}
