#pragma warning disable CS1591
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace RenlaRa.Infrastructure.Data.Sqlite.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(RenlaRaDbContext))]
    [Migration("20260317184154_AddPropertyValuations")]
    public partial class AddPropertyValuations : Migration
    {
    }
}
