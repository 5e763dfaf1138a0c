/*
 * Carries the vendor's raw Guid as a command to reactivate that vendor.
 */
using RenlaRa.Application.Common;

namespace RenlaRa.Application.Vendors.Commands.ReactivateVendor;

public record ReactivateVendorCommand(Guid VendorId) : ICommand;
