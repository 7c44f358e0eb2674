/*
 * Tests the character calculation engine against hand-worked progressions: ability scores and
 * their listed sources, proficiency by level, saves and skills including custom ones, hit points,
 * spellcasting numbers, spell slots, the writing of display fields into a run profile, and the
 * value provider. Two helpers build the input: Level makes one class level with its rolled hit
 * points and caster flags, and Progression gathers levels into a fresh progression that each test
 * then changes. Several tests change a progression and calculate again, so each Calculate call
 * reads the progression as it stands at that moment.
 */
using Rensatia;

namespace Rensatia.Tests;

public class CharacterSheetTests
{
    /// <summary>
    /// The defaults give a six-hit-point level that adds to no spell table; the three caster flags
    /// are independent.
    /// </summary>
    private static ClassLevelEntry Level(int hitPoints = 6, bool full = false, bool half = false, bool pact = false) =>
        new() { HitPointsRolled = hitPoints, IsFullCasterLevel = full, IsHalfCasterLevel = half, IsPactCasterLevel = pact };

    /// <summary>
    /// Only the class levels are set here, so every ability a test leaves unset keeps the
    /// progression's default score.
    /// </summary>
    private static CharacterProgression Progression(params ClassLevelEntry[] levels)
    {
        var progression = new CharacterProgression();
        progression.ClassLevels.AddRange(levels);
        return progression;
    }

    [Fact]
    public void Calculate_derives_the_sheet_of_a_caster()
    {
        var progression = Progression(Level(8, full: true), Level(5, full: true), Level(5, full: true));
        progression.BaseScores[Ability.Dexterity] = 14;
        progression.BaseScores[Ability.Constitution] = 12;
        progression.BaseScores[Ability.Wisdom] = 15;
        progression.SpeciesAbilityIncreases[Ability.Wisdom] = 1;
        progression.SpellcastingAbility = Ability.Wisdom;
        progression.SkillProficiencies.Add("Insight");

        var sheet = CharacterCalculationEngine.Calculate(progression);

        // Worked: Wisdom 15 + 1 species = 16, so +3. Three levels give proficiency +2. Armor class
        // 12 is 10 + Dexterity +2, and initiative is that same +2.
        Assert.Equal(3, sheet.TotalLevel);
        Assert.Equal(16, sheet.AbilityScores[Ability.Wisdom].Value);
        Assert.Equal(3, sheet.AbilityModifiers[Ability.Wisdom].Value);
        Assert.Equal(2, sheet.ProficiencyBonus.Value);
        Assert.Equal(12, sheet.ArmorClass.Value);
        Assert.Equal(2, sheet.Initiative.Value);
        Assert.Equal(30, sheet.Speed);
        // Hit points: 8 + 5 + 5 rolled, plus the Constitution modifier of +1 for each of the three
        // levels, gives 21. Insight is Wisdom +3 plus proficiency +2, which makes 5.
        Assert.Equal(21, sheet.MaximumHitPoints.Value);
        Assert.Equal(5, sheet.Skills.Single(s => s.SkillName == "Insight").Modifier.Value);
        Assert.Equal(18, sheet.Skills.Count);
        // The save DC is 8 + 2 + 3 = 13 and the attack bonus is 2 + 3 = 5. Three full caster
        // levels give four first-level slots and two second-level slots.
        Assert.Equal(13, sheet.SpellSaveDc!.Value);
        Assert.Equal(5, sheet.SpellAttackBonus!.Value);
        Assert.Equal(6, sheet.PreparedSpellCount);
        Assert.Equal(new Dictionary<int, int> { [1] = 4, [2] = 2 }, sheet.SpellSlotsByLevel);
        Assert.Null(sheet.PactMagicSlotLevel);
        Assert.Empty(sheet.Warnings);
    }

