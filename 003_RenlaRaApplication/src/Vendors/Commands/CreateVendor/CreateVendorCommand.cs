/*
 * Command carrying a vendor creation request; its result is the new vendor's Guid.
 */
using RenlaRa.Application.Common;
using RenlaRa.Application.Vendors.DTOs;

namespace RenlaRa.Application.Vendors.Commands.CreateVendor;

public record CreateVendorCommand(CreateVendorRequest Request) : ICommand<Guid>;
