namespace RenlaRa.Application.Reports.Services;
