/*
 * Holds one map's fields in a record with settable properties. Every string except the nullable
 * NoteId starts non-null, and MapType and Visibility start as "Region" and "Public".
 */
namespace Rensatia.Contracts;

public sealed record MapDto
{
    public string Id { get; set; } = "";
    public string Title { get; set; } = "";
    public string? NoteId { get; set; }
    public string ImagePath { get; set; } = "";
    public int ImageWidth { get; set; }
    public int ImageHeight { get; set; }
    public string Description { get; set; } = "";
    public string MapType { get; set; } = "Region";
    public string Visibility { get; set; } = "Public";
    /// <summary>
    /// Both timestamps are plain strings, so nothing here parses or checks their format.
    /// </summary>
    public string CreatedAt { get; set; } = "";
    public string UpdatedAt { get; set; } = "";
}
