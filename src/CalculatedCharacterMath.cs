namespace Rensatia;

public sealed record CalculationContribution(string Label, int Amount, Guid? SourceEntityId = null);

/// <summary>
/// Value is stored apart; nothing here checks it equals the contributions' sum.
/// </summary>
public sealed record CalculatedValue(int Value, IReadOnlyList<CalculationContribution> Contributions);

public sealed record CalculationWarning(string Code, string Message, Guid? SourceEntityId = null);

public sealed record SkillCalculatedValue(
    string SkillName,
    Ability GoverningAbility,
    bool IsProficient,
    CalculatedValue Modifier);
