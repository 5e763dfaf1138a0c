using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace RenlaRa.Infrastructure.Data.Sqlite.Migrations
{
    /// <summary>
    /// Adds the WalletConnections table for durable storage of third-party wallet connections.
    /// </summary>
    [DbContext(typeof(RenlaRaDbContext))]
    [Migration("20260226012501_AddWalletConnections")]
    public partial class AddWalletConnections : Migration
    {
    }
}
