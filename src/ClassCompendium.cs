/*
 * Immutable records for class compendium data: optional class features, and subclasses with their
 * selection level and per-level feature names.
 */
namespace Rensatia;

public sealed record SubclassLevelDefinition(
    int Level,
    IReadOnlyList<string> Features);

public sealed record OptionalClassFeatureEntry(
    Guid Id,
    string Name,
    int Level,
    string Description,
    bool IsImported = false);

/// <summary>
/// Record equality compares Levels by list reference, not contents, so two entries with equal level
/// lists can still be unequal.
/// </summary>
public sealed record SubclassCompendiumEntry(
    Guid Id,
    Guid ParentClassId,
    string Name,
    string Description,
    int SelectionLevel,
    IReadOnlyList<SubclassLevelDefinition> Levels,
    bool IsHomebrew = false,
    Guid? BaseEntryId = null,
    bool IsImported = false);