    [Fact]
    public void Ability_scores_list_each_nonzero_source_and_floor_odd_scores_below_ten()
    {
        var progression = Progression(Level());
        progression.BaseScores[Ability.Strength] = 7;
        progression.BaseScores[Ability.Dexterity] = 9;
        progression.SpeciesAbilityIncreases[Ability.Strength] = 2;
        // A zero species increase and a feat choice without increases add no contribution, so
        // Dexterity lists only its base score.
        progression.SpeciesAbilityIncreases[Ability.Dexterity] = 0;
        progression.AsiChoices.Add(new AbilityScoreImprovementChoice { Level = 4, AbilityIncreases = { [Ability.Strength] = 1 } });
        progression.AsiChoices.Add(new AbilityScoreImprovementChoice { Level = 8, FeatId = Guid.NewGuid() });

        var sheet = CharacterCalculationEngine.Calculate(progression);

        var strength = sheet.AbilityScores[Ability.Strength];
        // Strength is 7 base + 2 species + 1 improvement = 10, and the labels come in that same
        // source order.
        Assert.Equal(10, strength.Value);
        Assert.Equal(new[] { "Base score", "Species", "Ability Score Improvement (level 4)" },
            strength.Contributions.Select(c => c.Label));
        Assert.Single(sheet.AbilityScores[Ability.Dexterity].Contributions);
        // Dexterity 9 gives -1. An unset Intelligence gives 0.
        Assert.Equal(-1, sheet.AbilityModifiers[Ability.Dexterity].Value);
        Assert.Equal(0, sheet.AbilityModifiers[Ability.Intelligence].Value);

        progression.AsiChoices.Clear();
        // Removing the sources first leaves Strength 9, which gives -1, and then 7, which gives
        // -2. The modifier rounds down, not toward zero.
        Assert.Equal(-1, CharacterCalculationEngine.Calculate(progression).AbilityModifiers[Ability.Strength].Value);
        progression.SpeciesAbilityIncreases.Clear();
        Assert.Equal(-2, CharacterCalculationEngine.Calculate(progression).AbilityModifiers[Ability.Strength].Value);
    }

    [Theory]
    [InlineData(0, 2)]
    [InlineData(4, 2)]
    [InlineData(5, 3)]
    [InlineData(17, 6)]
    public void Proficiency_bonus_follows_total_level(int levels, int bonus)
    {
        // Zero levels still give +2. The bonus rises to +3 at level 5 and reaches +6 by level 17.
        var progression = Progression(Enumerable.Range(0, levels).Select(_ => Level()).ToArray());

        Assert.Equal(bonus, CharacterCalculationEngine.Calculate(progression).ProficiencyBonus.Value);
    }

    [Fact]
    public void Saving_throws_and_skills_add_proficiency_and_custom_skills_are_deduplicated()
    {
        var progression = Progression(Level(), Level(), Level(), Level(), Level());
        progression.BaseScores[Ability.Intelligence] = 14;
        // Five levels give proficiency +3. Dexterity is unset, so its proficient save is 0 + 3 =
        // 3, while the unproficient Strength save stays 0.
        progression.SavingThrowProficiencies.Add(Ability.Dexterity);
        // The lowercase name still matches the catalog skill, and the sheet reports it with the
        // catalog's spelling.
        progression.SkillProficiencies.Add("sleight of hand");
        // The blank name is dropped. " Alchemy " is trimmed and kept, and its lowercase duplicate
        // is ignored, so the first entry wins. "ARCANA" matches the catalog's Arcana and does not
        // change it.
        progression.CustomSkills.AddRange(new[]
        {
            new CustomSkillEntry { Name = "  ", IsProficient = true },
            new CustomSkillEntry { Name = " Alchemy ", IsProficient = true },
            new CustomSkillEntry { Name = "alchemy", GoverningAbility = Ability.Wisdom },
            new CustomSkillEntry { Name = "ARCANA", GoverningAbility = Ability.Charisma, IsProficient = true }
        });

        var sheet = CharacterCalculationEngine.Calculate(progression);

        Assert.Equal(3, sheet.SavingThrows[Ability.Dexterity].Value);
        Assert.Equal(0, sheet.SavingThrows[Ability.Strength].Value);
        Assert.True(sheet.Skills.Single(s => s.SkillName == "Sleight of Hand").IsProficient);
        Assert.Equal(3, sheet.Skills.Single(s => s.SkillName == "Sleight of Hand").Modifier.Value);
        // 18 catalog skills plus Alchemy, and the custom skill is appended last, at index 18.
        Assert.Equal(19, sheet.Skills.Count);
        var alchemy = sheet.Skills[18];
        // Alchemy is Intelligence 14, so +2, plus proficiency +3, which makes 5.
        Assert.Equal(("Alchemy", Ability.Intelligence, true, 5), (alchemy.SkillName, alchemy.GoverningAbility, alchemy.IsProficient, alchemy.Modifier.Value));
        var arcana = sheet.Skills.Single(s => s.SkillName.Equals("Arcana", StringComparison.OrdinalIgnoreCase));
        Assert.Equal((Ability.Intelligence, false, 2), (arcana.GoverningAbility, arcana.IsProficient, arcana.Modifier.Value));

        // Case-insensitive matching also holds for a progression read from JSON, not only for one
        // built in code.
        var stored = System.Text.Json.JsonSerializer.Deserialize<CharacterProgression>("""{"SkillProficiencies":["sleight of hand"]}""")!;
        Assert.True(CharacterCalculationEngine.Calculate(stored).Skills.Single(s => s.SkillName == "Sleight of Hand").IsProficient);
    }

