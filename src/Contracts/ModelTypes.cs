/*
 * Declares two enums, one naming entity kinds and one naming four operation types: create, update,
 * delete and restore.
 */
using System.Text.Json.Serialization;

namespace Rensatia.Contracts;

public enum EntityKind
{
    Author,
    Note,
    Location,
    Link,
    Alias,
    Map,
    MapMarker,
    NoteBodyText,
    NoteDocument,
    SceneMetadata,
    SceneBranch,
    CompendiumEntry,
    ItemDelivery
}

public enum OpType
{
    Create,
    Update,
    Delete,
    Restore
}
