/*
 * Turns a stored character progression into derived sheet values, each held as a CalculatedValue
 * that pairs a total with labelled contributions, so every number can be explained. Calculate is
 * the only public entry point and runs the builders in dependency order: ability scores, then
 * modifiers, then proficiency bonus, then the values that read those (saves, skills, armor class,
 * initiative, spell DC and attack). Hit points, multiclass spell slots and pact-magic slots are
 * built from the ClassLevels list. The warnings list is created per call, and only the hit-point
 * builder adds to it.
 */
using System.Text.Json.Serialization;

namespace Rensatia;

/// <summary>
/// Pure-computation engine turning raw level-up choices into derived,
/// traceable character values. No database access, no UI state.
/// </summary>
public static class CharacterCalculationEngine
{
    /// <summary>Standard (unmodified) speed.</summary>
    private const int DefaultSpeed = 30;

    public static CalculatedCharacter Calculate(CharacterProgression progression)
    {
        // Per-call list, so warnings from one calculation never leak into another; it is handed to
        // BuildMaximumHitPoints and returned on the result.
        var warnings = new List<CalculationWarning>();

        var abilityScores = BuildAbilityScores(progression);
        var abilityModifiers = BuildAbilityModifiers(abilityScores);

        // Total level is the count of ClassLevelEntry records, not their Level fields; an empty
        // list gives level 0.
        int totalLevel = progression.ClassLevels.Count;
        var proficiencyBonus = BuildProficiencyBonus(totalLevel);

        // Saves and skills take the bonus as a plain int, so their explanations show "Proficiency"
        // without the level breakdown.
        var savingThrows = BuildSavingThrows(progression, abilityModifiers, proficiencyBonus.Value);
        var skills = BuildSkills(progression, abilityModifiers, proficiencyBonus.Value);

        int dexMod = abilityModifiers[Ability.Dexterity].Value;
        // Only unarmored AC is computed here: a Dexterity of 14 gives modifier 2 and AC 12,
        // whatever Equipment holds.
        var armorClass = new CalculatedValue(10 + dexMod, new[]
        {
            new CalculationContribution("Base (unarmored)", 10),
            new CalculationContribution("Dexterity", dexMod)
        });

        var initiative = new CalculatedValue(dexMod, new[]
        {
            new CalculationContribution("Dexterity", dexMod)
        });

        // Constitution modifier is passed in once and applied per level inside the builder.
        var maximumHitPoints = BuildMaximumHitPoints(progression, abilityModifiers[Ability.Constitution].Value, warnings);

        CalculatedValue? spellSaveDc = null;
        CalculatedValue? spellAttackBonus = null;
        int preparedSpellCount = 0;
        // Spell DC, spell attack and prepared count stay null or 0 unless a spellcasting ability
        // is set.
        if (progression.SpellcastingAbility is { } spellAbility)
        {
            int spellMod = abilityModifiers[spellAbility].Value;
            // With proficiency 3 and a +3 modifier this gives DC 8 + 3 + 3 = 14 and an attack
            // bonus of +6.
            spellSaveDc = new CalculatedValue(8 + proficiencyBonus.Value + spellMod, new[]
            {
                new CalculationContribution("Base", 8),
                new CalculationContribution("Proficiency", proficiencyBonus.Value),
                new CalculationContribution($"{spellAbility} modifier", spellMod)
            });
            spellAttackBonus = new CalculatedValue(proficiencyBonus.Value + spellMod, new[]
            {
                new CalculationContribution("Proficiency", proficiencyBonus.Value),
                new CalculationContribution($"{spellAbility} modifier", spellMod)
            });
            // Casting modifier + total character level, minimum 1.
            preparedSpellCount = totalLevel == 0 ? 0 : Math.Max(1, spellMod + totalLevel);
        }

        var spellSlotsByLevel = BuildSpellSlots(progression);
        var pactMagicSlots = BuildPactMagicSlots(progression);

        return new CalculatedCharacter
        {
            TotalLevel = totalLevel,
            AbilityScores = abilityScores,
            AbilityModifiers = abilityModifiers,
            ProficiencyBonus = proficiencyBonus,
            SavingThrows = savingThrows,
            Skills = skills,
            ArmorClass = armorClass,
            Initiative = initiative,
            Speed = DefaultSpeed,
            MaximumHitPoints = maximumHitPoints,
            SpellcastingAbility = progression.SpellcastingAbility,
            SpellSaveDc = spellSaveDc,
            SpellAttackBonus = spellAttackBonus,
            PreparedSpellCount = preparedSpellCount,
            SpellSlotsByLevel = spellSlotsByLevel,
            PactMagicSlotLevel = pactMagicSlots?.SlotLevel,
            PactMagicSlotCount = pactMagicSlots?.SlotCount ?? 0,
            Warnings = warnings
        };
    }

