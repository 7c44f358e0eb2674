namespace Rensatia.Contracts;

/// <summary>
/// Current generated suggestion item.
/// </summary>
public sealed record SuggestionBacklogDto
{
    /// <summary>
    /// Suggestion identifier.
    /// </summary>
    public string Id { get; set; } = "";

    /// <summary>
    /// Campaign note identifier.
    /// </summary>
    public string CampaignNoteId { get; set; } = "";

    /// <summary>
    /// Suggestion bucket.
    /// </summary>
    public string Bucket { get; set; } = "";

    /// <summary>
    /// Priority tier.
    /// </summary>
    public int Tier { get; set; } = 0;

    /// <summary>
    /// Rank order within the bucket.
    /// </summary>
    public int RankOrder { get; set; } = 0;

    /// <summary>
    /// Display title for the suggestion.
    /// </summary>
    public string TitleText { get; set; } = "";

    /// <summary>
    /// Rationale text explaining why this suggestion was generated.
    /// </summary>
    public string RationaleText { get; set; } = "";

    /// <summary>
    /// JSON payload of the suggestion.
    /// </summary>
    public string PayloadJson { get; set; } = "{}";

    /// <summary>
    /// Source hash of the suggestion.
    /// </summary>
    public string SourceHash { get; set; } = "";

    /// <summary>
    /// Timestamp when first generated.
    /// </summary>
    public string CreatedAtUtc { get; set; } = "";

    /// <summary>
    /// Whether this suggestion has been displayed.
    /// </summary>
    public bool IsDisplayed { get; set; } = false;
}
