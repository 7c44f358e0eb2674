/*
 * Immutable record of one background: skill and tool proficiencies, language count, starting gear,
 * its feature, and homebrew or import flags.
 */
namespace Rensatia;

public sealed record BackgroundCompendiumEntry(
    Guid Id,
    string Name,
    IReadOnlyList<string> SkillProficiencies,
    IReadOnlyList<string> ToolProficiencies,
    int LanguageCount,
    IReadOnlyList<string> StartingEquipment,
    string FeatureName,
    string FeatureDescription,
    bool IsHomebrew = false,
    Guid? BaseEntryId = null,
    bool IsImported = false);
