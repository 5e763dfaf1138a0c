// Stand-in for the CountlySDK package, written from RenlaRa's callers; it sends nothing.

namespace CountlySDK.CountlyCommon;

/// <summary>Consent and session state shared by the SDK entry point.</summary>
public abstract class CountlyBase
{
    /// <summary>The features a user can consent to.</summary>
    public enum ConsentFeatures
    {
        Sessions,
        Events,
        Location,
        Crashes,
        Users,
        Views,
        Push,
        StarRating,
        Feedback,
        RemoteConfig
    }

    private readonly Dictionary<ConsentFeatures, bool> _consents = new();
    private readonly object _gate = new();

    /// <summary>True once Init has accepted a configuration.</summary>
    public bool IsInitialized { get; protected set; }

    /// <summary>True while a session begun with SessionBegin has not ended.</summary>
    public bool IsSessionActive { get; protected set; }

    /// <summary>When true, features count only once SetConsent has granted them.</summary>
    protected bool ConsentRequired { get; set; }

    /// <summary>Grants or withdraws consent per feature; features not named keep their state.</summary>
    public Task SetConsent(Dictionary<ConsentFeatures, bool> consentChanges)
    {
        ArgumentNullException.ThrowIfNull(consentChanges);
        lock (_gate)
        {
            foreach (var (feature, granted) in consentChanges)
                _consents[feature] = granted;
        }
        // Withdrawing session consent ends a running session.
        if (!IsConsentGiven(ConsentFeatures.Sessions))
            IsSessionActive = false;
        return Task.CompletedTask;
    }

    /// <summary>A feature counts when consent is not required or has been granted.</summary>
    protected bool IsConsentGiven(ConsentFeatures feature)
    {
        if (!ConsentRequired) return true;
        lock (_gate)
        {
            return _consents.TryGetValue(feature, out var granted) && granted;
        }
    }
}
