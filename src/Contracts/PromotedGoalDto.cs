namespace Rensatia.Contracts;

/// <summary>
/// A promoted goal entity.
/// </summary>
public sealed record PromotedGoalDto
{
    /// <summary>
    /// Promoted goal identifier.
    /// </summary>
    public string Id { get; set; } = "";

    /// <summary>
    /// Note identifier.
    /// </summary>
    public string NoteId { get; set; } = "";

    /// <summary>
    /// Field key that this goal targets.
    /// </summary>
    public string FieldKey { get; set; } = "";

    /// <summary>
    /// UTC timestamp when promoted.
    /// </summary>
    public string PromotedAtUtc { get; set; } = "";

    /// <summary>
    /// Whether this goal is still active.
    /// </summary>
    public bool IsActive { get; set; } = true;
}
