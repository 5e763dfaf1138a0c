using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace RenlaRa.Infrastructure.Data.SqlServer.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(RenlaRaDbContext))]
    [Migration("20260424155143_AddChatSessionMode")]
    public partial class AddChatSessionMode : Migration
    {
    }
}
