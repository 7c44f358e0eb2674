/*
 * Immutable species entry record; only its last four parameters have defaults, so callers may omit
 * homebrew, base-entry, source and import details.
 */
namespace Rensatia;

public sealed record SpeciesCompendiumEntry(
    Guid Id,
    string Name,
    string Size,
    int Speed,
    IReadOnlyDictionary<Ability, int> AbilityScoreIncreases,
    IReadOnlyList<string> Languages,
    IReadOnlyList<string> Traits,
    bool IsHomebrew = false,
    Guid? BaseEntryId = null,
    string Source = "Core Rules (SRD)",
    bool IsImported = false);
