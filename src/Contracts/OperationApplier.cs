/*
 * Replays logged change operations into a local SQLite database. Apply parses the operation's JSON
 * field bag once into a case-insensitive dictionary, then dispatches on EntityKind to one handler
 * per table. Each handler runs its commands on the caller's connection and transaction, and reads
 * values only through the typed getters, which fall back to defaults when a key is absent or has
 * the wrong JSON kind. Handlers use upserts, INSERT OR IGNORE, insert-if-absent checks through
 * RowExists, or partial UPDATEs built only from the keys present, so a repeated operation does not
 * fail on rows that already exist. The caller owns the transaction and decides whether it commits
 * or rolls back.
 */
using System.Text.Json;
using Microsoft.Data.Sqlite;

namespace Rensatia.Contracts;

/// <summary>
/// Applies a single <see cref="Operation"/> to a SQLite connection inside an existing transaction.
/// Idempotent where it matters (see method notes) so replaying the full log does not error.
/// </summary>
public static class OperationApplier
{
    /// <summary>
    /// Fields are parsed before dispatch, so malformed JSON throws here before any SQL runs for
    /// this operation. The Link and Alias handlers take no fields because their whole key is
    /// encoded in EntityId.
    /// </summary>
    public static void Apply(SqliteConnection conn, SqliteTransaction tx, Operation op)
    {
        var fields = ParseFields(op.FieldsJson);

        switch (op.EntityKind)
        {
            case EntityKind.Author:
                ApplyAuthor(conn, tx, op, fields);
                break;
            case EntityKind.Note:
                ApplyNote(conn, tx, op, fields);
                break;
            case EntityKind.Location:
                ApplyLocation(conn, tx, op, fields);
                break;
            case EntityKind.Link:
                ApplyLink(conn, tx, op);
                break;
            case EntityKind.Alias:
                ApplyAlias(conn, tx, op);
                break;
            case EntityKind.Map:
                ApplyMap(conn, tx, op, fields);
                break;
            case EntityKind.MapMarker:
                ApplyMapMarker(conn, tx, op, fields);
                break;
            case EntityKind.SceneMetadata:
                ApplySceneMetadata(conn, tx, op, fields);
                break;
            case EntityKind.SceneBranch:
                ApplySceneBranch(conn, tx, op, fields);
                break;
            case EntityKind.ItemDelivery:
                ApplyItemDelivery(conn, tx, op, fields);
                break;
            // CompendiumEntry operations are accepted but produce no database write here, and
            // unlike the default branch they log nothing.
            case EntityKind.CompendiumEntry:
                break;
            default:
                // Unknown kinds are written to standard error with their OpId and skipped instead
                // of throwing, so one unrecognized operation does not abort the caller's
                // transaction.
                Console.Error.WriteLine($"OperationApplier: no handler for EntityKind '{op.EntityKind}' (OpId {op.OpId}) -- skipped.");
                break;
        }
    }

    private static Dictionary<string, JsonElement> ParseFields(string fieldsJson)
    {
        // Case-insensitive keys let a lookup for "Title" match a payload key "title", and
        // ItemDelivery's camelCase keys resolve the same way; if two keys differ only in case, the
        // later one in the JSON wins.
        var dict = new Dictionary<string, JsonElement>(StringComparer.OrdinalIgnoreCase);
        // Null, empty or whitespace JSON yields an empty dictionary, so every getter returns its
        // fallback; a Delete with no payload therefore parses without error.
        if (string.IsNullOrWhiteSpace(fieldsJson))
        {
            return dict;
        }

        using var doc = JsonDocument.Parse(fieldsJson);
        // EnumerateObject throws InvalidOperationException when the root is not a JSON object, for
        // example an array.
        foreach (var prop in doc.RootElement.EnumerateObject())
        {
            // Clone detaches each value from the document, which is disposed when this method
            // returns; without it, later reads would throw ObjectDisposedException.
            dict[prop.Name] = prop.Value.Clone();
        }

        return dict;
    }

    private static string GetString(Dictionary<string, JsonElement> fields, string key, string fallback = "")
    {
        // Only a JSON string counts here: a present number, boolean or null yields the fallback,
        // so {"Title": 5} gives "".
        return fields.TryGetValue(key, out var el) && el.ValueKind == JsonValueKind.String ? el.GetString() ?? fallback : fallback;
    }

    private static string? GetNullableString(Dictionary<string, JsonElement> fields, string key)
    {
        if (!fields.TryGetValue(key, out var el))
        {
            return null;
        }

        // An absent key and an explicit null both return null. There is no kind check, so a number
        // or boolean under this key makes JsonElement.GetString throw InvalidOperationException
        // rather than fall back.
        return el.ValueKind == JsonValueKind.Null ? null : el.GetString();
    }

    private static bool GetBool(Dictionary<string, JsonElement> fields, string key, bool fallback = false)
    {
        // Only the literals true and false are read; the string "true" or the number 1 returns the
        // fallback.
        return fields.TryGetValue(key, out var el) && (el.ValueKind == JsonValueKind.True || el.ValueKind == JsonValueKind.False) ? el.GetBoolean() : fallback;
    }

