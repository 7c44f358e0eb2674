namespace Rensatia.Contracts;

/// <summary>
/// A dismissed suggestion entity.
/// </summary>
public sealed record DismissedSuggestionDto
{
    /// <summary>
    /// Dismissed suggestion identifier.
    /// </summary>
    public string Id { get; set; } = "";

    /// <summary>
    /// Campaign note identifier.
    /// </summary>
    public string CampaignNoteId { get; set; } = "";

    /// <summary>
    /// Title text of the dismissed suggestion.
    /// </summary>
    public string TitleText { get; set; } = "";

    /// <summary>
    /// Reason for dismissal.
    /// </summary>
    public string ReasonText { get; set; } = "";

    /// <summary>
    /// UTC timestamp when dismissed.
    /// </summary>
    public string DismissedAtUtc { get; set; } = "";
}
