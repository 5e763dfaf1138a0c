/*
 * Fakes repository interfaces with DispatchProxy: every call on the proxy lands in Invoke, which
 * dispatches on the method name alone. A function registered for that name in Answers wins first.
 * Otherwise Add/Update, Delete, GetById* and GetAll/GetHierarchy work on a dictionary keyed by
 * each entity's Id, and any other name fails the call. Wrap then shapes the result to the method's
 * declared return type. CountingUnitOfWork pairs with it as a unit of work that does nothing
 * except count saves.
 */
using System.Collections;
using System.Reflection;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Common;

namespace RenlaRa.Tests.Application.Business;

/// <summary>
/// In-memory stand-in for repository interfaces whose only implementation in the first commit is
/// a null object: keeps aggregates by Id for Add/Update/Delete and the GetById/GetAll family;
/// any other member answers from <see cref="Answers"/> or fails the test.
/// </summary>
public class InMemoryStore : DispatchProxy
{
    /// <summary>
    /// Keyed by the value of each entity's Id property, so Id types need value equality for lookups
    /// to hit.
    /// </summary>
    private readonly Dictionary<object, object> _items = new();

    /// <summary>
    /// Keyed by method name only, so one entry covers every overload of that name and overrides the
    /// built-in handling.
    /// </summary>
    public Dictionary<string, Func<object?[], object?>> Answers { get; } = new();

    public static (T Repository, InMemoryStore Store) Create<T>() where T : class
    {
        // DispatchProxy.Create builds a proxy type that derives from InMemoryStore and implements
        // T, so the same object is returned both as T and as its store.
        var proxy = Create<T, InMemoryStore>();
        return (proxy, (InMemoryStore)(object)proxy);
    }

    protected override object? Invoke(MethodInfo? method, object?[]? args)
    {
        var name = method!.Name;
        args ??= [];
        object? result;

        if (Answers.TryGetValue(name, out var answer))
            result = answer(args);
        else if (name is "AddAsync" or "UpdateAsync")
            result = _items[IdOf(args[0]!)] = args[0]!;
        else if (name == "DeleteAsync")
            result = _items.Remove(IdOf(args[0]!));
        else if (name.StartsWith("GetById", StringComparison.Ordinal))
            result = _items.GetValueOrDefault(args[0]!);
        else if (name is "GetAllAsync" or "GetHierarchyAsync")
            result = _items.Values;
        else
            throw new NotSupportedException($"{method.DeclaringType!.Name}.{name} is not faked.");

        return Wrap(method.ReturnType, result);
    }

    private static object IdOf(object entity) => entity.GetType().GetProperty("Id")!.GetValue(entity)!;

    private static object? Wrap(Type returnType, object? value)
    {
        if (returnType == typeof(Task))
            return Task.CompletedTask;
        if (!returnType.IsGenericType || returnType.GetGenericTypeDefinition() != typeof(Task<>))
            return value;

        var resultType = returnType.GetGenericArguments()[0];
        // For a generic enumerable result such as IReadOnlyList<Category>, the items are copied
        // into a List<Category>, keeping only those of that type; a string result is left alone.
        if (value is IEnumerable items && resultType != typeof(string) && resultType.IsGenericType)
        {
            var element = resultType.GetGenericArguments()[0];
            var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(element))!;
            foreach (var item in items.Cast<object>().Where(element.IsInstanceOfType))
                list.Add(item);
            value = list;
        }
        // Task.FromResult is made generic over the declared result type by reflection, so value
        // must be assignable to that type.
        return typeof(Task).GetMethod(nameof(Task.FromResult))!.MakeGenericMethod(resultType).Invoke(null, [value]);
    }
}

/// <summary>
/// Unit of work for the in-memory stores: nothing to flush, it only counts saves.
/// </summary>
public sealed class CountingUnitOfWork : IUnitOfWork
{
    public int Saves { get; private set; }

    /// <summary>
    /// Returns the running save count, for example 1 after the first save, not a row count.
    /// </summary>
    public Task<int> SaveChangesAsync(CancellationToken cancellationToken = default) => Task.FromResult(++Saves);
    public IEnumerable<IDomainEvent> GetPendingDomainEvents() => [];
    public Task BeginTransactionAsync(CancellationToken cancellationToken = default) => Task.CompletedTask;
    public Task CommitTransactionAsync(CancellationToken cancellationToken = default) => Task.CompletedTask;
    public Task RollbackTransactionAsync(CancellationToken cancellationToken = default) => Task.CompletedTask;
    /// <summary>
    /// Runs the work directly; there is no transaction to begin or roll back.
    /// </summary>
    public Task ExecuteInTransactionAsync(Func<CancellationToken, Task> work, CancellationToken cancellationToken = default) => work(cancellationToken);
    public void ClearChangeTracker() { }
    public void Dispose() { }
}
