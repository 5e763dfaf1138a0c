using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using RenlaRa.Infrastructure.Data;

#nullable disable

namespace RenlaRa.Infrastructure.Data.SqlServer.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(RenlaRaDbContext))]
    [Migration("20260312213132_ExpandCategoryType")]
    public partial class ExpandCategoryType : Migration
    {
    }
}
