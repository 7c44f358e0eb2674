namespace Rensatia;

/// <summary>
/// Represents Rensatia armor compendium properties.
/// </summary>
public sealed record ArmorCompendiumProperties(
    string Category,
    int? BaseArmorClass,
    bool AddsDexterityModifier,
    int? MaxDexterityModifier,
    int? StrengthRequirement,
    bool StealthDisadvantage,
    int ArmorClassBonus);
