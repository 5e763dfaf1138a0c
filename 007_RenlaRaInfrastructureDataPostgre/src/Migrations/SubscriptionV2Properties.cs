using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace RenlaRa.Infrastructure.Data.PostgreSql.Migrations
{
    /// <inheritdoc />
    public partial class SubscriptionV2Properties : Migration
    {
    }
}
