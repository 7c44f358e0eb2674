/*
 * Supplies a read-only list of skill names paired with governing abilities. The static property
 * creates the list once, so every caller shares the same instance.
 */
namespace Rensatia;

/// <summary>
/// The 18 skills of the SRD with their governing abilities, in alphabetical order.
/// </summary>
public static class SkillCatalog
{
    /// <summary>
    /// These spellings are the ones the sheet reports, so a proficiency entered as "sleight of
    /// hand" shows as "Sleight of Hand".
    /// </summary>
    public static IReadOnlyList<(string Name, Ability GoverningAbility)> Skills { get; } =
    [
        ("Acrobatics", Ability.Dexterity),
        ("Animal Handling", Ability.Wisdom),
        ("Arcana", Ability.Intelligence),
        ("Athletics", Ability.Strength),
        ("Deception", Ability.Charisma),
        ("History", Ability.Intelligence),
        ("Insight", Ability.Wisdom),
        ("Intimidation", Ability.Charisma),
        ("Investigation", Ability.Intelligence),
        ("Medicine", Ability.Wisdom),
        ("Nature", Ability.Intelligence),
        ("Perception", Ability.Wisdom),
        ("Performance", Ability.Charisma),
        ("Persuasion", Ability.Charisma),
        ("Religion", Ability.Intelligence),
        ("Sleight of Hand", Ability.Dexterity),
        ("Stealth", Ability.Dexterity),
        ("Survival", Ability.Wisdom)
    ];
}
