/*
 * Wraps a whole UpdateVendorRequest as the payload of a vendor update command.
 */
using RenlaRa.Application.Common;
using RenlaRa.Application.Vendors.DTOs;

namespace RenlaRa.Application.Vendors.Commands.UpdateVendor;

public record UpdateVendorCommand(UpdateVendorRequest Request) : ICommand;
