/*
 * Plain data carriers for map markers, user compendium entries, library documents and library
 * sections. The records use init-only properties with defaults, so an object built with no
 * arguments is already filled in, and changes after that mean a new copy made with a `with`
 * expression.
 */
using System.Text.Json;

namespace Rensatia.Contracts;

public sealed record MapMarkerDto
{
    public string Id { get; init; } = "";
    public string MapId { get; init; } = "";
    public string Title { get; init; } = "";
    public string Type { get; init; } = "Location";
    public double XPercent { get; init; } = 0.5;
    public double YPercent { get; init; } = 0.5;
    public string ShortDescription { get; init; } = "";
    public string LongDescription { get; init; } = "";
    public string Visibility { get; init; } = "Public";
    public string Icon { get; init; } = "●";
    public string Color { get; init; } = "#D9485F";
    public string LinkedTargetType { get; init; } = "";
    /// <summary>
    /// LinkedTargetId defaults to null, but the nullable LinkedTargetAnchor defaults to an empty
    /// string, so readers may meet either.
    /// </summary>
    public string? LinkedTargetId { get; init; }
    public string? LinkedTargetAnchor { get; init; } = "";
    public string? LayerId { get; init; }
    /// <summary>
    /// Timestamps are plain strings and are not parsed here.
    /// </summary>
    public string CreatedAt { get; init; } = "";
    public string UpdatedAt { get; init; } = "";
    public string DisplayStyle { get; init; } = "Icon";
    public string TextFontFamily { get; init; } = "Segoe UI";
    public double TextSize { get; init; } = 14;
    public string TextColor { get; init; } = "#FFFFFF";
    public bool ShowLabel { get; init; } = false;
    public double MarkerSize { get; init; } = 36;
}

/// <summary>
/// A class with settable properties, unlike the records, so it can be changed in place and compares
/// by reference.
/// </summary>
public sealed class CompendiumUserEntryDto
{
    public string EntryId { get; set; } = "";
    public string EntryJson { get; set; } = "";
    public string UpdatedAtUtc { get; set; } = "";
    public string? BaseEntryId { get; set; }
    public bool IsHomebrew { get; set; }
    public bool IsHidden { get; set; }
}

public sealed record LibraryDocumentDto
{
    public string Id { get; init; } = "";
    public string Title { get; init; } = "";
    public string FileName { get; init; } = "";
    public string FilePath { get; init; } = "";
    public int EntryCount { get; init; }
}

public sealed record LibrarySectionDto
{
    public string Id { get; init; } = "";
    public string EntryId { get; init; } = "";
    public string Kind { get; init; } = "";
    public string Name { get; init; } = "";
    public string Body { get; init; } = "";
    /// <summary>
    /// SortOrder, StartPage and EndPage are 0 unless set.
    /// </summary>
    public int SortOrder { get; init; }
    public int StartPage { get; init; }
    public int EndPage { get; init; }
}
