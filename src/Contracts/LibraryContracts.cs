/*
 * Records that carry library data: one entry with its source, page range, review details and
 * creature statistics, and a publish request that gathers lists of documents, entries and sections
 * into one payload.
 */
namespace Rensatia.Contracts;

/// <summary>
/// A mutable record; string properties start as empty strings and lists start empty, so a fresh
/// instance holds no nulls until a caller assigns one.
/// </summary>
public sealed record LibraryEntryDto
{
    public string Id { get; set; } = "";
    public string DocumentId { get; set; } = "";
    public string SourceTitle { get; set; } = "";
    public string SourceFilePath { get; set; } = "";
    public string Name { get; set; } = "";
    public string Kind { get; set; } = "";
    public int StartPage { get; set; }
    public int EndPage { get; set; }
    /// <summary>
    /// No range is enforced here; any double is accepted.
    /// </summary>
    public double Confidence { get; set; }
    public int WarningCount { get; set; }
    public string ReviewState { get; set; } = "";
    public string Size { get; set; } = "";
    public string CreatureType { get; set; } = "";
    public string Subtype { get; set; } = "";
    public string Alignment { get; set; } = "";
    /// <summary>
    /// The nullable stat numbers tell a missing value apart from a real zero.
    /// </summary>
    public int? ArmorClass { get; set; }
    public string ArmorClassText { get; set; } = "";
    public int? HitPoints { get; set; }
    public string HitDice { get; set; } = "";
    /// <summary>
    /// This is JSON kept as a plain string; nothing in this record parses or validates it.
    /// </summary>
    public string SpeedJson { get; set; } = "";
    public int? Strength { get; set; }
    public int? Dexterity { get; set; }
    public int? Constitution { get; set; }
    public int? Intelligence { get; set; }
    public int? Wisdom { get; set; }
    public int? Charisma { get; set; }
    public string SavingThrows { get; set; } = "";
    public string Skills { get; set; } = "";
    public string DamageVulnerabilities { get; set; } = "";
    public string DamageResistances { get; set; } = "";
    public string DamageImmunities { get; set; } = "";
    public string ConditionImmunities { get; set; } = "";
    public string Senses { get; set; } = "";
    public string Languages { get; set; } = "";
    public string ChallengeRating { get; set; } = "";
    public int? ExperiencePoints { get; set; }
    public string StructuredJson { get; set; } = "";
    public string NormalizedText { get; set; } = "";
    /// <summary>
    /// Record equality compares this list by reference, not by its items.
    /// </summary>
    public List<LibrarySectionDto> Sections { get; set; } = new();
}

/// <summary>
/// All three lists start empty, so an unset collection is empty rather than null.
/// </summary>
public sealed record LibraryPublishRequest
{
    public List<LibraryDocumentDto> Documents { get; set; } = new();
    public List<LibraryEntryDto> Entries { get; set; } = new();
    public List<LibrarySectionDto> Sections { get; set; } = new();
}
