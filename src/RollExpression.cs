using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Rensatia;

/// <summary>
/// Describes a parsed dice expression. JSON names each expression's kind, so a tree typed as
/// <see cref="RollExpression"/> keeps its terms.
/// </summary>
[JsonDerivedType(typeof(DiceExpression), nameof(DiceExpression))]
[JsonDerivedType(typeof(ConstantExpression), nameof(ConstantExpression))]
[JsonDerivedType(typeof(AddExpression), nameof(AddExpression))]
[JsonDerivedType(typeof(NegateExpression), nameof(NegateExpression))]
[JsonDerivedType(typeof(CharacterValueExpression), nameof(CharacterValueExpression))]
public abstract record RollExpression;

/// <summary>
/// Describes one or more dice with optional keep-highest or drop-lowest modifiers.
/// </summary>
public sealed record DiceExpression(
    int Count,
    int Sides,
    int? KeepHighest = null,
    int? DropLowest = null) : RollExpression;

/// <summary>
/// Describes a constant value.
/// </summary>
public sealed record ConstantExpression(int Value) : RollExpression;

/// <summary>
/// Describes an additive expression.
/// </summary>
public sealed record AddExpression(IReadOnlyList<RollExpression> Terms) : RollExpression;

/// <summary>
/// Describes a negated expression.
/// </summary>
public sealed record NegateExpression(RollExpression Inner) : RollExpression;

/// <summary>
/// Describes a character value reference.
/// </summary>
public sealed record CharacterValueExpression(CharacterValueKey Key) : RollExpression;
