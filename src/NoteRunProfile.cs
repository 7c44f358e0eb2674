namespace Rensatia;

/// <summary>
/// The run profile of a character note: display strings keyed by field key, and the
/// progression they are derived from (see <see cref="CharacterProgressionService"/>).
/// </summary>
public sealed class NoteRunProfile
{
    /// <summary>Null for a profile that has no character progression.</summary>
    public CharacterProgression? Progression { get; set; }

    /// <summary>Display strings keyed by field key, e.g. "armor_class".</summary>
    public Dictionary<string, string> Fields { get; set; } = [];
}
