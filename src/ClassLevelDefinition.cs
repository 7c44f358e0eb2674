using System.Collections.Generic;

namespace Rensatia;

/// <summary>
/// One level's contribution of features for a class, with class-flags for
/// ASI / subclass-choice. Mirrors the SRD progression structure (e.g. Warrior:
/// L1 features, L3 features, L4 ASI, L6 features, ...).
/// </summary>
/// <param name="Level">1-based character level this entry applies at.</param>
/// <param name="Features">Feature ids granted at this level.</param>
/// <param name="IsAbilityScoreImprovement">True if this level grants an ASI feat choice.</param>
/// <param name="IsSubclassChoice">True if this level grants a subclass-pick.</param>
public sealed record ClassLevelDefinition(
    int                          Level,
    IReadOnlyList<string>        Features,
    bool                         IsAbilityScoreImprovement = false,
    bool                         IsSubclassChoice          = false);
