/*
 * Replays hand-written operations through OperationApplier into an in-memory SQLite database built
 * from the shipped workspace schema, then reads the rows back as bar-joined strings to check each
 * entity kind. Apply numbers operations 1, 2, 3 and stamps them t1, t2, t3, which is how the
 * expected CreatedAt, UpdatedAt, DeletedAt and DeliveredAt values are predicted. Each Apply
 * commits its own transaction.
 */
using System.Text.Json;
using Microsoft.Data.Sqlite;
using Rensatia.Contracts;

namespace Rensatia.Tests;

public sealed class OperationApplierTests : IDisposable
{
    /// <summary>
    /// xUnit creates a new instance for each test, so every test gets its own empty database, which
    /// is gone once Dispose closes the connection.
    /// </summary>
    private readonly SqliteConnection _connection = new("Data Source=:memory:");
    private long _sequence;

    public OperationApplierTests()
    {
        _connection.Open();
        using var schema = _connection.CreateCommand();
        schema.CommandText = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Contracts", "WorkspaceSchema.sql"));
        schema.ExecuteNonQuery();
    }

    public void Dispose() => _connection.Dispose();

    private void Apply(EntityKind kind, string entityId, OpType type, string fieldsJson = "{}")
    {
        // Incremented before the operation is built, so the first operation is sequence 1 with
        // timestamp t1.
        _sequence++;
        // If Apply throws, the transaction is disposed without Commit and rolls back, which the
        // malformed-JSON test relies on.
        using var tx = _connection.BeginTransaction();
        OperationApplier.Apply(_connection, tx, new Operation
        {
            OpId = Guid.NewGuid(),
            WorkspaceId = "w",
            EntityKind = kind,
            EntityId = entityId,
            OpType = type,
            FieldsJson = fieldsJson,
            AuthorId = "a",
            DeviceId = "d",
            LocalSequence = _sequence,
            ClientTimestamp = $"t{_sequence}"
        });
        tx.Commit();
    }

    private List<string> Rows(string sql)
    {
        using var query = _connection.CreateCommand();
        query.CommandText = sql;
        using var reader = query.ExecuteReader();
        var rows = new List<string>();
        while (reader.Read())
        {
            // Invariant culture keeps decimals like 0.5 independent of the machine's culture.
            // Booleans read back as 0 or 1, and database nulls print as NULL.
            rows.Add(string.Join("|", Enumerable.Range(0, reader.FieldCount)
                .Select(i => reader.IsDBNull(i) ? "NULL" : Convert.ToString(reader.GetValue(i), System.Globalization.CultureInfo.InvariantCulture))));
        }
        return rows;
    }

    [Fact]
    public void Apply_replays_a_log_into_the_workspace()
    {
        Apply(EntityKind.Author, "a1", OpType.Create, """{"DisplayName":"Ann"}""");
        Apply(EntityKind.Note, "n1", OpType.Create, """{"Title":"Inn","Body":"old"}""");
        Apply(EntityKind.Note, "n1", OpType.Update, """{"Body":"new"}""");
        Apply(EntityKind.ItemDelivery, "d1", OpType.Create, """{"itemName":"Rope"}""");
        Apply(EntityKind.ItemDelivery, "d1", OpType.Update, """{"acceptedAt":"later"}""");

        Assert.Equal(new[] { "a1|Ann|t1" }, Rows("SELECT Id, DisplayName, CreatedAt FROM Authors"));
        // The update changes only Body and sets UpdatedAt to t3, while Title and CreatedAt t2
        // stay.
        Assert.Equal(new[] { "n1|Inn|new|0|t2|t3" }, Rows("SELECT Id, Title, Body, IsDeleted, CreatedAt, UpdatedAt FROM Notes"));
        // DeliveredAt falls back to the create operation's timestamp t4, and DeclinedAt stays
        // NULL.
        Assert.Equal(new[] { "d1|Rope|t4|later|NULL" }, Rows("SELECT Id, ItemName, DeliveredAt, AcceptedAt, DeclinedAt FROM PendingDeliveries"));
    }