    private static double GetDouble(Dictionary<string, JsonElement> fields, string key, double fallback = 0)
    {
        // Any JSON number is accepted, integers included, but a numeric string such as "0.4"
        // returns the fallback.
        return fields.TryGetValue(key, out var el) && el.ValueKind == JsonValueKind.Number ? el.GetDouble() : fallback;
    }

    private static int GetInt(Dictionary<string, JsonElement> fields, string key, int fallback = 0)
    {
        // GetInt32 throws FormatException when the number is not a whole value in Int32 range,
        // such as 12.5, so that input aborts the operation instead of falling back.
        return fields.TryGetValue(key, out var el) && el.ValueKind == JsonValueKind.Number ? el.GetInt32() : fallback;
    }

    /// <summary>
    /// ExecuteScalar returns null when the SELECT yields no row, which is what the result is tested
    /// against. Because the query runs in tx, rows written earlier in the same transaction count as
    /// existing.
    /// </summary>
    private static bool RowExists(SqliteConnection conn, SqliteTransaction tx, string table, string keyColumn, string keyValue)
    {
        using var cmd = conn.CreateCommand();
        // Microsoft.Data.Sqlite requires a command's Transaction to be set while the connection
        // has an open transaction; otherwise execution throws InvalidOperationException. Every
        // command in this class sets it for this reason.
        cmd.Transaction = tx;
        cmd.CommandText = $"SELECT 1 FROM {table} WHERE {keyColumn} = @id LIMIT 1;";
        cmd.Parameters.AddWithValue("@id", keyValue);
        return cmd.ExecuteScalar() != null;
    }

    private static void ApplyItemDelivery(SqliteConnection conn, SqliteTransaction tx, Operation op, Dictionary<string, JsonElement> fields)
    {
        // Only Update modifies an existing row. Every other OpType, Delete included, goes through
        // the insert-if-absent branch.
        switch (op.OpType)
        {
            case OpType.Update:
            {
                using var upd = conn.CreateCommand();
                upd.Transaction = tx;
                // COALESCE keeps the stored value when the parameter is NULL. An Update that omits
                // acceptedAt or sends it as null therefore leaves AcceptedAt unchanged, and this
                // path can set the timestamps but cannot clear them. An Update for an Id with no
                // row changes nothing and raises no error.
                upd.CommandText = """
UPDATE PendingDeliveries
SET AcceptedAt = COALESCE(@acceptedAt, AcceptedAt),
    DeclinedAt = COALESCE(@declinedAt, DeclinedAt)
WHERE Id = @id;
""";
                upd.Parameters.AddWithValue("@id", op.EntityId);
                // Casting to object gives ?? a common type, so a missing string binds
                // DBNull.Value, which COALESCE then treats as keep-existing.
                upd.Parameters.AddWithValue("@acceptedAt", GetNullableString(fields, "acceptedAt") ?? (object)DBNull.Value);
                upd.Parameters.AddWithValue("@declinedAt", GetNullableString(fields, "declinedAt") ?? (object)DBNull.Value);
                upd.ExecuteNonQuery();
                break;
            }
            default:
            {
                // Checking first instead of upserting means a replayed create, even one carrying
                // different fields, leaves the first stored delivery untouched.
                if (RowExists(conn, tx, "PendingDeliveries", "Id", op.EntityId))
                {
                    break; // never overwrite an existing delivery row on a replay
                }

                using var ins = conn.CreateCommand();
                ins.Transaction = tx;
                ins.CommandText = """
INSERT INTO PendingDeliveries (Id, CharacterNoteId, ItemCompendiumId, ItemName, DmMessage, DeliveredAt)
VALUES (@id, @characterNoteId, @itemCompendiumId, @itemName, @dmMessage, @deliveredAt);
""";
                ins.Parameters.AddWithValue("@id", op.EntityId);
                ins.Parameters.AddWithValue("@characterNoteId", GetString(fields, "characterNoteId", ""));
                ins.Parameters.AddWithValue("@itemCompendiumId", GetString(fields, "itemCompendiumId", ""));
                ins.Parameters.AddWithValue("@itemName", GetString(fields, "itemName", ""));
                ins.Parameters.AddWithValue("@dmMessage", GetString(fields, "dmMessage", ""));
                // DeliveredAt falls back to the operation's client timestamp, so a payload without
                // deliveredAt still records a time.
                ins.Parameters.AddWithValue("@deliveredAt", GetString(fields, "deliveredAt", op.ClientTimestamp));
                ins.ExecuteNonQuery();
                break;
            }
        }
    }

