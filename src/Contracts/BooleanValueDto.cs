namespace Rensatia.Contracts;

/// <summary>
/// Boolean value wrapper DTO.
/// </summary>
public sealed record BooleanValueDto
{
    /// <summary>
    /// Boolean value.
    /// </summary>
    public bool Value { get; set; } = false;
}
