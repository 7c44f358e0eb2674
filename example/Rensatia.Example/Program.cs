// A caller's short tour of the library: a character sheet from a progression, then a replay of
// sync operations into a fresh workspace database.
using Microsoft.Data.Sqlite;
using Rensatia;
using Rensatia.Contracts;

// A level 5 Wizard 3 / Paladin 2, with a species bonus and one ability score improvement.
var progression = new CharacterProgression
{
    BaseScores =
    {
        [Ability.Strength] = 10, [Ability.Dexterity] = 14, [Ability.Constitution] = 13,
        [Ability.Intelligence] = 15, [Ability.Wisdom] = 12, [Ability.Charisma] = 8
    },
    SpeciesAbilityIncreases = { [Ability.Intelligence] = 2, [Ability.Constitution] = 1 },
    AsiChoices = { new AbilityScoreImprovementChoice { Level = 4, AbilityIncreases = { [Ability.Intelligence] = 1 } } },
    SpellcastingAbility = Ability.Intelligence,
    SavingThrowProficiencies = { Ability.Intelligence, Ability.Wisdom },
    SkillProficiencies = { "Arcana", "History" },
    CustomSkills = { new CustomSkillEntry { Name = "Cartography", GoverningAbility = Ability.Wisdom, IsProficient = true } },
    CurrentHitPoints = 27,
    ClassLevels =
    {
        new ClassLevelEntry { Level = 1, HitPointsRolled = 6, IsFullCasterLevel = true },
        new ClassLevelEntry { Level = 2, HitPointsRolled = 4, IsFullCasterLevel = true },
        new ClassLevelEntry { Level = 3, HitPointsRolled = 4, IsFullCasterLevel = true },
        new ClassLevelEntry { Level = 4, HitPointsRolled = 6, IsHalfCasterLevel = true },
        new ClassLevelEntry { Level = 5, HitPointsRolled = 6, IsHalfCasterLevel = true }
    }
};

// SyncDerivedFields calculates the sheet and writes display strings into profile.Fields. It
// returns null only for a profile without a progression, which cannot happen here, hence the
// null-forgiving operator.
var profile = new NoteRunProfile { Progression = progression };
var calculated = CharacterProgressionService.SyncDerivedFields(profile)!;

Console.WriteLine("Run profile fields:");
foreach (var (key, value) in profile.Fields)
{
    Console.WriteLine($"  {key} = {value}");
}

// Value is the sum of the listed nonzero sources: 15 base + 2 species + 1 from the level 4
// improvement gives 18. The format +0;-0 always shows a sign.
var intelligence = calculated.AbilityScores[Ability.Intelligence];
Console.WriteLine($"Intelligence {intelligence.Value}: " +
    string.Join(", ", intelligence.Contributions.Select(c => $"{c.Label} {c.Amount:+0;-0}")));
Console.WriteLine($"Level {calculated.TotalLevel}, proficiency +{calculated.ProficiencyBonus.Value}");
// Arcana and History come from the catalog, and Cartography is appended after the catalog skills.
// Arcana works out as Intelligence +4 plus proficiency +3, which makes +7.
foreach (var skill in calculated.Skills.Where(s => s.IsProficient))
{
    Console.WriteLine($"  {skill.SkillName} ({skill.GoverningAbility}) {skill.Modifier.Value:+0;-0}");
}
// The DC and attack bonus are null without a spellcasting ability, hence ?.. With Intelligence +4
// and proficiency +3 they come out as 8 + 3 + 4 = 15 and 3 + 4 = +7.
Console.WriteLine($"Spell save DC {calculated.SpellSaveDc?.Value}, spell attack {calculated.SpellAttackBonus?.Value:+0;-0}, prepared {calculated.PreparedSpellCount}");
// Keys are slot levels. Full and half caster levels both feed this table, while pact magic is
// reported separately.
Console.WriteLine("Spell slots: " + string.Join(", ", calculated.SpellSlotsByLevel.Select(s => $"level {s.Key} x{s.Value}")));

// The provider reads from the finished sheet, so SpellcastingModifier here is the Intelligence
// modifier, +4.
var values = new CalculatedCharacterValueProvider(calculated);
Console.WriteLine($"Binding {CharacterValueKey.SpellcastingModifier} = {values.GetValue(CharacterValueKey.SpellcastingModifier)}");

