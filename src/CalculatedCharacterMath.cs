/*
 * Immutable result types for derived character values: a number is paired with the labelled
 * contributions that make it up, and issues found along the way are carried as coded warnings.
 */
namespace Rensatia;

/// <summary>
/// One labelled amount behind a calculated value; SourceEntityId is null when no entity is named as
/// its origin.
/// </summary>
public sealed record CalculationContribution(string Label, int Amount, Guid? SourceEntityId = null);

/// <summary>
/// Nothing here checks that Contributions add up to Value, so whoever builds one must keep the two
/// consistent.
/// </summary>
public sealed record CalculatedValue(int Value, IReadOnlyList<CalculationContribution> Contributions);

public sealed record CalculationWarning(string Code, string Message, Guid? SourceEntityId = null);

public sealed record SkillCalculatedValue(
    string SkillName,
    Ability GoverningAbility,
    bool IsProficient,
    CalculatedValue Modifier);

/// <summary>
/// Every derived sheet value of one <see cref="CharacterProgression"/>, as
/// <see cref="CharacterCalculationEngine.Calculate"/> returns it.
/// </summary>
public sealed record CalculatedCharacter
{
    public required int TotalLevel { get; init; }
    public required IReadOnlyDictionary<Ability, CalculatedValue> AbilityScores { get; init; }
    public required IReadOnlyDictionary<Ability, CalculatedValue> AbilityModifiers { get; init; }
    public required CalculatedValue ProficiencyBonus { get; init; }
    public required IReadOnlyDictionary<Ability, CalculatedValue> SavingThrows { get; init; }
    public required IReadOnlyList<SkillCalculatedValue> Skills { get; init; }
    public required CalculatedValue ArmorClass { get; init; }
    public required CalculatedValue Initiative { get; init; }
    /// <summary>
    /// Speed is a bare int with no contribution breakdown, unlike most derived values here.
    /// </summary>
    public required int Speed { get; init; }
    public required CalculatedValue MaximumHitPoints { get; init; }
    public required Ability? SpellcastingAbility { get; init; }
    public required CalculatedValue? SpellSaveDc { get; init; }
    public required CalculatedValue? SpellAttackBonus { get; init; }
    public required int PreparedSpellCount { get; init; }
    /// <summary>Slot count keyed by spell level 1-9; pact magic slots are kept apart.</summary>
    public required IReadOnlyDictionary<int, int> SpellSlotsByLevel { get; init; }
    /// <summary>
    /// Pact slots are held as one nullable level beside a single count, not as a per-level map like
    /// SpellSlotsByLevel.
    /// </summary>
    public required int? PactMagicSlotLevel { get; init; }
    public required int PactMagicSlotCount { get; init; }
    public required IReadOnlyList<CalculationWarning> Warnings { get; init; }
}
