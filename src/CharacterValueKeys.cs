/*
 * Declares two interfaces, one returning an integer for a character-value key and one returning a
 * random integer between two bounds, plus enums naming those keys, the six abilities and the ways
 * of setting ability scores.
 */
namespace Rensatia;

public interface ICharacterValueProvider
{
    int GetValue(CharacterValueKey key);
}

public interface IRandomSource
{
    int Next(int minInclusive, int maxExclusive);
}

public enum CharacterValueKey
{
    StrengthModifier,
    DexterityModifier,
    ConstitutionModifier,
    IntelligenceModifier,
    WisdomModifier,
    CharismaModifier,
    ProficiencyBonus,
    SpellcastingModifier
}

public enum Ability
{
    Strength,
    Dexterity,
    Constitution,
    Intelligence,
    Wisdom,
    Charisma
}

public enum AbilityScoreMethod
{
    StandardArray,
    PointBuy,
    Rolled,
    Manual
}
