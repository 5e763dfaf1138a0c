using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using RenlaRa.Infrastructure.Data.PostgreSql;

#nullable disable

namespace RenlaRa.Infrastructure.Data.PostgreSql.Migrations
{
    [DbContext(typeof(RenlaRaDbContext))]
    [Migration("20260302012014_AddInvoiceActivitiesTable")]
    partial class AddInvoiceActivitiesTable
    {
    }
}