    [Fact]
    public void Hit_points_apply_the_constitution_modifier_per_level_and_warn_without_levels()
    {
        // Constitution 8 gives -1 for each of four levels: 10 + 6 + 6 + 6 - 4 = 24.
        var progression = Progression(Level(10), Level(6), Level(6), Level(6));
        progression.BaseScores[Ability.Constitution] = 8;

        Assert.Equal(24, CharacterCalculationEngine.Calculate(progression).MaximumHitPoints.Value);

        // With no levels, maximum hit points are 0 and exactly one warning is raised.
        progression.ClassLevels.Clear();
        var sheet = CharacterCalculationEngine.Calculate(progression);
        Assert.Equal(0, sheet.MaximumHitPoints.Value);
        Assert.Equal("NoClassLevels", Assert.Single(sheet.Warnings).Code);
    }

    [Fact]
    public void Spellcasting_values_need_a_spellcasting_ability_and_prepare_at_least_one()
    {
        var progression = Progression(Level(full: true));
        progression.BaseScores[Ability.Charisma] = 6;

        // Without a spellcasting ability the DC and attack bonus are null and no spells are
        // prepared, even on a full caster level.
        var nonCaster = CharacterCalculationEngine.Calculate(progression);
        Assert.Null(nonCaster.SpellSaveDc);
        Assert.Null(nonCaster.SpellAttackBonus);
        Assert.Equal(0, nonCaster.PreparedSpellCount);

        progression.SpellcastingAbility = Ability.Charisma;
        var caster = CharacterCalculationEngine.Calculate(progression);
        // Charisma 6 gives -2, so the DC is 8 + 2 - 2 = 8 and the attack bonus is 0. The prepared
        // count does not go below one.
        Assert.Equal(8, caster.SpellSaveDc!.Value);
        Assert.Equal(0, caster.SpellAttackBonus!.Value);
        Assert.Equal(1, caster.PreparedSpellCount);

        progression.ClassLevels.Clear();
        // With no class levels the prepared count falls to 0, despite the spellcasting ability.
        Assert.Equal(0, CharacterCalculationEngine.Calculate(progression).PreparedSpellCount);
    }

