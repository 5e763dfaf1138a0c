#nullable disable

using Microsoft.EntityFrameworkCore.Migrations;

namespace RenlaRa.Infrastructure.Data.SqlServer.Migrations
{
    /// <inheritdoc />
    public partial class AddThumbnailAndStatementContentHash : Migration
    {
    }
}