    private static void ApplyAuthor(SqliteConnection conn, SqliteTransaction tx, Operation op, Dictionary<string, JsonElement> fields)
    {
        // Author deletes remove the row outright. Any other OpType upserts the author by Id.
        if (op.OpType == OpType.Delete)
        {
            using var del = conn.CreateCommand();
            del.Transaction = tx;
            del.CommandText = "DELETE FROM Authors WHERE Id = @id;";
            del.Parameters.AddWithValue("@id", op.EntityId);
            del.ExecuteNonQuery();
            return;
        }

        using var upsert = conn.CreateCommand();
        upsert.Transaction = tx;
        // On conflict only DisplayName and IsLocal are overwritten, so CreatedAt keeps its first
        // value: replaying a create that carries CreatedAt T2 over a row created at T1 leaves T1.
        upsert.CommandText = """
INSERT INTO Authors (Id, DisplayName, CreatedAt, IsLocal)
VALUES (@id, @displayName, @createdAt, @isLocal)
ON CONFLICT(Id) DO UPDATE SET
  DisplayName = excluded.DisplayName,
  IsLocal = excluded.IsLocal;
""";
        upsert.Parameters.AddWithValue("@id", op.EntityId);
        upsert.Parameters.AddWithValue("@displayName", GetString(fields, "DisplayName", ""));
        upsert.Parameters.AddWithValue("@createdAt", GetString(fields, "CreatedAt", op.ClientTimestamp));
        // SQLite has no boolean type, so flags are stored as 1 or 0; a missing or non-boolean
        // IsLocal stores 0.
        upsert.Parameters.AddWithValue("@isLocal", GetBool(fields, "IsLocal") ? 1 : 0);
        upsert.ExecuteNonQuery();
    }

    // Deletes are soft (IsDeleted flag) so a Restore can bring the note back. Creates on an existing row
    // only update the fields that are present.
    private static void ApplyNote(SqliteConnection conn, SqliteTransaction tx, Operation op, Dictionary<string, JsonElement> fields)
    {
        if (op.OpType == OpType.Delete)
        {
            // DeletedAt and UpdatedAt both take the client timestamp. Deleting an Id that has no
            // row updates nothing.
            using var del = conn.CreateCommand();
            del.Transaction = tx;
            del.CommandText = """
UPDATE Notes
SET IsDeleted = 1, DeletedAt = @deletedAt, UpdatedAt = @deletedAt
WHERE Id = @id;
""";
            del.Parameters.AddWithValue("@id", op.EntityId);
            del.Parameters.AddWithValue("@deletedAt", op.ClientTimestamp);
            del.ExecuteNonQuery();
            return;
        }

        if (op.OpType == OpType.Restore)
        {
            using var restore = conn.CreateCommand();
            restore.Transaction = tx;
            // Clears all three deletion markers, DeletedGroupId included, but does not touch
            // UpdatedAt.
            restore.CommandText = "UPDATE Notes SET IsDeleted = 0, DeletedAt = NULL, DeletedGroupId = '' WHERE Id = @id;";
            restore.Parameters.AddWithValue("@id", op.EntityId);
            restore.ExecuteNonQuery();
            return;
        }

        // Every OpType other than Delete and Restore reaches this point. Whether it inserts or
        // partially updates depends only on whether the row exists, not on whether the operation
        // was a create.
        if (!RowExists(conn, tx, "Notes", "Id", op.EntityId))
        {
            using var ins = conn.CreateCommand();
            ins.Transaction = tx;
            ins.CommandText = """
INSERT INTO Notes (Id, Title, Body, BodyRichText, Type, Keywords, RunProfileJson, IsPrivate, CreatedAt, UpdatedAt)
VALUES (@id, @title, @body, @bodyRichText, @type, @keywords, @runProfileJson, @isPrivate, @createdAt, @updatedAt);
""";
            ins.Parameters.AddWithValue("@id", op.EntityId);
            ins.Parameters.AddWithValue("@title", GetString(fields, "Title", ""));
            ins.Parameters.AddWithValue("@body", GetString(fields, "Body", ""));
            ins.Parameters.AddWithValue("@bodyRichText", GetString(fields, "BodyRichText", ""));
            // When absent, Type defaults to "Note" and IsPrivate to 0, while CreatedAt and
            // UpdatedAt default to the client timestamp.
            ins.Parameters.AddWithValue("@type", GetString(fields, "Type", "Note"));
            ins.Parameters.AddWithValue("@keywords", GetString(fields, "Keywords", ""));
            ins.Parameters.AddWithValue("@runProfileJson", GetString(fields, "RunProfileJson", ""));
            ins.Parameters.AddWithValue("@isPrivate", GetBool(fields, "IsPrivate") ? 1 : 0);
            ins.Parameters.AddWithValue("@createdAt", GetString(fields, "CreatedAt", op.ClientTimestamp));
            ins.Parameters.AddWithValue("@updatedAt", GetString(fields, "UpdatedAt", op.ClientTimestamp));
            ins.ExecuteNonQuery();
            return;
        }

        // The UPDATE text is built only from the keys present in the payload, so columns the
        // operation did not mention keep their stored values.
        var sets = new List<string>();
        using var upd = conn.CreateCommand();
        upd.Transaction = tx;

        // Presence is tested with ContainsKey, so a key sent as null or as a number still produces
        // a SET: a text column becomes "" and the flag becomes 0. Each parameter is named after
        // its field, giving one distinct parameter per column.
        void AddSet(string column, string field, bool isText = true)
        {
            if (!fields.ContainsKey(field))
            {
                return;
            }

            var param = "@" + field;
            sets.Add(column + " = " + param);
            if (isText)
            {
                upd.Parameters.AddWithValue(param, GetString(fields, field, ""));
                return;
            }

            upd.Parameters.AddWithValue(param, GetBool(fields, field) ? 1 : 0);
        }

        AddSet("Title", "Title");
        AddSet("Body", "Body");
        AddSet("BodyRichText", "BodyRichText");
        AddSet("Type", "Type");
        AddSet("Keywords", "Keywords");
        AddSet("RunProfileJson", "RunProfileJson");
        AddSet("IsPrivate", "IsPrivate", isText: false);

        // An operation carrying none of the known fields issues no UPDATE at all, so UpdatedAt is
        // not bumped either.
        if (sets.Count == 0)
        {
            return;
        }

        // UpdatedAt always comes from the client timestamp here. A payload UpdatedAt key is
        // ignored because AddSet is never called for it.
        sets.Add("UpdatedAt = @updatedAt");
        upd.Parameters.AddWithValue("@updatedAt", op.ClientTimestamp);
        upd.Parameters.AddWithValue("@id", op.EntityId);
        // Example: fields {"Title":"Inn","IsPrivate":true} build UPDATE Notes SET Title = @Title,
        // IsPrivate = @IsPrivate, UpdatedAt = @updatedAt WHERE Id = @id, binding 'Inn' and 1.
        upd.CommandText = "UPDATE Notes SET " + string.Join(", ", sets) + " WHERE Id = @id;";
        upd.ExecuteNonQuery();
    }