    [Fact]
    public void Spell_slots_sum_full_and_half_caster_levels_and_keep_pact_magic_apart()
    {
        // One half caster level gives no slots, while three half levels give two first-level
        // slots.
        var halfOnly = CharacterCalculationEngine.Calculate(Progression(Level(half: true)));
        Assert.Empty(halfOnly.SpellSlotsByLevel);

        var paladinRanger = CharacterCalculationEngine.Calculate(Progression(Level(half: true), Level(half: true), Level(half: true)));
        Assert.Equal(new Dictionary<int, int> { [1] = 2 }, paladinRanger.SpellSlotsByLevel);

        // The five pact levels stay out of the shared table, which matches the single full level.
        // They give two pact slots of level 3.
        var warlockWizard = CharacterCalculationEngine.Calculate(Progression(
            Level(pact: true), Level(pact: true), Level(pact: true), Level(pact: true), Level(pact: true), Level(full: true)));
        Assert.Equal(new Dictionary<int, int> { [1] = 2 }, warlockWizard.SpellSlotsByLevel);
        Assert.Equal(3, warlockWizard.PactMagicSlotLevel);
        Assert.Equal(2, warlockWizard.PactMagicSlotCount);

        // Twenty-two full caster levels still give only the table listed here, from four
        // first-level slots down to one ninth-level slot.
        var fullCasters = CharacterCalculationEngine.Calculate(Progression(Enumerable.Range(0, 22).Select(_ => Level(full: true)).ToArray()));
        Assert.Equal(new[] { 4, 3, 3, 3, 3, 2, 2, 1, 1 }, fullCasters.SpellSlotsByLevel.OrderBy(s => s.Key).Select(s => s.Value));
    }

    [Fact]
    public void SyncDerivedFields_writes_display_fields_from_the_progression()
    {
        // Dexterity 16 gives armor class 13. Hit points are 10 + 6 + 2 × 2 = 20, shown with the
        // current 9 as "9/20".
        var progression = Progression(Level(10), Level(6));
        progression.BaseScores[Ability.Dexterity] = 16;
        progression.BaseScores[Ability.Constitution] = 14;
        progression.CurrentHitPoints = 9;
        var profile = new NoteRunProfile { Progression = progression };
        // This stale value must be overwritten by the calculated one.
        profile.Fields["armor_class"] = "99";

        var calculated = CharacterProgressionService.SyncDerivedFields(profile);

        Assert.NotNull(calculated);
        Assert.Equal("13", profile.Fields["armor_class"]);
        Assert.Equal("9/20", profile.Fields["hit_points"]);
        Assert.Equal("30 ft.", profile.Fields["speed"]);
    }

    [Fact]
    public void SyncDerivedFields_leaves_a_profile_without_progression_alone()
    {
        // Without a progression the sync returns null and leaves the existing fields unchanged.
        var profile = new NoteRunProfile();
        profile.Fields["armor_class"] = "15";

        Assert.Null(CharacterProgressionService.SyncDerivedFields(profile));
        Assert.Equal(new Dictionary<string, string> { ["armor_class"] = "15" }, profile.Fields);
    }

    [Fact]
    public void Value_provider_resolves_modifiers_proficiency_and_spellcasting()
    {
        var progression = Progression(Level(), Level(), Level(), Level(), Level());
        progression.BaseScores[Ability.Strength] = 18;
        progression.BaseScores[Ability.Intelligence] = 13;
        progression.BaseScores[Ability.Charisma] = 8;
        progression.SpellcastingAbility = Ability.Intelligence;

        var values = new CalculatedCharacterValueProvider(CharacterCalculationEngine.Calculate(progression));

        // Strength 18 gives +4, Charisma 8 gives -1, five levels give +3, and Intelligence 13, the
        // spellcasting ability, gives +1.
        Assert.Equal(4, values.GetValue(CharacterValueKey.StrengthModifier));
        Assert.Equal(-1, values.GetValue(CharacterValueKey.CharismaModifier));
        Assert.Equal(3, values.GetValue(CharacterValueKey.ProficiencyBonus));
        Assert.Equal(1, values.GetValue(CharacterValueKey.SpellcastingModifier));

        progression.SpellcastingAbility = null;
        var nonCaster = new CalculatedCharacterValueProvider(CharacterCalculationEngine.Calculate(progression));
        // Without a spellcasting ability the spellcasting modifier reads as 0, not null.
        Assert.Equal(0, nonCaster.GetValue(CharacterValueKey.SpellcastingModifier));
    }
}
