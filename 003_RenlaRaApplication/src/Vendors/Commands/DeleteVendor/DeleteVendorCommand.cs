/*
 * Carries the vendor's raw Guid as a command to delete that vendor.
 */
using RenlaRa.Application.Common;

namespace RenlaRa.Application.Vendors.Commands.DeleteVendor;

public record DeleteVendorCommand(Guid VendorId) : ICommand;