    /// <summary>
    /// Applies each source (species bonuses, each ASI/feat choice) in order,
    /// tracking a per-source contribution entry for its explanation string.
    /// </summary>
    private static Dictionary<Ability, CalculatedValue> BuildAbilityScores(CharacterProgression progression)
    {
        // Every Ability enum value gets an entry, so later lookups such as
        // abilityModifiers[ability] find a key for any Ability.
        var result = new Dictionary<Ability, CalculatedValue>();
        foreach (Ability ability in Enum.GetValues<Ability>())
        {
            // A missing base score defaults to 10, which yields a modifier of 0.
            int baseScore = progression.BaseScores.TryGetValue(ability, out var b) ? b : 10;
            var contributions = new List<CalculationContribution>
            {
                new("Base score", baseScore)
            };
            int running = baseScore;

            // Zero bonuses are skipped so the explanation lists only sources that changed the
            // score.
            if (progression.SpeciesAbilityIncreases.TryGetValue(ability, out var speciesBonus) && speciesBonus != 0)
            {
                contributions.Add(new CalculationContribution("Species", speciesBonus));
                running += speciesBonus;
            }

            // ASI contributions appear in AsiChoices list order; feat-only choices with an empty
            // map add nothing.
            foreach (var choice in progression.AsiChoices)
            {
                if (choice.AbilityIncreases.TryGetValue(ability, out var asiBonus) && asiBonus != 0)
                {
                    contributions.Add(new CalculationContribution($"Ability Score Improvement (level {choice.Level})", asiBonus));
                    running += asiBonus;
                }
            }

            result[ability] = new CalculatedValue(running, contributions);
        }
        return result;
    }

    private static Dictionary<Ability, CalculatedValue> BuildAbilityModifiers(
        IReadOnlyDictionary<Ability, CalculatedValue> abilityScores)
    {
        var result = new Dictionary<Ability, CalculatedValue>();
        // Iterates the score dictionary, so the modifier map has exactly the same keys as the
        // scores.
        foreach (var (ability, scoreValue) in abilityScores)
        {
            // Dividing by 2.0 and flooring rounds toward negative infinity: score 9 gives -0.5,
            // floored to -1, where integer division would give 0; score 15 gives 2.
            int modifier = (int)Math.Floor((scoreValue.Value - 10) / 2.0);
            result[ability] = new CalculatedValue(modifier, new[]
            {
                new CalculationContribution($"{scoreValue.Value} score", modifier)
            });
        }
        return result;
    }

    /// <summary>
    /// 5e SRD proficiency: +2 at character level 1, +1 every 4 levels
    /// (+6 from level 17). <c>totalLevel</c> is the number of
    /// ClassLevelEntry records, i.e. the character's total level.
    /// </summary>
    private static CalculatedValue BuildProficiencyBonus(int totalLevel)
    {
        // Level 0 is treated as level 1, so a character with no class levels still shows +2.
        int level = Math.Max(1, totalLevel);
        // Integer division steps the bonus every four levels: level 5 gives 2 + 4/4 = 3, and level
        // 17 gives 2 + 16/4 = 6.
        int bonus = 2 + (level - 1) / 4;
        return new CalculatedValue(bonus, new[]
        {
            new CalculationContribution($"Level {level}", bonus)
        });
    }

    private static Dictionary<Ability, CalculatedValue> BuildSavingThrows(
        CharacterProgression progression,
        IReadOnlyDictionary<Ability, CalculatedValue> abilityModifiers,
        int proficiencyBonus)
    {
        var result = new Dictionary<Ability, CalculatedValue>();
        foreach (Ability ability in Enum.GetValues<Ability>())
        {
            int modifier = abilityModifiers[ability].Value;
            bool isProficient = progression.SavingThrowProficiencies.Contains(ability);
            // Proficient saves carry two contributions and others one, so the explanation shows
            // proficiency only when it was added.
            result[ability] = isProficient
                ? new CalculatedValue(modifier + proficiencyBonus, new[]
                {
                    new CalculationContribution($"{ability} modifier", modifier),
                    new CalculationContribution("Proficiency", proficiencyBonus)
                })
                : new CalculatedValue(modifier, new[]
                {
                    new CalculationContribution($"{ability} modifier", modifier)
                });
        }
        return result;
    }

