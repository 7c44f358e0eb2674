namespace Rensatia.Contracts;

/// <summary>
/// Todo item attached to a note.
/// </summary>
public sealed record PrepTodoDto
{
    /// <summary>
    /// Todo identifier.
    /// </summary>
    public string TodoId { get; set; } = "";

    /// <summary>
    /// Note identifier.
    /// </summary>
    public string NoteId { get; set; } = "";

    /// <summary>
    /// Todo text.
    /// </summary>
    public string Text { get; set; } = "";

    /// <summary>
    /// Whether the todo is done.
    /// </summary>
    public bool IsDone { get; set; } = false;

    /// <summary>
    /// Sort order.
    /// </summary>
    public int SortOrder { get; set; } = 0;

    /// <summary>
    /// Creation timestamp.
    /// </summary>
    public string CreatedAt { get; set; } = "";
}
