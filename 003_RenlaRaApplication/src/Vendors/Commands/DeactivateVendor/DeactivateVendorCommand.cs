/*
 * Carries the vendor's raw Guid as a command to deactivate that vendor.
 */
using RenlaRa.Application.Common;

namespace RenlaRa.Application.Vendors.Commands.DeactivateVendor;

public record DeactivateVendorCommand(Guid VendorId) : ICommand;
