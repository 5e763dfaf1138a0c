using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using RenlaRa.Infrastructure.Data;

#nullable disable

namespace RenlaRa.Infrastructure.Data.Sqlite.Migrations
{
    [DbContext(typeof(RenlaRaDbContext))]
    [Migration("20260409155944_AddLinkedSplitIdToInvoicePayment")]
    /// <inheritdoc />
    public partial class AddLinkedSplitIdToInvoicePayment : Migration
    {
    }
}
