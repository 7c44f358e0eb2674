namespace Rensatia.Contracts;

/// <summary>
/// Suggestion generation state for a campaign.
/// </summary>
public sealed record SuggestionGenerationStateDto
{
    /// <summary>
    /// Campaign note identifier.
    /// </summary>
    public string CampaignNoteId { get; set; } = "";

    /// <summary>
    /// UTC timestamp of last generation.
    /// </summary>
    public string LastGeneratedUtc { get; set; } = "";

    /// <summary>
    /// Hash of the last shortlist.
    /// </summary>
    public string LastShortlistHash { get; set; } = "";
}
