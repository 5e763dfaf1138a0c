using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using RenlaRa.Infrastructure.Data.Sqlite;

#nullable disable

namespace RenlaRa.Infrastructure.Data.Sqlite.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(RenlaRaDbContext))]
    [Migration("20260602172638_AddThumbnailAndStatementContentHash")]
    public partial class AddThumbnailAndStatementContentHash : Migration
    {
    }
}
