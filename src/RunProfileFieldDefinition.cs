namespace Rensatia;

/// <summary>
/// Defines a field shown when editing a run profile.
/// </summary>
public sealed record RunProfileFieldDefinition(
    string Key,
    string Label,
    string Group,
    bool IsMultiline = false,
    int? SummaryOrder = null);
