using MediatR;

namespace RenlaRa.Application.Common;

/// <summary>
/// A read-only request that returns <typeparamref name="TResponse"/>.
/// </summary>
public interface IQuery<TResponse> : IRequest<TResponse>
{
}