    private static void ApplyLocation(SqliteConnection conn, SqliteTransaction tx, Operation op, Dictionary<string, JsonElement> fields)
    {
        // Locations are keyed by the owning note's id in NoteId, not by LocationId; EntityId is
        // that note id for both the delete and the upsert.
        if (op.OpType == OpType.Delete)
        {
            using var del = conn.CreateCommand();
            del.Transaction = tx;
            del.CommandText = "DELETE FROM Locations WHERE NoteId = @noteId;";
            del.Parameters.AddWithValue("@noteId", op.EntityId);
            del.ExecuteNonQuery();
            return;
        }

        long? parentLocationId = null;
        // The parent arrives as a note id and is translated into the parent's LocationId, because
        // the table stores parents by LocationId.
        var parentNoteId = GetNullableString(fields, "ParentNoteId");
        if (!string.IsNullOrWhiteSpace(parentNoteId))
        {
            using var lookup = conn.CreateCommand();
            lookup.Transaction = tx;
            lookup.CommandText = "SELECT LocationId FROM Locations WHERE NoteId = @pid LIMIT 1;";
            lookup.Parameters.AddWithValue("@pid", parentNoteId);
            // The lookup runs in tx, so a parent upserted earlier in the same transaction is
            // found. If the parent has no Locations row yet, ParentLocationId is stored as NULL by
            // this call.
            var result = lookup.ExecuteScalar();
            if (result != null && result != DBNull.Value)
            {
                // ExecuteScalar returns SQLite INTEGER values as Int64, which is why the unboxing
                // cast is to long.
                parentLocationId = (long)result;
            }
        }

        using var upsert = conn.CreateCommand();
        upsert.Transaction = tx;
        // Every upsert rewrites the parent, slug and display name, so an operation without
        // ParentNoteId or Slug sets them to NULL or "".
        upsert.CommandText = """
INSERT INTO Locations (NoteId, ParentLocationId, Slug, DisplayName)
VALUES (@noteId, @parentLocationId, @slug, @displayName)
ON CONFLICT(NoteId) DO UPDATE SET
  ParentLocationId = excluded.ParentLocationId,
  Slug = excluded.Slug,
  DisplayName = excluded.DisplayName;
""";
        upsert.Parameters.AddWithValue("@noteId", op.EntityId);
        upsert.Parameters.AddWithValue("@parentLocationId", (object?)parentLocationId ?? DBNull.Value);
        upsert.Parameters.AddWithValue("@slug", GetString(fields, "Slug", ""));
        upsert.Parameters.AddWithValue("@displayName", GetString(fields, "DisplayName", ""));
        upsert.ExecuteNonQuery();
    }

    private static (string FromNoteId, string ToNoteId, string Relation) ParseLinkEntityId(string entityId)
    {
        // Split with a count of 3 keeps any further '|' inside the relation: "a|b|rel|x" gives
        // ("a", "b", "rel|x"), while "a|b" gives an empty relation. String.Split always returns at
        // least one element, so the first part is at least "".
        var parts = entityId.Split('|', 3);
        return (parts.Length > 0 ? parts[0] : "", parts.Length > 1 ? parts[1] : "", parts.Length > 2 ? parts[2] : "");
    }

