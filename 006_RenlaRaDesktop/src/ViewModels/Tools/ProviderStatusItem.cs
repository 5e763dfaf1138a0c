using CommunityToolkit.Mvvm.ComponentModel;

namespace RenlaRa.Desktop.ViewModels.Tools
{
    public partial class ProviderStatusItem : ObservableObject
    {
        /// <summary>
        /// Class holds one AI provider's live row; the ObservableProperty fields generate notifying
        /// properties, so each assignment below raises a change event a bound view reacts to.
        /// </summary>
        public string ProviderName { get; }

        /// <summary>
        /// Starts as "Waiting", the same text Reset restores, so a fresh item and a reset one look
        /// identical.
        /// </summary>
        [ObservableProperty] private string _status = "Waiting";
        [ObservableProperty] private string? _lastCategoryPath;
        [ObservableProperty] private decimal _lastConfidence;
        [ObservableProperty] private string? _lastReasoning;
        [ObservableProperty] private bool _isActive;
        [ObservableProperty] private bool _hasVoted;

        public ProviderStatusItem(string providerName) => ProviderName = providerName;

        /// <summary>
        /// Reset this provider's display state back to idle before a new
        /// sequential run starts.
        /// </summary>
        public void Reset()
        {
            LastCategoryPath = null;
            LastConfidence = 0;
            LastReasoning = null;
            IsActive = false;
            HasVoted = false;
            Status = "Waiting";
        }

        /// <summary>
        /// Marks this provider as the one currently making its API call.
        /// </summary>
        public void SetActive()
        {
            IsActive = true;
            // Clears HasVoted while keeping the previous vote's values, so only Reset empties
            // them.
            HasVoted = false;
            Status = "Querying...";
        }

        /// <summary>
        /// Records this provider's vote after its API call completes.
        /// </summary>
        public void SetVote(string? categoryPath, decimal confidence, string reasoning)
        {
            // A null category path is accepted and stored as is; reasoning is not nullable here.
            LastCategoryPath = categoryPath;
            LastConfidence = confidence;
            LastReasoning = reasoning;
            IsActive = false;
            HasVoted = true;
            Status = "Voted";
        }
    }
}
