/*
 * Immutable record describing one operation on one entity in a workspace, carrying its author,
 * device, a device-local sequence and an optional server sequence.
 */
using System.Diagnostics.CodeAnalysis;

namespace Rensatia.Contracts;

public sealed record Operation
{
    public required Guid OpId { get; init; }
    public required string WorkspaceId { get; init; }
    public required EntityKind EntityKind { get; init; }
    public required string EntityId { get; init; }
    public required OpType OpType { get; init; }
    /// <summary>
    /// Defaults to an empty JSON object when no fields are given.
    /// </summary>
    public string FieldsJson { get; init; } = "{}";
    public required string AuthorId { get; init; }
    public required string DeviceId { get; init; }
    public required long LocalSequence { get; init; }
    public required string ClientTimestamp { get; init; }
    public long? ServerSequence { get; init; }
}
