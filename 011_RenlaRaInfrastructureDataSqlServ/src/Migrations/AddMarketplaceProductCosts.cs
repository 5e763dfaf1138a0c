using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace RenlaRa.Infrastructure.Data.SqlServer.Migrations
{
    /// <inheritdoc />
    public partial class AddMarketplaceProductCosts : Migration
    {
    }
}