    [Fact]
    public void Note_updates_write_only_present_fields_and_bump_UpdatedAt()
    {
        Apply(EntityKind.Note, "n1", OpType.Create, """{"Title":"A","Keywords":"k","IsPrivate":true,"UpdatedAt":"u"}""");
        // A second Create acts as an upsert. The lowercase "title" still matches and Keywords,
        // which is absent, stays "k". The non-boolean IsPrivate is stored as 0. UpdatedAt from the
        // JSON is ignored in favor of the operation's t2.
        Apply(EntityKind.Note, "n1", OpType.Create, """{"title":"B","IsPrivate":"yes","UpdatedAt":"ignored"}""");
        Assert.Equal(new[] { "B|k|0|t2" }, Rows("SELECT Title, Keywords, IsPrivate, UpdatedAt FROM Notes"));

        // An unknown field and an empty FieldsJson change nothing, not even UpdatedAt.
        Apply(EntityKind.Note, "n1", OpType.Update, """{"Unknown":"x"}""");
        Apply(EntityKind.Note, "n1", OpType.Update, "");
        Assert.Equal(new[] { "B|t2" }, Rows("SELECT Title, UpdatedAt FROM Notes"));
    }

    [Fact]
    public void Note_delete_is_soft_and_restore_brings_it_back()
    {
        Apply(EntityKind.Note, "n1", OpType.Create, """{"Title":"A"}""");
        Apply(EntityKind.Note, "n1", OpType.Delete);
        // Delete is soft: IsDeleted becomes 1, and DeletedAt and UpdatedAt both take t2.
        Assert.Equal(new[] { "A|1|t2|t2" }, Rows("SELECT Title, IsDeleted, DeletedAt, UpdatedAt FROM Notes"));

        Apply(EntityKind.Note, "n1", OpType.Restore);
        // Restore clears IsDeleted and DeletedAt but does not bump UpdatedAt.
        Assert.Equal(new[] { "A|0|NULL||t2" }, Rows("SELECT Title, IsDeleted, DeletedAt, DeletedGroupId, UpdatedAt FROM Notes"));
    }

    [Fact]
    public void Author_upsert_keeps_the_first_CreatedAt_and_delete_removes_it()
    {
        Apply(EntityKind.Author, "a1", OpType.Create, """{"DisplayName":"Ann","CreatedAt":"c1","IsLocal":true}""");
        Apply(EntityKind.Author, "a1", OpType.Update, """{"DisplayName":"Anna","CreatedAt":"c2"}""");
        // The upsert keeps the first CreatedAt, c1, and ignores c2. IsLocal, omitted in the
        // update, falls back to 0.
        Assert.Equal(new[] { "Anna|c1|0" }, Rows("SELECT DisplayName, CreatedAt, IsLocal FROM Authors"));

        // Unlike notes, authors are removed outright.
        Apply(EntityKind.Author, "a1", OpType.Delete);
        Assert.Empty(Rows("SELECT Id FROM Authors"));
    }

    [Fact]
    public void Location_parent_is_resolved_by_note_id_at_apply_time()
    {
        Apply(EntityKind.Location, "orphan", OpType.Create, """{"ParentNoteId":"city","Slug":"o"}""");
        Apply(EntityKind.Location, "city", OpType.Create, """{"Slug":"c","DisplayName":"City"}""");
        Apply(EntityKind.Location, "inn", OpType.Create, """{"ParentNoteId":"city","Slug":"i"}""");
        // The orphan's parent did not exist yet, so it stays NULL and is not fixed later. The inn
        // finds the city's LocationId, which is 2.
        Assert.Equal(new[] { "orphan|NULL", "city|NULL", "inn|2" }, Rows("SELECT NoteId, ParentLocationId FROM Locations ORDER BY LocationId"));

        // An update without ParentNoteId clears the parent.
        Apply(EntityKind.Location, "inn", OpType.Update, """{"Slug":"inn"}""");
        Apply(EntityKind.Location, "orphan", OpType.Delete);
        Assert.Equal(new[] { "city|NULL|c", "inn|NULL|inn" }, Rows("SELECT NoteId, ParentLocationId, Slug FROM Locations ORDER BY LocationId"));
    }

