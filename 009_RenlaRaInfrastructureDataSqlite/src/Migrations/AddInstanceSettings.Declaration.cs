#nullable disable

using Microsoft.EntityFrameworkCore.Migrations;

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace RenlaRa.Infrastructure.Data.Sqlite.Migrations
{
    /// <inheritdoc />
    public partial class AddInstanceSettings : Migration
    {
    }
}
