/*
 * Sealed records hold compendium data for items and feats, with optional weapon and armor details
 * on items; as records they compare by value and their properties are init-only.
 */
namespace Rensatia;

/// <summary>
/// Damage, damage type and both ranges are stored as strings.
/// </summary>
public sealed record WeaponCompendiumProperties(
    string Category,
    string Kind,
    string Damage,
    string DamageType,
    string NormalRange,
    string LongRange,
    string VersatileDamage,
    IReadOnlyList<string> Properties)
{
}

/// <summary>
/// Weapon and Armor may be null, and the omitted trailing parameters default to false flags, empty
/// rarity and condition, and no BaseEntryId.
/// </summary>
public sealed record ItemCompendiumEntry(
    Guid Id,
    string Name,
    string Category,
    string Subcategory,
    string Cost,
    decimal Weight,
    IReadOnlyList<string> Properties,
    WeaponCompendiumProperties? Weapon,
    ArmorCompendiumProperties? Armor,
    string Description,
    bool IsHomebrew = false,
    Guid? BaseEntryId = null,
    string Rarity = "",
    bool RequiresAttunement = false,
    string AttunementCondition = "",
    bool IsImported = false)
{
}

/// <summary>
/// AbilityPrerequisites maps each Ability to an integer.
/// </summary>
public sealed record FeatCompendiumEntry(
    Guid Id,
    string Name,
    IReadOnlyDictionary<Ability, int> AbilityPrerequisites,
    string Description,
    bool IsHomebrew = false,
    Guid? BaseEntryId = null,
    bool IsImported = false)
{
}
