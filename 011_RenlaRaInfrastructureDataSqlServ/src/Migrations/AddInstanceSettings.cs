using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using RenlaRa.Application.Reporting.Dtos;
using RenlaRa.Application.Settings.Dtos;

namespace RenlaRa.Infrastructure.Data.SqlServer.Migrations;

[DbContext(typeof(RenlaRaDbContext))]
[Migration("20260603185913_AddInstanceSettings")]
public partial class AddInstanceSettings : Migration;
