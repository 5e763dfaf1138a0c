using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.AI;

/// <summary>
/// Strongly-typed identifier for AISettings entity.
/// </summary>
public record AISettingsId : GuidStronglyTypedId
{
    /// <summary>
    /// The single global AI settings ID.
    /// </summary>
    public static readonly AISettingsId Default = new(Guid.Parse("00000000-0000-0000-0000-000000000001"));

    /// <summary>
    /// Initializes a new instance of the <see cref="AISettingsId"/> class.
    /// </summary>
    public AISettingsId(Guid value) : base(value) { }

    /// <summary>
    /// Creates a new unique AISettingsId.
    /// </summary>
    public static AISettingsId New() => new(Guid.NewGuid());

    /// <summary>
    /// Represents an empty/invalid AISettingsId.
    /// </summary>
    public static AISettingsId Empty => new(Guid.Empty);

    /// <summary>
    /// Creates an AISettingsId from an existing GUID value.
    /// </summary>
    public static AISettingsId From(Guid value) => new(value);
}
