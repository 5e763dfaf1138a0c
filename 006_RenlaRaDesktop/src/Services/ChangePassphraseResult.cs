/*
 * Outcomes of a passphrase change; Success is zero, so an unset value reads as Success.
 */
using System.Security.Cryptography;

namespace RenlaRa.Desktop.Services;

public enum ChangePassphraseResult
{
    Success,
    WrongCurrentPassphrase,
    NoPassphraseSet
}
