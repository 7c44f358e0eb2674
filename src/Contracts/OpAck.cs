/*
 * Positional record pairing an operation's Guid with its long ServerSequence.
 */
namespace Rensatia.Contracts;

public sealed record OpAck(
    Guid OpId,
    long ServerSequence
);