    private static List<SkillCalculatedValue> BuildSkills(
        CharacterProgression progression,
        IReadOnlyDictionary<Ability, CalculatedValue> abilityModifiers,
        int proficiencyBonus)
    {
        var result = new List<SkillCalculatedValue>();
        // Catalog skills are added first, so a custom skill can never replace one of them.
        foreach (var (skillName, governingAbility) in SkillCatalog.Skills)
        {
            int modifier = abilityModifiers[governingAbility].Value;
            // Skill proficiency is matched by the catalog skill name string.
            bool isProficient = progression.SkillProficiencies.Contains(skillName);
            var value = isProficient
                ? new CalculatedValue(modifier + proficiencyBonus, new[]
                {
                    new CalculationContribution($"{governingAbility} modifier", modifier),
                    new CalculationContribution("Proficiency", proficiencyBonus)
                })
                : new CalculatedValue(modifier, new[]
                {
                    new CalculationContribution($"{governingAbility} modifier", modifier)
                });
            result.Add(new SkillCalculatedValue(skillName, governingAbility, isProficient, value));
        }

        // Blank names are dropped, then names are grouped trimmed and case-insensitively, keeping
        // the first entry of each group; " Lore" and "lore" collapse to one skill.
        foreach (var customSkill in progression.CustomSkills
            .Where(skill => !string.IsNullOrWhiteSpace(skill.Name))
            .GroupBy(skill => skill.Name.Trim(), StringComparer.OrdinalIgnoreCase)
            .Select(group => group.First()))
        {
            // A custom skill whose name matches a catalog skill, ignoring case, is skipped, so the
            // catalog entry wins.
            if (result.Any(skill => string.Equals(skill.SkillName, customSkill.Name.Trim(), StringComparison.OrdinalIgnoreCase))) continue;
            var ability = customSkill.GoverningAbility;
            int modifier = abilityModifiers[ability].Value;
            bool isProficient = customSkill.IsProficient;
            var value = isProficient
                ? new CalculatedValue(modifier + proficiencyBonus, new[]
                {
                    new CalculationContribution($"{ability} modifier", modifier),
                    new CalculationContribution("Proficiency", proficiencyBonus)
                })
                : new CalculatedValue(modifier, new[]
                {
                    new CalculationContribution($"{ability} modifier", modifier)
                });
            // The trimmed name is stored, so output names never carry surrounding whitespace.
            result.Add(new SkillCalculatedValue(customSkill.Name.Trim(), ability, isProficient, value));
        }

        return result;
    }

    /// <summary>
    /// Summed multiclass spell slots from the 5e SRD caster progression.
    /// Full casters count their full level; Half casters count half their
    /// level (rounded down); Warlock/Pact casters get separate pact-magic
    /// slots, tracked separately -- see PactMagicSlotsByWarlockLevel.
    /// </summary>
    private static Dictionary<int, int> BuildSpellSlots(CharacterProgression progression)
    {
        // Half-caster levels are summed across all entries before halving: 3 full plus 3 half
        // levels gives 3 + 3/2 = 4, which selects row [4] and yields {1: 4, 2: 3}.
        int fullCasterTotalLevel = progression.ClassLevels.Count(l => l.IsFullCasterLevel) +
                                   progression.ClassLevels.Count(l => l.IsHalfCasterLevel) / 2;
        var result = new Dictionary<int, int>();
        // Non-casters and a single half-caster level (1/2 = 0) both get an empty slot map.
        if (fullCasterTotalLevel == 0) return result;

        // Clamping keeps combined levels above 20 on the row for level 20; the lower bound cannot
        // apply because 0 has already returned.
        var slots = FullCasterSlotsByLevel[Math.Clamp(fullCasterTotalLevel, 1, 20)];
        for (int i = 0; i < slots.Length; i++)
        {
            // Spell levels with no slots are left out, so the keys are the 1-based spell levels
            // that have at least one slot.
            if (slots[i] > 0)
            {
                result[i + 1] = slots[i];
            }
        }
        return result;
    }