    // Links have no surrogate id: the EntityId is "from|to|relation", and INSERT OR IGNORE keeps replays harmless.
    private static void ApplyLink(SqliteConnection conn, SqliteTransaction tx, Operation op)
    {
        var (fromNoteId, toNoteId, relation) = ParseLinkEntityId(op.EntityId);

        if (op.OpType == OpType.Delete)
        {
            // The delete matches all three columns, so removing one relation between two notes
            // leaves their other relations in place.
            using var del = conn.CreateCommand();
            del.Transaction = tx;
            del.CommandText = "DELETE FROM Links WHERE FromNoteId = @from AND ToNoteId = @to AND Relation = @rel;";
            del.Parameters.AddWithValue("@from", fromNoteId);
            del.Parameters.AddWithValue("@to", toNoteId);
            del.Parameters.AddWithValue("@rel", relation);
            del.ExecuteNonQuery();
            return;
        }

        using var ins = conn.CreateCommand();
        ins.Transaction = tx;
        // When the row would break a uniqueness constraint, OR IGNORE skips it, so the stored
        // CreatedAt is kept.
        ins.CommandText = """
INSERT OR IGNORE INTO Links (FromNoteId, ToNoteId, Relation, CreatedAt)
VALUES (@from, @to, @rel, @createdAt);
""";
        ins.Parameters.AddWithValue("@from", fromNoteId);
        ins.Parameters.AddWithValue("@to", toNoteId);
        ins.Parameters.AddWithValue("@rel", relation);
        ins.Parameters.AddWithValue("@createdAt", op.ClientTimestamp);
        ins.ExecuteNonQuery();
    }

    private static void ApplyAlias(SqliteConnection conn, SqliteTransaction tx, Operation op)
    {
        // Only the first '|' separates the note id from the alias, so "n1|Old|Town" yields the
        // alias "Old|Town"; an EntityId without '|' yields an empty alias.
        var parts = op.EntityId.Split('|', 2);
        var noteId = parts.Length > 0 ? parts[0] : "";
        var alias = parts.Length > 1 ? parts[1] : "";

        if (op.OpType == OpType.Delete)
        {
            using var del = conn.CreateCommand();
            del.Transaction = tx;
            del.CommandText = "DELETE FROM NoteAliases WHERE NoteId = @noteId AND Alias = @alias;";
            del.Parameters.AddWithValue("@noteId", noteId);
            del.Parameters.AddWithValue("@alias", alias);
            del.ExecuteNonQuery();
            return;
        }

        using var ins = conn.CreateCommand();
        ins.Transaction = tx;
        // An alias row has no columns beyond its key, so OR IGNORE turns a repeated add into a
        // no-op.
        ins.CommandText = "INSERT OR IGNORE INTO NoteAliases (NoteId, Alias) VALUES (@noteId, @alias);";
        ins.Parameters.AddWithValue("@noteId", noteId);
        ins.Parameters.AddWithValue("@alias", alias);
        ins.ExecuteNonQuery();
    }

    private static void ApplyMap(SqliteConnection conn, SqliteTransaction tx, Operation op, Dictionary<string, JsonElement> fields)
    {
        // Maps follow the same insert-or-partial-update pattern as notes, but a delete removes the
        // row.
        if (op.OpType == OpType.Delete)
        {
            using var del = conn.CreateCommand();
            del.Transaction = tx;
            del.CommandText = "DELETE FROM Maps WHERE Id = @id;";
            del.Parameters.AddWithValue("@id", op.EntityId);
            del.ExecuteNonQuery();
            return;
        }

        if (!RowExists(conn, tx, "Maps", "Id", op.EntityId))
        {
            using var ins = conn.CreateCommand();
            ins.Transaction = tx;
            ins.CommandText = """
INSERT INTO Maps (Id, Title, NoteId, ImagePath, ImageWidth, ImageHeight, Description, MapType, Visibility, CreatedAt, UpdatedAt)
VALUES (@id, @title, @noteId, @imagePath, @width, @height, @description, @mapType, @visibility, @createdAt, @updatedAt);
""";
            ins.Parameters.AddWithValue("@id", op.EntityId);
            ins.Parameters.AddWithValue("@title", GetString(fields, "Title", ""));
            // NoteId is the only nullable column on insert: absent or null stores NULL rather than
            // "".
            ins.Parameters.AddWithValue("@noteId", GetNullableString(fields, "NoteId") ?? (object)DBNull.Value);
            ins.Parameters.AddWithValue("@imagePath", GetString(fields, "ImagePath", ""));
            ins.Parameters.AddWithValue("@width", GetInt(fields, "ImageWidth", 0));
            ins.Parameters.AddWithValue("@height", GetInt(fields, "ImageHeight", 0));
            ins.Parameters.AddWithValue("@description", GetString(fields, "Description", ""));
            // When absent, MapType defaults to "Region" and Visibility to "Public".
            ins.Parameters.AddWithValue("@mapType", GetString(fields, "MapType", "Region"));
            ins.Parameters.AddWithValue("@visibility", GetString(fields, "Visibility", "Public"));
            ins.Parameters.AddWithValue("@createdAt", GetString(fields, "CreatedAt", op.ClientTimestamp));
            ins.Parameters.AddWithValue("@updatedAt", GetString(fields, "UpdatedAt", op.ClientTimestamp));
            ins.ExecuteNonQuery();
            return;
        }

        var sets = new List<string>();
        using var upd = conn.CreateCommand();
        upd.Transaction = tx;

        // The bound value follows the JSON kind, not the column: a number is read as Int32, null
        // binds NULL so NoteId can be cleared, and anything else goes through GetString, which
        // turns a boolean or object into "".
        void AddSet(string column, string field)
        {
            if (!fields.ContainsKey(field))
            {
                return;
            }

            var param = "@" + field;
            sets.Add(column + " = " + param);
            // For example, {"ImageWidth": 1024, "NoteId": null} sets ImageWidth to 1024 and NoteId
            // to NULL.
            object value = fields[field].ValueKind switch
            {
                JsonValueKind.Number => GetInt(fields, field, 0),
                JsonValueKind.Null => DBNull.Value,
                _ => GetString(fields, field, ""),
            };
            upd.Parameters.AddWithValue(param, value);
        }

        AddSet("Title", "Title");
        AddSet("NoteId", "NoteId");
        AddSet("ImagePath", "ImagePath");
        AddSet("ImageWidth", "ImageWidth");
        AddSet("ImageHeight", "ImageHeight");
        AddSet("Description", "Description");
        AddSet("MapType", "MapType");
        AddSet("Visibility", "Visibility");

        // No recognized key means no UPDATE and no UpdatedAt change.
        if (sets.Count == 0)
        {
            return;
        }

        // UpdatedAt takes the client timestamp; a payload UpdatedAt is not read on this path.
        sets.Add("UpdatedAt = @updatedAt");
        upd.Parameters.AddWithValue("@updatedAt", op.ClientTimestamp);
        upd.Parameters.AddWithValue("@id", op.EntityId);
        upd.CommandText = "UPDATE Maps SET " + string.Join(", ", sets) + " WHERE Id = @id;";
        upd.ExecuteNonQuery();
    }

