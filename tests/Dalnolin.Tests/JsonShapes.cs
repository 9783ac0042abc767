/*
 * Builds the JSON objects that the parsing tests feed to GameUtils, one helper per shape:
 * experience, short character, short user, ability and in-game player. Values come from the
 * arguments or from fixed constants, and the composite shapes reuse Exp, CharacterShort and
 * Ability, so those constants also show up in nested objects.
 */
using Newtonsoft.Json.Linq;

/// <summary>The JSON shapes that the data layer reads, with distinct numbers so that a field read
/// from the wrong key shows.</summary>
internal static class JsonShapes
{
    /// <summary>
    /// The key is "base", which the parsed objects expose as baseExp.
    /// </summary>
    public static JObject Exp() => new JObject { ["current"] = 30, ["left"] = 70, ["level"] = 4, ["base"] = 100 };

    /// <summary>
    /// The id is derived from the name ("c-" + name), so a test can tell which character was read.
    /// </summary>
    public static JObject CharacterShort(string name) => new JObject
    {
        ["id"] = "c-" + name, ["name"] = name, ["classId"] = "warrior", ["items"] = new JArray(),
        ["exp"] = Exp(), ["life"] = 101, ["energy"] = 202, ["skin"] = 3,
    };

    /// <summary>
    /// withCharacter set to false writes an explicit JSON null for the character. The elo values
    /// are fixed, so every short user reads 1850 "Soldier".
    /// </summary>
    public static JObject UserShort(string username, bool withCharacter = true) => new JObject
    {
        ["id"] = "u-" + username,
        ["username"] = username,
        ["character"] = withCharacter ? CharacterShort(username + "'s hero") : JValue.CreateNull(),
        ["elo"] = new JObject { ["current"] = 1850, ["rank"] = "Soldier", ["base"] = 1800, ["left"] = 150 },
    };

    /// <summary>
    /// buyPrice is an explicit JSON null, for nullable price fields, while sellPrice is 9. The
    /// effect has heal 4 and zero everywhere else, so only heal shows as non-zero.
    /// </summary>
    public static JObject Ability(string id) => new JObject
    {
        ["id"] = id, ["name"] = "Slash", ["type"] = "attack", ["cost"] = 2, ["skill"] = 5, ["damage"] = 7,
        ["characterClassId"] = "warrior", ["requiredLevel"] = 1, ["rarity"] = 0,
        ["buyPrice"] = JValue.CreateNull(), ["sellPrice"] = 9,
        ["abilityEffect"] = new JObject
        {
            ["enemySkill"] = 0, ["enemyDamage"] = 0, ["criticalProbability"] = 0, ["heal"] = 4,
            ["damage"] = 0, ["skill"] = 0, ["cancelEffect"] = false,
        },
    };

    /// <summary>
    /// A null userId becomes a JSON null rather than a missing key, which is how a bot player is
    /// written. Each player carries the single ability "a1", and the abilities it has used are
    /// written in the order passed.
    /// </summary>
    public static JObject Player(string userId, string username, params string[] usedAbilities) => new JObject
    {
        ["userId"] = userId == null ? JValue.CreateNull() : userId,
        ["username"] = username,
        ["characterId"] = "c-" + username,
        ["characterName"] = username + "'s hero",
        ["characterSkin"] = 2,
        ["characterExp"] = Exp(),
        ["abilities"] = new JArray(Ability("a1")),
        ["items"] = new JArray(),
        ["usedAbilities"] = new JArray(usedAbilities),
        ["life"] = new JObject { ["current"] = 80, ["initial"] = 120 },
        ["energy"] = new JObject { ["current"] = 6, ["initial"] = 10, ["last"] = 3 },
        ["class"] = new JObject { ["id"] = "warrior", ["name"] = "Warrior", ["life"] = 120, ["energy"] = 10 },
        ["active"] = true,
        ["critic"] = false,
    };
}
