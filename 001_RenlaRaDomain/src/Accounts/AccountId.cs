using System;
using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Accounts;

/// <summary>
/// Strongly-typed identifier for the Account aggregate.
/// Using Guid as underlying type for distributed uniqueness.
/// </summary>
public record AccountId : GuidStronglyTypedId
{
    public AccountId(Guid value) : base(value)
    {
    }
    
    /// <summary>
    /// Each call yields a fresh random Guid; use From to rebuild an identifier that already exists.
    /// </summary>
    public static AccountId New() => new(Guid.NewGuid());
    
    /// <summary>
    /// Wraps Guid.Empty, so it can mark an unset identifier without allocating a real one.
    /// </summary>
    public static AccountId Empty => new(Guid.Empty);
    
    /// <summary>
    /// Wraps the given Guid unchanged, including Guid.Empty.
    /// </summary>
    public static AccountId From(Guid value) => new(value);
}

/// <summary>
/// Strongly-typed identifier for Account Groups.
/// </summary>
public record AccountGroupId : GuidStronglyTypedId
{
    public AccountGroupId(Guid value) : base(value)
    {
    }
    
    public static AccountGroupId New() => new(Guid.NewGuid());
    
    public static AccountGroupId Empty => new(Guid.Empty);
    
    public static AccountGroupId From(Guid value) => new(value);
}

/// <summary>
/// Strongly-typed identifier for Businesses.
/// </summary>
public record BusinessId : GuidStronglyTypedId
{
    public BusinessId(Guid value) : base(value)
    {
    }
    
    /// <summary>
    /// Fixed GUID for the default business.
    /// </summary>
    public static readonly Guid DefaultBusinessGuid = Guid.Parse("00000001-0001-0001-0001-000000000001");
    
    public static BusinessId New() => new(Guid.NewGuid());
    
    /// <summary>
    /// The default business used for single-business workflows.
    /// </summary>
    public static BusinessId Default => new(DefaultBusinessGuid);
    
    public static BusinessId Empty => new(Guid.Empty);
    
    public static BusinessId From(Guid value) => new(value);
}

/// <summary>
/// Strongly-typed identifier for Bank Connections.
/// </summary>
public record BankConnectionId : GuidStronglyTypedId
{
    public BankConnectionId(Guid value) : base(value)
    {
    }
    
    public static BankConnectionId New() => new(Guid.NewGuid());
    
    public static BankConnectionId Empty => new(Guid.Empty);
    
    public static BankConnectionId From(Guid value) => new(value);
}