    [Fact]
    public void Link_and_alias_replays_are_ignored_and_split_on_the_first_bars()
    {
        // Only the first two bars split the id, so the relation is "x|y". A replayed create is
        // ignored, so only t1 remains. An id without bars leaves ToNoteId and Relation empty.
        Apply(EntityKind.Link, "a|b|x|y", OpType.Create);
        Apply(EntityKind.Link, "a|b|x|y", OpType.Create);
        Apply(EntityKind.Link, "a", OpType.Create);
        // The alias keeps everything after the first bar, "a|b", and the replay adds no second
        // row.
        Apply(EntityKind.Alias, "n1|a|b", OpType.Create);
        Apply(EntityKind.Alias, "n1|a|b", OpType.Create);
        Assert.Equal(new[] { "a|b|x|y|t1", "a|||t3" }, Rows("SELECT FromNoteId, ToNoteId, Relation, CreatedAt FROM Links ORDER BY CreatedAt"));
        Assert.Equal(new[] { "1|n1|a|b" }, Rows("SELECT Id, NoteId, Alias FROM NoteAliases"));

        // Deleting by the same packed id removes only that link, so the "a" link remains.
        Apply(EntityKind.Link, "a|b|x|y", OpType.Delete);
        Apply(EntityKind.Alias, "n1|a|b", OpType.Delete);
        Assert.Single(Rows("SELECT 1 FROM Links"));
        Assert.Empty(Rows("SELECT 1 FROM NoteAliases"));
    }

    [Fact]
    public void Map_stores_a_missing_NoteId_as_null_and_updates_by_json_kind()
    {
        Apply(EntityKind.Map, "m1", OpType.Create, """{"Title":"World","ImageWidth":800}""");
        // A missing NoteId becomes NULL, a missing ImageHeight becomes 0, and MapType and
        // Visibility take Region and Public.
        Assert.Equal(new[] { "World|NULL|800|0|Region|Public|t1" }, Rows("SELECT Title, NoteId, ImageWidth, ImageHeight, MapType, Visibility, UpdatedAt FROM Maps"));

        // Values are written by their JSON kind. The boolean for Description does not come through
        // as text, and an explicit null Title stores NULL and sets UpdatedAt to t3.
        Apply(EntityKind.Map, "m1", OpType.Update, """{"NoteId":"n1","ImageHeight":600,"Description":true}""");
        Apply(EntityKind.Map, "m1", OpType.Update, """{"Title":null}""");
        Assert.Equal(new[] { "NULL|n1|600||t3" }, Rows("SELECT Title, NoteId, ImageHeight, Description, UpdatedAt FROM Maps"));

        Apply(EntityKind.Map, "m1", OpType.Delete);
        Assert.Empty(Rows("SELECT 1 FROM Maps"));
    }

    [Fact]
    public void Marker_coordinates_are_clamped_on_insert_and_update()
    {
        // 1.7 clamps to 1 and -0.2 clamps to 0. Missing coordinates default to 0.5, and a missing
        // LayerId is NULL.
        Apply(EntityKind.MapMarker, "k1", OpType.Create, """{"MapId":"m1","XPercent":1.7,"YPercent":-0.2}""");
        Apply(EntityKind.MapMarker, "k2", OpType.Create, """{"MapId":"m1","LayerId":"l1"}""");
        Assert.Equal(new[] { "k1|1|0|NULL", "k2|0.5|0.5|l1" }, Rows("SELECT Id, XPercent, YPercent, LayerId FROM MapMarkers ORDER BY Id"));

        // A string coordinate becomes 0 and 3 clamps to 1. A null LayerId clears it, the
        // non-numeric MarkerSize becomes 0, and true becomes 1.
        Apply(EntityKind.MapMarker, "k2", OpType.Update, """{"XPercent":"left","YPercent":3,"LayerId":null,"MarkerSize":"big","ShowLabel":true}""");
        Assert.Equal(new[] { "0|1|NULL|0|1|t3" }, Rows("SELECT XPercent, YPercent, LayerId, MarkerSize, ShowLabel, UpdatedAt FROM MapMarkers WHERE Id = 'k2'"));

        Apply(EntityKind.MapMarker, "k1", OpType.Delete);
        Assert.Single(Rows("SELECT 1 FROM MapMarkers"));
    }

