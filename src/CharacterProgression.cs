using System.ComponentModel;
using System.Text.Json.Serialization;

namespace Rensatia;

/// <summary>
/// A transient character condition (benefit/penalty granted by a spell,
/// trait, or other effect) tracked on its own channel -- never folded into
/// <see cref="CharacterProgression.ResourceUses"/> (per-long-rest feature
/// uses) or derived stats.
/// </summary>
public sealed class CharacterCondition
{
    /// <summary>
    /// Free-text fields default to empty strings, never null.
    /// </summary>
    public string Name { get; set; } = "";
    public string Description { get; set; } = "";
    public string Source { get; set; } = "";
}

/// <summary>
/// The persistent record of a character's leveling history. Held by
/// <c>NoteRunProfile.Progression</c>; every derived stat in
/// CalculatedCharacter is recomputed from this rather than duplicated.
/// </summary>
[JsonObjectCreationHandling(JsonObjectCreationHandling.Populate)]
public sealed class CharacterProgression
{
    /// <summary>Compendium id of the chosen species, if any.</summary>
    public Guid? SpeciesCompendiumId { get; set; }

    /// <summary>Compendium id of the chosen background, if any.</summary>
    public Guid? BackgroundCompendiumId { get; set; }

    /// <summary>Ability-score generation method; Manual by default.</summary>
    public AbilityScoreMethod GenerationMethod { get; set; } = AbilityScoreMethod.Manual;

    /// <summary>Individual rolled dice results, keyed by ability.</summary>
    public Dictionary<Ability, List<int>> RolledDice { get; set; } = [];

    /// <summary>
    /// Defaults to 1 so a record created in code starts at that value.
    /// </summary>
    public int Version { get; set; } = 1;

    /// <summary>Base array/roll values before species and ASI bonuses, keyed by ability.</summary>
    public Dictionary<Ability, int> BaseScores { get; set; } = [];

    /// <summary>Fixed +N bonuses granted by the chosen species.</summary>
    public Dictionary<Ability, int> SpeciesAbilityIncreases { get; set; } = [];

    /// <summary>Known languages -- free-text, deduplicated case-insensitively.</summary>
    public HashSet<string> Languages { get; set; } = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>Tool proficiencies -- free-text, deduplicated case-insensitively but not punctuation/whitespace-normalized. Distinct from weapon and skill proficiency.</summary>
    public HashSet<string> ToolProficiencies { get; set; } = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>Key of the assigned portrait image, or "" for the placeholder.</summary>
    public string PortraitImagePath { get; set; } = "";

    /// <summary>Ordered chronological list of each character level taken.</summary>
    public List<ClassLevelEntry> ClassLevels { get; set; } = [];

    /// <summary>Origin feat plus any feats taken in place of an ASI.</summary>
    public List<Guid> FeatIds { get; set; } = [];

    /// <summary>Record of each ability score improvement actually used.</summary>
    public List<AbilityScoreImprovementChoice> AsiChoices { get; set; } = [];

    /// <summary>Spells the character knows -- see CalculatedCharacter.PreparedSpellCount for the daily-prepare allowance.</summary>
    public List<Guid> KnownSpellIds { get; set; } = [];

    /// <summary>Spells the character has actually prepared today. See KnownSpellIds.</summary>
    public List<Guid> PreparedSpellIds { get; set; } = [];

    /// <summary>Ability this character's spellcasting uses, if any (e.g. Wizard -> Intelligence, Cleric -> Wisdom).</summary>
    public Ability? SpellcastingAbility { get; set; }

    /// <summary>Spell slots expended, keyed by slot level (1-9).</summary>
    public Dictionary<int, int> SpellSlotsUsed { get; set; } = [];

    /// <summary>Warlock pact-magic slots spent, tracked separately from SpellSlotsUsed (see CalculatedCharacter.PactMagicSlotLevel).</summary>
    public int PactMagicSlotsUsed { get; set; }

    /// <summary>Per-feature remaining uses, keyed by feature name (e.g. "Wild Shape").</summary>
    public Dictionary<string, int> ResourceUses { get; set; } = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>Inventory lines.</summary>
    public List<EquipmentLine> Equipment { get; set; } = [];

    /// <summary>Current HP.</summary>
    public int CurrentHitPoints { get; set; }

    /// <summary>Temporary HP -- separate from current HP.</summary>
    public int TemporaryHitPoints { get; set; }

    /// <summary>
    /// Stored as plain counts; nothing in the calculation reads or limits them.
    /// </summary>
    public int DeathSaveSuccesses { get; set; }

    public int DeathSaveFailures { get; set; }

    public bool Inspiration { get; set; }

    /// <summary>Per-ability saving throw proficiency.</summary>
    public HashSet<Ability> SavingThrowProficiencies { get; set; } = [];

    /// <summary>Skill proficiency by skill name. Only proficiency presence is tracked, not expertise.</summary>
    public HashSet<string> SkillProficiencies { get; set; } = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Custom skills carry their own proficiency flag and are not checked against
    /// SkillProficiencies; duplicates are resolved only at calculation time.
    /// </summary>
    public List<CustomSkillEntry> CustomSkills { get; set; } = [];

    /// <summary>Weapon categories (simple/martial) or specific weapon names.</summary>
    public HashSet<string> WeaponProficiencies { get; set; } = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Free text, not used by the calculation.
    /// </summary>
    public string Notes { get; set; } = "";

    /// <summary>Transient condition list -- see <see cref="CharacterCondition"/>.</summary>
    public List<CharacterCondition> Conditions { get; set; } = [];

