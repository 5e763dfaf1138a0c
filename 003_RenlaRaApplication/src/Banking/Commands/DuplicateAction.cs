namespace RenlaRa.Application.Banking.Commands;

/// <summary>
/// What action to take when a NSI match is detected
/// </summary>
public enum DuplicateAction
{
    /// <summary>Add 2 new incoming portions, link them to the existing OUT as children</summary>
    Link,
    /// <summary>Persist as a fully independent transaction with no link</summary>
    KeepBoth
}
