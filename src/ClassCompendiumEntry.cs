/*
 * Immutable record describing one character class: hit die, ability and equipment proficiencies,
 * skill choices, starting equipment, per-level definitions, subclasses, optional spellcasting
 * flags and homebrew or import markers.
 */
namespace Rensatia;

using System.Collections.Generic;

/// <summary>
/// The last nine parameters have defaults, so callers may omit spellcasting and homebrew details.
/// </summary>
public sealed record ClassCompendiumEntry(
    System.Guid Id,
    string Name,
    int HitDie,
    IReadOnlyList<Ability> PrimaryAbilities,
    IReadOnlyList<Ability> SavingThrowProficiencies,
    IReadOnlyList<string> ArmorProficiencies,
    IReadOnlyList<string> WeaponProficiencies,
    IReadOnlyList<string> ToolProficiencies,
    int SkillChoiceCount,
    IReadOnlyList<string> SkillChoiceOptions,
    IReadOnlyList<string> StartingEquipment,
    IReadOnlyList<ClassLevelDefinition> Levels,
    IReadOnlyList<SubclassCompendiumEntry> Subclasses,
    Ability? SpellcastingAbility = null,
    bool IsFullCaster = false,
    bool IsHalfCaster = false,
    bool IsPactCaster = false,
    IReadOnlyDictionary<int, int>? CantripsKnownByLevel = null,
    bool IsHomebrew = false,
    System.Guid? BaseEntryId = null,
    bool IsImported = false,
    IReadOnlyList<OptionalClassFeatureEntry>? OptionalFeatures = null)
{
    /// <summary>
    /// An omitted or null argument becomes an empty dictionary rather than null.
    /// </summary>
    public IReadOnlyDictionary<int, int> CantripsKnownByLevel { get; init; } = CantripsKnownByLevel ?? new Dictionary<int, int>();

    /// <summary>
    /// An omitted or null argument becomes an empty list, as with cantrips above.
    /// </summary>
    public IReadOnlyList<OptionalClassFeatureEntry> OptionalFeatures { get; init; } = OptionalFeatures ?? new List<OptionalClassFeatureEntry>();
}
