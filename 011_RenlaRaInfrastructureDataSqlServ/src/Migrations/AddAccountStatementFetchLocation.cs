using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Infrastructure;
using RenlaRa.Infrastructure.Data;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace RenlaRa.Infrastructure.Data.SqlServer.Migrations
{
    [DbContext(typeof(RenlaRaDbContext))]
    [Migration("20260422181541_AddAccountStatementFetchLocation")]
    /// <inheritdoc />
    public partial class AddAccountStatementFetchLocation : Migration
    {
    }
}
