using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using RenlaRa.Infrastructure.Data;

#nullable disable

namespace RenlaRa.Infrastructure.Data.SqlServer.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(RenlaRaDbContext))]
    [Migration("20260409155958_AddLinkedSplitIdToInvoicePayment")]
    public partial class AddLinkedSplitIdToInvoicePayment : Migration
    {
    }
}
