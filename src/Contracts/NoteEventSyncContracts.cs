/*
 * Records that carry note change events and two device-scoped requests; every non-nullable string
 * defaults to empty rather than null.
 */
namespace Rensatia.Contracts;

public sealed record NoteEventDto
{
    public long Id { get; set; }
    public string EventId { get; set; } = "";
    public string NoteId { get; set; } = "";
    public string ChangedAtUtc { get; set; } = "";
    public string Source { get; set; } = "";
    public string AuthorId { get; set; } = "";
    public string DeviceId { get; set; } = "";
    public long LocalSequence { get; set; }
    /// <summary>
    /// Nothing here links IsSynced to SyncedAtUtc; each must be set on its own.
    /// </summary>
    public bool IsSynced { get; set; }
    public string? SyncedAtUtc { get; set; }
    public string ChangeKind { get; set; } = "";
    public string? Section { get; set; }
    public string Summary { get; set; } = "";
    public string? Preview { get; set; }
    public string? BeforeHash { get; set; }
    public string? AfterHash { get; set; }
}

public sealed record NoteEventsMarkSyncedRequest
{
    public string DeviceId { get; set; } = "";
    /// <summary>
    /// Starts as an empty list; record equality compares this list by reference, not by contents.
    /// </summary>
    public List<string> ExcludedNoteIds { get; set; } = new();
}

public sealed record NoteEventsBackfillRequest
{
    public string AuthorId { get; set; } = "";
    public string DeviceId { get; set; } = "";
}