    /// <summary>5e SRD multiclass spellcaster table: slots for spell levels 1-9, keyed by combined caster level.</summary>
    private static readonly IReadOnlyDictionary<int, int[]> FullCasterSlotsByLevel =
        new Dictionary<int, int[]>
        {
            [1] = [2, 0, 0, 0, 0, 0, 0, 0, 0],
            [2] = [3, 0, 0, 0, 0, 0, 0, 0, 0],
            [3] = [4, 2, 0, 0, 0, 0, 0, 0, 0],
            [4] = [4, 3, 0, 0, 0, 0, 0, 0, 0],
            [5] = [4, 3, 2, 0, 0, 0, 0, 0, 0],
            [6] = [4, 3, 3, 0, 0, 0, 0, 0, 0],
            [7] = [4, 3, 3, 1, 0, 0, 0, 0, 0],
            [8] = [4, 3, 3, 2, 0, 0, 0, 0, 0],
            [9] = [4, 3, 3, 3, 1, 0, 0, 0, 0],
            [10] = [4, 3, 3, 3, 2, 0, 0, 0, 0],
            [11] = [4, 3, 3, 3, 2, 1, 0, 0, 0],
            [12] = [4, 3, 3, 3, 2, 1, 0, 0, 0],
            [13] = [4, 3, 3, 3, 2, 1, 1, 0, 0],
            [14] = [4, 3, 3, 3, 2, 1, 1, 0, 0],
            [15] = [4, 3, 3, 3, 2, 1, 1, 1, 0],
            [16] = [4, 3, 3, 3, 2, 1, 1, 1, 0],
            [17] = [4, 3, 3, 3, 2, 1, 1, 1, 1],
            [18] = [4, 3, 3, 3, 3, 1, 1, 1, 1],
            [19] = [4, 3, 3, 3, 3, 2, 1, 1, 1],
            [20] = [4, 3, 3, 3, 3, 2, 2, 1, 1]
        };

    /// <summary>5e SRD warlock pact magic: 1 slot at level 1, 2 at 2-10, 3 at 11-16, 4 at 17-20; pact slot level = half warlock level rounded up (max 5).</summary>
    private static readonly IReadOnlyDictionary<int, (int SlotCount, int SlotLevel)> PactMagicSlotsByWarlockLevel =
        new Dictionary<int, (int, int)>
        {
            [1] = (1, 1), [2] = (2, 1),
            [3] = (2, 2), [4] = (2, 2),
            [5] = (2, 3), [6] = (2, 3),
            [7] = (2, 4), [8] = (2, 4),
            [9] = (2, 5), [10] = (2, 5),
            [11] = (3, 5), [12] = (3, 5), [13] = (3, 5), [14] = (3, 5), [15] = (3, 5), [16] = (3, 5),
            [17] = (4, 5), [18] = (4, 5), [19] = (4, 5), [20] = (4, 5)
        };

    private static (int SlotCount, int SlotLevel)? BuildPactMagicSlots(CharacterProgression progression)
    {
        // Pact levels are counted on their own and never mixed into the multiclass total above.
        int warlockLevel = progression.ClassLevels.Count(l => l.IsPactCasterLevel);
        // Null, not a zero tuple, signals no pact magic, which Calculate maps to a null slot level
        // and a count of 0.
        if (warlockLevel == 0) return null;
        // Three warlock levels select (2, 2): two slots of level 2. Levels above 20 use the level
        // 20 entry.
        return PactMagicSlotsByWarlockLevel[Math.Clamp(warlockLevel, 1, 20)];
    }

    private static CalculatedValue BuildMaximumHitPoints(
        CharacterProgression progression,
        int conModifier,
        List<CalculationWarning> warnings)
    {
        // With no levels the total is 0 with an empty explanation, and a NoClassLevels warning
        // tells the sheet why.
        if (progression.ClassLevels.Count == 0)
        {
            warnings.Add(new CalculationWarning(
                "NoClassLevels",
                "No class levels selected yet -- hit points cannot be calculated."));
            return new CalculatedValue(0, Array.Empty<CalculationContribution>());
        }

        // Each entry's HitPointsRolled is taken as stored, with no floor or maximum applied.
        int classHp = progression.ClassLevels.Sum(level => level.HitPointsRolled);
        // Constitution applies once per level: rolls of 10, 6 and 6 with a +2 modifier give 22 + 6
        // = 28, and a negative modifier lowers the total in the same way.
        int conTotal = conModifier * progression.ClassLevels.Count;

        return new CalculatedValue(classHp + conTotal, new[]
        {
            new CalculationContribution("Class levels (rolled/average)", classHp),
            new CalculationContribution($"Constitution x{progression.ClassLevels.Count}", conTotal)
        });
    }
}