    private static void ApplySceneMetadata(SqliteConnection conn, SqliteTransaction tx, Operation op, Dictionary<string, JsonElement> fields)
    {
        // Scene metadata is keyed by SceneId, and a delete removes the row.
        if (op.OpType == OpType.Delete)
        {
            using var del = conn.CreateCommand();
            del.Transaction = tx;
            del.CommandText = "DELETE FROM SceneMetadata WHERE SceneId = @id;";
            del.Parameters.AddWithValue("@id", op.EntityId);
            del.ExecuteNonQuery();
            return;
        }

        using var upsert = conn.CreateCommand();
        upsert.Transaction = tx;
        // The upsert replaces every column, so it is a full overwrite, not a partial update. A
        // field missing from the payload becomes "" for NoteId and Title, 0 for OrderIndex, or
        // NULL for the nullable columns.
        upsert.CommandText = """
INSERT INTO SceneMetadata (SceneId, NoteId, Title, OrderIndex, LocationNoteId,
    ParticipantNoteIdsJson, DmNotes, PlayerDescription, PossibleOutcomesJson)
VALUES (@id, @noteId, @title, @orderIndex, @locationNoteId,
    @participantNoteIdsJson, @dmNotes, @playerDescription, @possibleOutcomesJson)
ON CONFLICT(SceneId) DO UPDATE SET
    NoteId               = excluded.NoteId,
    Title                = excluded.Title,
    OrderIndex           = excluded.OrderIndex,
    LocationNoteId       = excluded.LocationNoteId,
    ParticipantNoteIdsJson = excluded.ParticipantNoteIdsJson,
    DmNotes              = excluded.DmNotes,
    PlayerDescription    = excluded.PlayerDescription,
    PossibleOutcomesJson = excluded.PossibleOutcomesJson;
""";
        upsert.Parameters.AddWithValue("@id", op.EntityId);
        upsert.Parameters.AddWithValue("@noteId", GetString(fields, "NoteId", ""));
        upsert.Parameters.AddWithValue("@title", GetString(fields, "Title", ""));
        upsert.Parameters.AddWithValue("@orderIndex", GetInt(fields, "OrderIndex", 0));
        upsert.Parameters.AddWithValue("@locationNoteId", GetNullableString(fields, "LocationNoteId") ?? (object)DBNull.Value);
        upsert.Parameters.AddWithValue("@participantNoteIdsJson", GetNullableString(fields, "ParticipantNoteIdsJson") ?? (object)DBNull.Value);
        upsert.Parameters.AddWithValue("@dmNotes", GetNullableString(fields, "DmNotes") ?? (object)DBNull.Value);
        upsert.Parameters.AddWithValue("@playerDescription", GetNullableString(fields, "PlayerDescription") ?? (object)DBNull.Value);
        upsert.Parameters.AddWithValue("@possibleOutcomesJson", GetNullableString(fields, "PossibleOutcomesJson") ?? (object)DBNull.Value);
        upsert.ExecuteNonQuery();
    }