// Replay a few operations into an in-memory workspace database built from the shipped schema.
using var connection = new SqliteConnection("Data Source=:memory:");
// An in-memory database lasts only while its connection is open, so the schema, the replay and the
// queries must all share this one.
connection.Open();
using (var schema = connection.CreateCommand())
{
    // The schema script is read from a Contracts folder beside the built executable and run as a
    // single command.
    schema.CommandText = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Contracts", "WorkspaceSchema.sql"));
    schema.ExecuteNonQuery();
}

// Op captures sequence, so each call numbers its operation one higher and gives it a distinct
// second in ClientTimestamp, which the applier stores as CreatedAt or UpdatedAt.
long sequence = 0;
Operation Op(EntityKind kind, string entityId, OpType type, string fieldsJson) => new()
{
    OpId = Guid.NewGuid(), WorkspaceId = "example", EntityKind = kind, EntityId = entityId, OpType = type,
    FieldsJson = fieldsJson, AuthorId = "author-1", DeviceId = "device-1", LocalSequence = ++sequence,
    ClientTimestamp = $"2026-12-14T10:00:{sequence:00}Z"
};

using (var tx = connection.BeginTransaction())
{
    // Order matters: the inn's ParentNoteId is resolved when the operation is applied, so the
    // city's location must come first. The marker's YPercent of 1.4 is clamped to 1.
    foreach (var op in new[]
    {
        Op(EntityKind.Author, "author-1", OpType.Create, """{"DisplayName":"Dungeon Master","IsLocal":true}"""),
        Op(EntityKind.Note, "note-city", OpType.Create, """{"Title":"Harbor City","Type":"Location"}"""),
        Op(EntityKind.Note, "note-inn", OpType.Create, """{"Title":"The Salty Gull","Body":"An inn."}"""),
        Op(EntityKind.Note, "note-inn", OpType.Update, """{"Body":"An inn by the docks."}"""),
        Op(EntityKind.Location, "note-city", OpType.Create, """{"Slug":"harbor-city","DisplayName":"Harbor City"}"""),
        Op(EntityKind.Location, "note-inn", OpType.Create, """{"ParentNoteId":"note-city","Slug":"salty-gull","DisplayName":"The Salty Gull"}"""),
        Op(EntityKind.Link, "note-inn|note-city|located-in", OpType.Create, "{}"),
        Op(EntityKind.Map, "map-1", OpType.Create, """{"Title":"Harbor","NoteId":"note-city","ImageWidth":1024,"ImageHeight":768}"""),
        Op(EntityKind.MapMarker, "marker-1", OpType.Create, """{"MapId":"map-1","Title":"Inn","XPercent":0.25,"YPercent":1.4}"""),
        Op(EntityKind.ItemDelivery, "delivery-1", OpType.Create, """{"characterNoteId":"note-hero","itemName":"Potion of Healing"}"""),
        Op(EntityKind.ItemDelivery, "delivery-1", OpType.Update, """{"acceptedAt":"2026-12-14T11:00:00Z"}""")
    })
    {
        // Apply joins the caller's transaction, so the writes commit together. If an exception is
        // thrown before Commit, disposing tx rolls all of them back.
        OperationApplier.Apply(connection, tx, op);
    }
    tx.Commit();
}

void Print(string sql)
{
    using var query = connection.CreateCommand();
    query.CommandText = sql;
    using var reader = query.ExecuteReader();
    while (reader.Read())
    {
        Console.WriteLine("  " + string.Join(" | ", Enumerable.Range(0, reader.FieldCount)
            .Select(i => $"{reader.GetName(i)}={(reader.IsDBNull(i) ? "NULL" : reader.GetValue(i))}")));
    }
}

Console.WriteLine("Workspace rows:");
Print("SELECT Id, DisplayName, IsLocal FROM Authors;");
// The inn keeps its title, and its Body and UpdatedAt come from the fourth operation, its update.
Print("SELECT Id, Title, Body, UpdatedAt FROM Notes;");
Print("SELECT LocationId, NoteId, ParentLocationId, DisplayName FROM Locations;");
Print("SELECT FromNoteId, ToNoteId, Relation FROM Links;");
Print("SELECT Id, Title, NoteId, ImageWidth, ImageHeight FROM Maps;");
Print("SELECT Id, MapId, Title, XPercent, YPercent FROM MapMarkers;");
// DeliveredAt is the create operation's timestamp because no deliveredAt field was sent.
Print("SELECT Id, ItemName, DeliveredAt, AcceptedAt FROM PendingDeliveries;");
