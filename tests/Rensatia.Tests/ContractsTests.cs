/*
 * Checks that the sync contracts survive System.Text.Json round trips. An operation reads back
 * equal to the original and defaults FieldsJson to "{}". A marker DTO and a class entry fill
 * omitted properties with defaults. A roll expression read through its base type comes back as the
 * same concrete node types.
 */
using System.Text.Json;
using Rensatia.Contracts;

namespace Rensatia.Tests;

public class ContractsTests
{
    [Fact]
    public void Contracts_round_trip_through_json_with_their_defaults()
    {
        var op = new Operation
        {
            OpId = Guid.NewGuid(), WorkspaceId = "w", EntityKind = EntityKind.MapMarker, EntityId = "k1",
            OpType = OpType.Restore, AuthorId = "a", DeviceId = "d", LocalSequence = 7, ClientTimestamp = "t"
        };
        Assert.Equal(op, JsonSerializer.Deserialize<Operation>(JsonSerializer.Serialize(op)));
        Assert.Equal("{}", op.FieldsJson);

        var marker = JsonSerializer.Deserialize<MapMarkerDto>("""{"Id":"k1","XPercent":0.1}""")!;
        Assert.Equal(new MapMarkerDto { Id = "k1", XPercent = 0.1 }, marker);

        // Ability values are given as numbers in this JSON, and the properties it omits
        // deserialize as empty collections, not null.
        var cls = JsonSerializer.Deserialize<ClassCompendiumEntry>("""
            {"Id":"7d3f6b59-2c1e-4a57-9d0e-3e6f1a0b2c4d","Name":"Wizard","HitDie":6,"PrimaryAbilities":[3],
             "SavingThrowProficiencies":[3,4],"ArmorProficiencies":[],"WeaponProficiencies":[],"ToolProficiencies":[],
             "SkillChoiceCount":2,"SkillChoiceOptions":["Arcana"],"StartingEquipment":[],"Levels":[{"Level":1,"Features":["Spellcasting"]}],
             "Subclasses":[],"SpellcastingAbility":3,"IsFullCaster":true}
            """)!;
        Assert.Equal(Ability.Intelligence, cls.SpellcastingAbility);
        Assert.Empty(cls.CantripsKnownByLevel);
        Assert.Empty(cls.OptionalFeatures);

        var dice = new DiceExpression(4, 6, DropLowest: 1);
        Assert.Equal(dice, JsonSerializer.Deserialize<DiceExpression>(JsonSerializer.Serialize(dice)));
        var negated = new NegateExpression(new CharacterValueExpression(CharacterValueKey.ProficiencyBonus));
        // Serializing through the base type RollExpression and reading it back must still yield an
        // AddExpression whose terms equal the originals.
        RollExpression roll = new AddExpression([dice, negated]);
        var read = Assert.IsType<AddExpression>(JsonSerializer.Deserialize<RollExpression>(JsonSerializer.Serialize(roll)));
        Assert.Equal(new RollExpression[] { dice, negated }, read.Terms);
    }
}