    private static void ApplySceneBranch(SqliteConnection conn, SqliteTransaction tx, Operation op, Dictionary<string, JsonElement> fields)
    {
        // Scene branches are deleted by Id; every other OpType performs a full upsert like scene
        // metadata.
        if (op.OpType == OpType.Delete)
        {
            using var del = conn.CreateCommand();
            del.Transaction = tx;
            del.CommandText = "DELETE FROM SceneBranches WHERE Id = @id;";
            del.Parameters.AddWithValue("@id", op.EntityId);
            del.ExecuteNonQuery();
            return;
        }

        using var upsert = conn.CreateCommand();
        upsert.Transaction = tx;
        // BranchType defaults to "Default", while Condition and Label become NULL when absent or
        // null.
        upsert.CommandText = """
INSERT INTO SceneBranches (Id, FromSceneId, ToSceneId, BranchType, Condition, Label)
VALUES (@id, @from, @to, @branchType, @condition, @label)
ON CONFLICT(Id) DO UPDATE SET
    FromSceneId = excluded.FromSceneId,
    ToSceneId   = excluded.ToSceneId,
    BranchType  = excluded.BranchType,
    Condition   = excluded.Condition,
    Label       = excluded.Label;
""";
        upsert.Parameters.AddWithValue("@id", op.EntityId);
        // Branch endpoints are stored as given; nothing here checks that the scene ids exist.
        upsert.Parameters.AddWithValue("@from", GetString(fields, "FromSceneId", ""));
        upsert.Parameters.AddWithValue("@to", GetString(fields, "ToSceneId", ""));
        upsert.Parameters.AddWithValue("@branchType", GetString(fields, "BranchType", "Default"));
        upsert.Parameters.AddWithValue("@condition", GetNullableString(fields, "Condition") ?? (object)DBNull.Value);
        upsert.Parameters.AddWithValue("@label", GetNullableString(fields, "Label") ?? (object)DBNull.Value);
        upsert.ExecuteNonQuery();
    }

