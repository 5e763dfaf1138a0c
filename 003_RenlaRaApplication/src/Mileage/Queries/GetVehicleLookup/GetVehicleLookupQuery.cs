/*
 * Parameterless request for the active vehicles in short lookup form.
 */
using MediatR;
using RenlaRa.Application.Mileage.DTOs;

namespace RenlaRa.Application.Mileage.Queries.GetVehicleLookup;

public record GetVehicleLookupQuery : IRequest<IReadOnlyList<VehicleLookupDto>>;
