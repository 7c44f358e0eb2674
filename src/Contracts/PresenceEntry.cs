/*
 * Positional record holding an author's id, display name and last-seen time as strings.
 */
namespace Rensatia.Contracts;

public sealed record PresenceEntry(
    string AuthorId,
    string DisplayName,
    string LastSeenUtc
);
