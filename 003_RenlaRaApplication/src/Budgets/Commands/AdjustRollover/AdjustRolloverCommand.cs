/*
 * Wraps a rollover correction request; handling it returns no value.
 */
using RenlaRa.Application.Budgets.DTOs;
using RenlaRa.Application.Common;

namespace RenlaRa.Application.Budgets.Commands.AdjustRollover;

public record AdjustRolloverCommand(AdjustRolloverRequest Request) : ICommand;
