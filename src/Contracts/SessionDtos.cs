namespace Rensatia.Contracts;

/// <summary>
/// Mirror of <c>Rensatia.SessionDashboard.Models.PendingDelivery</c>. Carries
/// a delivery from the DM's dashboard to one player's runtime UI. The runtime query is
/// "undelivered + pending" (every delivery has exactly one recipient, so no character fan-out is
/// needed).
/// </summary>
public sealed record PendingDeliveryDto
{
    /// <summary>
    /// Records compare by value across every property, so two deliveries with the same Id but
    /// different timestamps are not equal.
    /// </summary>
    public string Id { get; set; } = "";
    public string CharacterNoteId { get; set; } = "";
    public string ItemCompendiumId { get; set; } = "";
    public string ItemName { get; set; } = "";
    // Optional DM note.
    public string DmMessage { get; set; } = "";
    /// <summary>
    /// Times are kept as strings, which System.Text.Json writes verbatim; any parsing or ordering
    /// is left to the reader.
    /// </summary>
    public string DeliveredAt { get; set; } = "";
    public string AcceptedAt { get; set; } = "";
    public string DeclinedAt { get; set; } = "";
}

/// <summary>
/// The dashboard's view of one scene's metadata row.
/// </summary>
public sealed record SceneMetadataDto
{
    public string SceneId { get; set; } = "";
    public string NoteId { get; set; } = "";
    public string Title { get; set; } = "";
    public int OrderIndex { get; set; }
    public string LocationNoteId { get; set; } = "";
    // Parsed into a list by the view-model.
    public string ParticipantNoteIdsJson { get; set; } = "";
    public string DmNotes { get; set; } = "";
    public string PlayerDescription { get; set; } = "";
    // Parsed by the view-model.
    public string PossibleOutcomesJson { get; set; } = "";
}

/// <summary>
/// One branch between two scenes.
/// <see cref="BranchType"/> defaults to "Default".
/// </summary>
public sealed record SceneBranchDto
{
    public string Id { get; set; } = "";
    public string FromSceneId { get; set; } = "";
    public string ToSceneId { get; set; } = "";
    /// <summary>
    /// Free text rather than an enum; "Default" applies when a JSON payload omits the property.
    /// </summary>
    public string BranchType { get; set; } = "Default";
    public string Condition { get; set; } = "";
    public string Label { get; set; } = "";
}

/// <summary>
/// One alias for one note. <see cref="Id"/> is <c>AUTOINCREMENT</c>; the caller sets it
/// only for an in-place update.
/// </summary>
public sealed record NoteAliasDto
{
    /// <summary>
    /// long matches SQLite's 64-bit integer row ids.
    /// </summary>
    public long Id { get; set; }
    public string NoteId { get; set; } = "";
    public string Alias { get; set; } = "";
}

/// <summary>
/// One captured note revision with its <c>Source</c> provenance.
/// </summary>
public sealed record NoteRevisionDto
{
    public string RevisionId { get; set; } = "";
    public string NoteId { get; set; } = "";
    public string Title { get; set; } = "";
    public string Body { get; set; } = "";
    public string BodyRichText { get; set; } = "";
    public string Source { get; set; } = "";
    public string CreatedAt { get; set; } = "";
}
