using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Services;

/// <summary>
/// Strongly typed identifier for Service
/// </summary>
public record ServiceId : GuidStronglyTypedId
{
    /// <summary>
    /// Wraps a Guid value as a typed identifier for Service.
    /// </summary>
    public ServiceId(Guid value) : base(value) { }
    public static ServiceId New() => new(Guid.NewGuid());
    /// <summary>
    /// Returns a new instance each call wrapping Guid.Empty.
    /// </summary>
    public static ServiceId Empty => new(Guid.Empty);
}
