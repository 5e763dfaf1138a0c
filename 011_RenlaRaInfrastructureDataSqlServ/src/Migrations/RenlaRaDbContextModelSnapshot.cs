using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using RenlaRa.Infrastructure.Data.SqlServer;

#nullable disable

namespace RenlaRa.Infrastructure.Data.SqlServer.Migrations
{
    [DbContext(typeof(RenlaRaDbContext))]
    partial class RenlaRaDbContextModelSnapshot : ModelSnapshot
    {
    }
}
