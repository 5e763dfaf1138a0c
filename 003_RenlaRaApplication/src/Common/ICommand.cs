using MediatR;

namespace RenlaRa.Application.Common;

/// <summary>
/// A command with no result; handled by a plain <see cref="IRequestHandler{TRequest}"/>.
/// </summary>
public interface ICommand : IRequest
{
}

/// <summary>
/// A command that returns <typeparamref name="TResponse"/>.
/// </summary>
public interface ICommand<TResponse> : IRequest<TResponse>
{
}