    /// <summary>Optional-class-features toggle. Default false.</summary>
    public bool UsesOptionalClassFeatures { get; set; }
}

/// <summary>
/// One entry in the chronological class/level history. A character's
/// <see cref="CharacterProgression.ClassLevels"/> count is its total level,
/// so this list is the source of truth for total level, not a
/// hand-maintained field.
///
/// Caster flags let the calculator compute summed multiclass spell slots
/// without depending on compendium data that may not be loaded yet for a
/// given class -- the character record stays self-contained.
/// </summary>
public sealed class ClassLevelEntry
{
    /// <summary>
    /// Stored for display; the calculation counts entries and never reads this number.
    /// </summary>
    public int Level { get; set; }
    /// <summary>
    /// Slot math uses only the caster flags, not this id, so the record works without the class
    /// being loaded.
    /// </summary>
    public Guid ClassCompendiumId { get; set; }
    public Guid? SubclassCompendiumId { get; set; }

    /// <summary>Rolled or average hit die value for this specific level taken.</summary>
    public int HitPointsRolled { get; set; }

    /// <summary>True for full-slot casters (Bard, Cleric, Druid, Sorcerer,
    /// Wizard -- full level counts toward the slot total). Paladin/Ranger
    /// use Half instead (see IsHalfCasterLevel); Warlock uses Pact instead
    /// (see IsPactCasterLevel).</summary>
    public bool IsFullCasterLevel { get; set; }

    /// <summary>True for Paladin/Ranger (half level counts toward the slot total, rounded down).</summary>
    public bool IsHalfCasterLevel { get; set; }

    /// <summary>True for Warlock. Never counted toward full/half multiclass
    /// slots; scales a separate pact-magic slot pool instead (see
    /// CalculatedCharacter.PactMagicSlotLevel).</summary>
    public bool IsPactCasterLevel { get; set; }

    /// <summary>Features this level entry grants by explicit id.</summary>
    public List<Guid> GrantedFeatureIds { get; set; } = [];
}

/// <summary>A named skill that is not part of the fixed SRD skill catalog, stored as progression data.</summary>
public sealed class CustomSkillEntry
{
    /// <summary>
    /// Trimmed and compared ignoring case when calculated; a blank name is ignored.
    /// </summary>
    public string Name { get; set; } = "";
    /// <summary>
    /// Defaults to Intelligence when no governing ability is set.
    /// </summary>
    public Ability GoverningAbility { get; set; } = Ability.Intelligence;
    public bool IsProficient { get; set; }
}

/// <summary>
/// One ability score improvement (+2 to one ability, or +1 to two abilities)
/// taken at a given level. A feat taken instead is recorded as
/// <c>FeatId</c> with an empty <c>AbilityIncreases</c> map.
/// </summary>
public sealed class AbilityScoreImprovementChoice
{
    /// <summary>
    /// Used only in the explanation label "Ability Score Improvement (level N)".
    /// </summary>
    public int Level { get; set; }

    /// <summary>Two +1 entries (the "split" case) or a single +2 entry. Empty when <c>FeatId</c> is set instead.</summary>
    public Dictionary<Ability, int> AbilityIncreases { get; set; } = [];

    /// <summary>Set instead of (not in addition to) AbilityIncreases when this ASI was taken as a feat rather than a direct +N score boost.</summary>
    public Guid? FeatId { get; set; }
}

/// <summary>
/// A single line on the character's inventory. Either references a real
/// compendium item (<c>ItemCompendiumId</c>) or is a manually-added custom
/// line with no compendium backing -- in which case
/// <c>CustomName</c>/<c>CustomCategory</c>/<c>CustomWeight</c> supply what
/// the compendium normally would.
/// </summary>
public sealed class EquipmentLine
{
    /// <summary>
    /// Stays the empty Guid for custom lines with no compendium item.
    /// </summary>
    public Guid ItemCompendiumId { get; set; }
    /// <summary>
    /// A new line counts as a single item unless changed.
    /// </summary>
    public int Quantity { get; set; } = 1;
    public bool IsEquipped { get; set; }
    public string? CustomName { get; set; }
    public string? CustomCategory { get; set; }
    public decimal? CustomWeight { get; set; }
    public string? CustomNotes { get; set; }

    /// <summary>Player-chosen display name override shown instead of the library name.</summary>
    public string? InventoryNameOverride { get; set; }
}

/// <summary>
/// Sets the denormalized derived Fields keys the sheet UI reads
/// (NoteRunProfile.Fields only holds display strings --
/// CharacterProgression/CalculatedCharacter stay the source of truth)
/// from the current progression's calculated values.
/// </summary>
public static class CharacterProgressionService
{
    /// <summary>Returns null when the profile has no progression.</summary>
    public static CalculatedCharacter? SyncDerivedFields(NoteRunProfile profile)
    {
        // Profiles without a progression keep their existing display fields untouched.
        var progression = profile.Progression;
        if (progression is null) return null;

        var calculated = CharacterCalculationEngine.Calculate(progression);
        // Overwrites the stored display strings on every sync, so manual edits to these keys do
        // not survive.
        profile.Fields["armor_class"] = calculated.ArmorClass.Value.ToString();
        // Shown as "current/max"; current HP comes from the progression and is not clamped to the
        // maximum.
        profile.Fields["hit_points"] = $"{progression.CurrentHitPoints}/{calculated.MaximumHitPoints.Value}";
        profile.Fields["speed"] = $"{calculated.Speed} ft.";
        return calculated;
    }
}