    private static void ApplyMapMarker(SqliteConnection conn, SqliteTransaction tx, Operation op, Dictionary<string, JsonElement> fields)
    {
        // After the delete case, a marker is either inserted with a default for every column or
        // partially updated from the keys present. MapId and CreatedAt are written only at insert,
        // and the update path never changes them.
        if (op.OpType == OpType.Delete)
        {
            using var del = conn.CreateCommand();
            del.Transaction = tx;
            del.CommandText = "DELETE FROM MapMarkers WHERE Id = @id;";
            del.Parameters.AddWithValue("@id", op.EntityId);
            del.ExecuteNonQuery();
            return;
        }

        if (!RowExists(conn, tx, "MapMarkers", "Id", op.EntityId))
        {
            using var ins = conn.CreateCommand();
            ins.Transaction = tx;
            ins.CommandText = """
INSERT INTO MapMarkers (
  Id, MapId, Title, Type, XPercent, YPercent, ShortDescription, LongDescription,
  Visibility, Icon, Color, LinkedTargetType, LinkedTargetId, LinkedTargetAnchor,
  LayerId, CreatedAt, UpdatedAt, DisplayStyle, TextFontFamily, TextSize, TextColor,
  ShowLabel, MarkerSize)
VALUES (
  @id, @mapId, @title, @type, @x, @y, @shortDesc, @longDesc,
  @visibility, @icon, @color, @linkedType, @linkedId, @linkedAnchor,
  @layerId, @createdAt, @updatedAt, @displayStyle, @textFont, @textSize, @textColor,
  @showLabel, @markerSize);
""";
            ins.Parameters.AddWithValue("@id", op.EntityId);
            ins.Parameters.AddWithValue("@mapId", GetString(fields, "MapId", ""));
            ins.Parameters.AddWithValue("@title", GetString(fields, "Title", ""));
            ins.Parameters.AddWithValue("@type", GetString(fields, "Type", "Location"));
            // Positions are clamped to the range 0 to 1. A missing value becomes 0.5, while 1.3 is
            // stored as 1 and -0.2 as 0.
            ins.Parameters.AddWithValue("@x", Math.Clamp(GetDouble(fields, "XPercent", 0.5), 0, 1));
            ins.Parameters.AddWithValue("@y", Math.Clamp(GetDouble(fields, "YPercent", 0.5), 0, 1));
            ins.Parameters.AddWithValue("@shortDesc", GetString(fields, "ShortDescription", ""));
            ins.Parameters.AddWithValue("@longDesc", GetString(fields, "LongDescription", ""));
            ins.Parameters.AddWithValue("@visibility", GetString(fields, "Visibility", "Public"));
            // Icon, Color, DisplayStyle, TextFontFamily, TextColor, TextSize 14 and MarkerSize 36
            // all have insert defaults, and ShowLabel defaults to 0.
            ins.Parameters.AddWithValue("@icon", GetString(fields, "Icon", "●"));
            ins.Parameters.AddWithValue("@color", GetString(fields, "Color", "#D9485F"));
            ins.Parameters.AddWithValue("@linkedType", GetString(fields, "LinkedTargetType", ""));
            // LinkedTargetId and LayerId are the nullable columns; absent or null binds NULL.
            ins.Parameters.AddWithValue("@linkedId", GetNullableString(fields, "LinkedTargetId") ?? (object)DBNull.Value);
            ins.Parameters.AddWithValue("@linkedAnchor", GetString(fields, "LinkedTargetAnchor", ""));
            ins.Parameters.AddWithValue("@layerId", GetNullableString(fields, "LayerId") ?? (object)DBNull.Value);
            ins.Parameters.AddWithValue("@createdAt", GetString(fields, "CreatedAt", op.ClientTimestamp));
            ins.Parameters.AddWithValue("@updatedAt", GetString(fields, "UpdatedAt", op.ClientTimestamp));
            ins.Parameters.AddWithValue("@displayStyle", GetString(fields, "DisplayStyle", "Icon"));
            ins.Parameters.AddWithValue("@textFont", GetString(fields, "TextFontFamily", "Segoe UI"));
            ins.Parameters.AddWithValue("@textSize", GetDouble(fields, "TextSize", 14));
            ins.Parameters.AddWithValue("@textColor", GetString(fields, "TextColor", "#FFFFFF"));
            ins.Parameters.AddWithValue("@showLabel", GetBool(fields, "ShowLabel") ? 1 : 0);
            ins.Parameters.AddWithValue("@markerSize", GetDouble(fields, "MarkerSize", 36));
            ins.ExecuteNonQuery();
            return;
        }

        var sets = new List<string>();
        using var upd = conn.CreateCommand();
        upd.Transaction = tx;

        // AddTextSet and AddNumSet work like the Notes helper: a present key adds a SET, and a
        // value of the wrong kind is written as "" or 0.
        void AddTextSet(string column, string field)
        {
            if (!fields.ContainsKey(field))
            {
                return;
            }

            var param = "@" + field;
            sets.Add(column + " = " + param);
            upd.Parameters.AddWithValue(param, GetString(fields, field, ""));
        }

        void AddNumSet(string column, string field)
        {
            if (!fields.ContainsKey(field))
            {
                return;
            }

            var param = "@" + field;
            sets.Add(column + " = " + param);
            upd.Parameters.AddWithValue(param, GetDouble(fields, field, 0));
        }

        AddTextSet("Title", "Title");
        AddTextSet("Type", "Type");
        // Coordinates are handled inline so the same clamp as on insert applies. Here, a present
        // but non-numeric value becomes 0, not 0.5.
        if (fields.ContainsKey("XPercent"))
        {
            sets.Add("XPercent = @XPercent");
            upd.Parameters.AddWithValue("@XPercent", Math.Clamp(GetDouble(fields, "XPercent", 0), 0, 1));
        }

        if (fields.ContainsKey("YPercent"))
        {
            sets.Add("YPercent = @YPercent");
            upd.Parameters.AddWithValue("@YPercent", Math.Clamp(GetDouble(fields, "YPercent", 0), 0, 1));
        }

        AddTextSet("ShortDescription", "ShortDescription");
        AddTextSet("LongDescription", "LongDescription");
        AddTextSet("Visibility", "Visibility");
        AddTextSet("Icon", "Icon");
        AddTextSet("Color", "Color");
        AddTextSet("LinkedTargetType", "LinkedTargetType");
        AddTextSet("LinkedTargetAnchor", "LinkedTargetAnchor");
        AddTextSet("DisplayStyle", "DisplayStyle");
        AddTextSet("TextFontFamily", "TextFontFamily");
        AddNumSet("TextSize", "TextSize");
        AddTextSet("TextColor", "TextColor");
        AddNumSet("MarkerSize", "MarkerSize");
        // ShowLabel, LinkedTargetId and LayerId need conversions the two helpers lack: the flag to
        // 1 or 0, and null to NULL.
        if (fields.ContainsKey("ShowLabel"))
        {
            sets.Add("ShowLabel = @ShowLabel");
            upd.Parameters.AddWithValue("@ShowLabel", GetBool(fields, "ShowLabel") ? 1 : 0);
        }

        if (fields.ContainsKey("LinkedTargetId"))
        {
            sets.Add("LinkedTargetId = @LinkedTargetId");
            upd.Parameters.AddWithValue("@LinkedTargetId", GetNullableString(fields, "LinkedTargetId") ?? (object)DBNull.Value);
        }

        if (fields.ContainsKey("LayerId"))
        {
            sets.Add("LayerId = @LayerId");
            upd.Parameters.AddWithValue("@LayerId", GetNullableString(fields, "LayerId") ?? (object)DBNull.Value);
        }

        if (sets.Count == 0)
        {
            return;
        }

        // As with notes and maps, UpdatedAt takes the client timestamp and is written only when
        // some other column is set.
        sets.Add("UpdatedAt = @updatedAt");
        upd.Parameters.AddWithValue("@updatedAt", op.ClientTimestamp);
        upd.Parameters.AddWithValue("@id", op.EntityId);
        // Example: {"XPercent":1.7,"Title":"Gate"} yields SET Title = @Title, XPercent =
        // @XPercent, UpdatedAt = @updatedAt, binding 'Gate' and 1.
        upd.CommandText = "UPDATE MapMarkers SET " + string.Join(", ", sets) + " WHERE Id = @id;";
        upd.ExecuteNonQuery();
    }
}
