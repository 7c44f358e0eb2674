namespace Rensatia;

/// <summary>
/// Adapts a <see cref="CalculatedCharacter"/> (the live derived stats) to the
/// generic <see cref="ICharacterValueProvider"/> seam that bindings resolve
/// <c>CharacterValueKey</c> values against, so they can reference derived
/// character stats without depending on
/// <c>CharacterCalculationEngine</c> directly.
/// </summary>
public sealed class CalculatedCharacterValueProvider : ICharacterValueProvider
{
    private readonly CalculatedCharacter _character;

    public CalculatedCharacterValueProvider(CalculatedCharacter character)
    {
        _character = character;
    }

    /// <summary>
    /// Keys without a case here resolve to 0 instead of throwing.
    /// </summary>
    public int GetValue(CharacterValueKey key) => key switch
    {
        CharacterValueKey.StrengthModifier => _character.AbilityModifiers[Ability.Strength].Value,
        CharacterValueKey.DexterityModifier => _character.AbilityModifiers[Ability.Dexterity].Value,
        CharacterValueKey.ConstitutionModifier => _character.AbilityModifiers[Ability.Constitution].Value,
        CharacterValueKey.IntelligenceModifier => _character.AbilityModifiers[Ability.Intelligence].Value,
        CharacterValueKey.WisdomModifier => _character.AbilityModifiers[Ability.Wisdom].Value,
        CharacterValueKey.CharismaModifier => _character.AbilityModifiers[Ability.Charisma].Value,
        CharacterValueKey.ProficiencyBonus => _character.ProficiencyBonus.Value,
        // 0, not the strongest ability's modifier, for non-casters, rather
        // than silently reporting some other ability's bonus.
        CharacterValueKey.SpellcastingModifier =>
            _character.SpellcastingAbility is { } ability ? _character.AbilityModifiers[ability].Value : 0,
        _ => 0
    };
}
