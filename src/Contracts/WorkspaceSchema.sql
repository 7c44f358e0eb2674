-- Workspace database schema that OperationApplier writes into.
-- Run once on a new SQLite database; IF NOT EXISTS makes a second run harmless.

CREATE TABLE IF NOT EXISTS Authors (
    Id          TEXT PRIMARY KEY,
    DisplayName TEXT,
    CreatedAt   TEXT,
    IsLocal     INTEGER
);

CREATE TABLE IF NOT EXISTS Notes (
    Id             TEXT PRIMARY KEY,
    Title          TEXT,
    Body           TEXT,
    BodyRichText   TEXT,
    Type           TEXT,
    Keywords       TEXT,
    RunProfileJson TEXT,
    IsPrivate      INTEGER,
    CreatedAt      TEXT,
    UpdatedAt      TEXT,
    IsDeleted      INTEGER NOT NULL DEFAULT 0,
    DeletedAt      TEXT,
    DeletedGroupId TEXT NOT NULL DEFAULT ''
);

CREATE TABLE IF NOT EXISTS Locations (
    LocationId       INTEGER PRIMARY KEY AUTOINCREMENT,
    NoteId           TEXT NOT NULL UNIQUE,
    ParentLocationId INTEGER,
    Slug             TEXT,
    DisplayName      TEXT
);

CREATE TABLE IF NOT EXISTS Links (
    FromNoteId TEXT NOT NULL,
    ToNoteId   TEXT NOT NULL,
    Relation   TEXT NOT NULL,
    CreatedAt  TEXT,
    UNIQUE (FromNoteId, ToNoteId, Relation)
);

CREATE TABLE IF NOT EXISTS NoteAliases (
    Id     INTEGER PRIMARY KEY AUTOINCREMENT,
    NoteId TEXT NOT NULL,
    Alias  TEXT NOT NULL,
    UNIQUE (NoteId, Alias)
);

CREATE TABLE IF NOT EXISTS Maps (
    Id          TEXT PRIMARY KEY,
    Title       TEXT,
    NoteId      TEXT,
    ImagePath   TEXT,
    ImageWidth  INTEGER,
    ImageHeight INTEGER,
    Description TEXT,
    MapType     TEXT,
    Visibility  TEXT,
    CreatedAt   TEXT,
    UpdatedAt   TEXT
);

CREATE TABLE IF NOT EXISTS MapMarkers (
    Id                 TEXT PRIMARY KEY,
    MapId              TEXT,
    Title              TEXT,
    Type               TEXT,
    XPercent           REAL,
    YPercent           REAL,
    ShortDescription   TEXT,
    LongDescription    TEXT,
    Visibility         TEXT,
    Icon               TEXT,
    Color              TEXT,
    LinkedTargetType   TEXT,
    LinkedTargetId     TEXT,
    LinkedTargetAnchor TEXT,
    LayerId            TEXT,
    CreatedAt          TEXT,
    UpdatedAt          TEXT,
    DisplayStyle       TEXT,
    TextFontFamily     TEXT,
    TextSize           REAL,
    TextColor          TEXT,
    ShowLabel          INTEGER,
    MarkerSize         REAL
);

CREATE TABLE IF NOT EXISTS SceneMetadata (
    SceneId                TEXT PRIMARY KEY,
    NoteId                 TEXT,
    Title                  TEXT,
    OrderIndex             INTEGER,
    LocationNoteId         TEXT,
    ParticipantNoteIdsJson TEXT,
    DmNotes                TEXT,
    PlayerDescription      TEXT,
    PossibleOutcomesJson   TEXT
);

CREATE TABLE IF NOT EXISTS SceneBranches (
    Id          TEXT PRIMARY KEY,
    FromSceneId TEXT,
    ToSceneId   TEXT,
    BranchType  TEXT,
    Condition   TEXT,
    Label       TEXT
);

CREATE TABLE IF NOT EXISTS PendingDeliveries (
    Id               TEXT PRIMARY KEY,
    CharacterNoteId  TEXT,
    ItemCompendiumId TEXT,
    ItemName         TEXT,
    DmMessage        TEXT,
    DeliveredAt      TEXT,
    AcceptedAt       TEXT,
    DeclinedAt       TEXT
);