    [Fact]
    public void Scene_metadata_and_branch_upserts_reset_omitted_fields()
    {
        // These upserts replace the whole row, so fields left out of the update fall back to
        // defaults: OrderIndex becomes 0, DmNotes NULL, BranchType Default and Label NULL.
        Apply(EntityKind.SceneMetadata, "s1", OpType.Create, """{"NoteId":"n1","Title":"Ambush","OrderIndex":2,"DmNotes":"hidden"}""");
        Apply(EntityKind.SceneMetadata, "s1", OpType.Update, """{"Title":"Ambush!"}""");
        Apply(EntityKind.SceneBranch, "b1", OpType.Create, """{"FromSceneId":"s1","ToSceneId":"s2","BranchType":"Fail","Label":"lost"}""");
        Apply(EntityKind.SceneBranch, "b1", OpType.Update, """{"FromSceneId":"s1"}""");

        Assert.Equal(new[] { "s1||Ambush!|0|NULL" }, Rows("SELECT SceneId, NoteId, Title, OrderIndex, DmNotes FROM SceneMetadata"));
        Assert.Equal(new[] { "b1|s1||Default|NULL" }, Rows("SELECT Id, FromSceneId, ToSceneId, BranchType, Label FROM SceneBranches"));

        Apply(EntityKind.SceneMetadata, "s1", OpType.Delete);
        Apply(EntityKind.SceneBranch, "b1", OpType.Delete);
        Assert.Empty(Rows("SELECT 1 FROM SceneMetadata UNION ALL SELECT 1 FROM SceneBranches"));
    }

    [Fact]
    public void Delivery_keeps_its_first_create_and_a_recorded_decision()
    {
        // The second Create is ignored, so Rope and day1 stay. A null acceptedAt does not clear
        // day2, and declinedAt day3 is still written.
        Apply(EntityKind.ItemDelivery, "d1", OpType.Create, """{"itemName":"Rope","deliveredAt":"day1"}""");
        Apply(EntityKind.ItemDelivery, "d1", OpType.Create, """{"itemName":"Sword"}""");
        Apply(EntityKind.ItemDelivery, "d1", OpType.Update, """{"acceptedAt":"day2"}""");
        Apply(EntityKind.ItemDelivery, "d1", OpType.Update, """{"acceptedAt":null,"declinedAt":"day3"}""");

        Assert.Equal(new[] { "Rope|day1|day2|day3" }, Rows("SELECT ItemName, DeliveredAt, AcceptedAt, DeclinedAt FROM PendingDeliveries"));
    }

    [Fact]
    public void Compendium_entries_are_written_nowhere_and_unhandled_kinds_are_reported()
    {
        // The applier reports to Console.Error, so the error stream is captured here and restored
        // in finally so that later tests see the real stream.
        var error = new StringWriter();
        var original = Console.Error;
        Console.SetError(error);
        try
        {
            // A compendium entry writes nothing and reports nothing.
            Apply(EntityKind.CompendiumEntry, "c1", OpType.Create, """{"Name":"Rope"}""");
            Assert.Equal("", error.ToString());
            Apply(EntityKind.NoteBodyText, "n1", OpType.Update, """{"Body":"x"}""");
        }
        finally
        {
            Console.SetError(original);
        }

        Assert.Contains("no handler for EntityKind 'NoteBodyText'", error.ToString());
        // sqlite_sequence is SQLite's own table, so it is left out of the check that every
        // workspace table stays empty.
        var tables = Rows("SELECT name FROM sqlite_master WHERE type = 'table' AND name <> 'sqlite_sequence'");
        Assert.All(tables, table => Assert.Empty(Rows($"SELECT 1 FROM {table}")));
    }

    [Fact]
    public void Malformed_fields_json_reaches_the_caller()
    {
        // Truncated JSON raises a JsonException or a subclass of it. A JSON array instead of an
        // object raises InvalidOperationException, and neither failure commits a row.
        Assert.ThrowsAny<JsonException>(() => Apply(EntityKind.Note, "n1", OpType.Create, "{\"Title\":"));
        Assert.Throws<InvalidOperationException>(() => Apply(EntityKind.Note, "n1", OpType.Create, "[1]"));
        Assert.Empty(Rows("SELECT 1 FROM Notes"));
    }
}
