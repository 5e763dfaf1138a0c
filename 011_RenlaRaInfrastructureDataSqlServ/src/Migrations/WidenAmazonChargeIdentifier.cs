#nullable disable

namespace RenlaRa.Infrastructure.Data.SqlServer.Migrations
{
    using Microsoft.EntityFrameworkCore.Migrations;

    /// <inheritdoc />
    public partial class WidenAmazonChargeIdentifier : Migration
    {
    }
}
