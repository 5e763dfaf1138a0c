using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore;
using RenlaRa.Infrastructure.Data.PostgreSql;
namespace RenlaRa.Infrastructure.Data.PostgreSql.Migrations
{
  [DbContext(typeof(RenlaRaDbContext))]
  [Migration("20260409160010_AddLinkedSplitIdToInvoicePayment")]
  public partial class AddLinkedSplitIdToInvoicePayment : Migration
  {
  }
}
