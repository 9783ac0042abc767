// Stand-in for the game's HTTP API server: the seed catalogue, the in-memory state and the JSON shapes the client parses.
using System.Text.Json;
using System.Text.Json.Nodes;

namespace GameServer;

// ---- Seed catalogue (Seed/*.json, loaded once per app) ----

public sealed class EffectDef
{
    public int EnemySkill { get; set; }
    public int EnemyDamage { get; set; }
    public int CriticalProbability { get; set; }
    public int Heal { get; set; }
    public int Damage { get; set; }
    public int Skill { get; set; }
    public bool CancelEffect { get; set; }
}

public sealed class AbilityDef
{
    public string Id { get; set; } = "";
    public string Name { get; set; } = "";
    public string Type { get; set; } = "";
    public int Cost { get; set; }
    public int Skill { get; set; }
    public int Damage { get; set; }
    public string? CharacterClassId { get; set; }
    public int RequiredLevel { get; set; }
    public int Rarity { get; set; }
    public int? BuyPrice { get; set; }
    public int? SellPrice { get; set; }
    public EffectDef AbilityEffect { get; set; } = new();
}

public sealed class PocketActive { public int Life { get; set; } public int Energy { get; set; } public int Damage { get; set; } public int Cost { get; set; } }
public sealed class PocketPassive { public int Life { get; set; } public int Energy { get; set; } public int Damage { get; set; } }
public sealed class PocketDef { public PocketActive Active { get; set; } = new(); public PocketPassive Passive { get; set; } = new(); }

public sealed class ItemDef
{
    public string Id { get; set; } = "";
    public string Name { get; set; } = "";
    public string Type { get; set; } = "";
    public int Life { get; set; }
    public int Energy { get; set; }
    public string? CharacterClassId { get; set; }
    public int RequiredLevel { get; set; }
    public int Rarity { get; set; }
    public int? BuyPrice { get; set; }
    public int? SellPrice { get; set; }
    /// <summary>A stone's active and passive effects (server side only, as PocketItemUtils has them).</summary>
    public PocketDef? Pocket { get; set; }
}

public sealed class ClassDef
{
    public string Id { get; set; } = "";
    public string Name { get; set; } = "";
    public int Life { get; set; }
    public int Energy { get; set; }
}

public sealed class ArkDef
{
    public string Id { get; set; } = "";
    public string Name { get; set; } = "";
    public string Type { get; set; } = "";
    /// <summary>"1": normal draws, "2": rare-or-better draws.</summary>
    public Dictionary<string, int> Content { get; set; } = new();
    public long BuyPrice { get; set; }
    public string BuyWith { get; set; } = "";
}

public sealed class ShopDef
{
    public List<string> Items { get; set; } = new();
    public List<string> Abilities { get; set; } = new();
    public List<ArkDef> Arks { get; set; } = new();
}

public sealed class StartDef
{
    public int Gold { get; set; }
    public long Fragments { get; set; }
    public int Elo { get; set; }
    public List<string> FreeAbilities { get; set; } = new();
    public string StarterWeapon { get; set; } = "";
    public string TutorialStone { get; set; } = "";
    public string TrainingBot { get; set; } = "Bot";
    public string TutorialBot { get; set; } = "Karma";
}

public sealed class Catalogue
{
    public List<ClassDef> Classes = new();
    public List<ItemDef> Items = new();
    public List<AbilityDef> Abilities = new();
    public ShopDef Shop = new();
    public Dictionary<string, long> Prices = new();
    public StartDef Start = new();

    public ClassDef? Class(string? id) => Classes.FirstOrDefault(c => c.Id == id);
    public ItemDef? Item(string? id) => Items.FirstOrDefault(i => i.Id == id);
    public AbilityDef? Ability(string? id) => Abilities.FirstOrDefault(a => a.Id == id);
    public ArkDef? Ark(string? id) => Shop.Arks.FirstOrDefault(a => a.Id == id);

    public static Catalogue Load(string dir)
    {
        var o = new JsonSerializerOptions(JsonSerializerDefaults.Web);
        T Read<T>(string f) => JsonSerializer.Deserialize<T>(File.ReadAllText(Path.Combine(dir, f)), o)!;
        return new Catalogue
        {
            Classes = Read<List<ClassDef>>("classes.json"),
            Items = Read<List<ItemDef>>("items.json"),
            Abilities = Read<List<AbilityDef>>("abilities.json"),
            Shop = Read<ShopDef>("shop.json"),
            Prices = Read<Dictionary<string, long>>("prices.json"),
            Start = Read<StartDef>("start.json"),
        };
    }
}

// ---- State ----

public sealed class Character
{
    public string Id = "", Name = "", ClassId = "";
    public int Skin, Exp;
    public List<string> Abilities = new(), Items = new();
}

public sealed class User
{
    public string Id = "", Username = "", Email = "", Password = "";
    public string? CharacterId;
    public int Gold, Elo;
    public long Fragments;
    /// <summary>Owned copies by catalogue id: one entry per copy, equipped ones included.</summary>
    public List<string> Abilities = new(), Items = new(), Arks = new();
    public List<Character> Characters = new();
    public string CryptoAddress = "", CryptoKey = "";
    /// <summary>Finished matches, newest first.</summary>
    public List<JsonObject> History = new();

    public Character? Hero => Characters.FirstOrDefault(c => c.Id == CharacterId);
    public Character? CharacterById(string id) => Characters.FirstOrDefault(c => c.Id == id);
}

public sealed class Notification
{
    public string Id = "", UserId = "", Type = "";
    public List<string> Parameters = new();
    public DateTime Created;
    public bool Read;
}

public sealed class Order
{
    public string Id = "", UserId = "", ObjectId = "", Type = "";
    public long SellPrice;
}

public sealed class Clan
{
    public string Id = "", Name = "", Description = "", Emblem = "", CreatorId = "";
    public List<string> Members = new(), Requests = new();
}

public sealed class Bet
{
    public string Id = "", UserId = "";
    public long Amount;
}

// ---- Rules shared by the routes and the match ----

public static class Levels
{
    /// <summary>Total experience at which a level starts: 0, 100, 300, 600, 1000...</summary>
    public static int Base(int level) => 50 * level * (level - 1);
    public static int LevelOf(int exp) { int l = 1; while (exp >= Base(l + 1)) l++; return l; }

    /// <summary>The client's ELOUtils thresholds, highest first.</summary>
    static readonly (int min, string rank)[] Ranks =
    {
        (2800, "???"), (2700, "???"), (2600, "???"), (2500, "???"), (2400, "???"), (2300, "Master"),
        (2200, "Captain"), (2100, "Warrior"), (2000, "Guard"), (1800, "Soldier"), (1600, "Explorer"),
        (1400, "Adventurer"), (1000, "Aspirant"), (0, "Amateur"),
    };

    public static JsonObject Elo(int elo)
    {
        int i = Array.FindIndex(Ranks, r => elo >= r.min);
        if (i < 0) i = Ranks.Length - 1;
        int next = i > 0 ? Ranks[i - 1].min : elo;
        return new JsonObject { ["current"] = elo, ["rank"] = Ranks[i].rank, ["base"] = Ranks[i].min, ["left"] = Math.Max(0, next - elo) };
    }

    public static JsonObject Exp(int exp)
    {
        int l = LevelOf(exp);
        return new JsonObject { ["current"] = exp, ["left"] = Base(l + 1) - exp, ["level"] = l, ["base"] = Base(l) };
    }
}

/// <summary>The JSON shapes that GameUtils, UserStorage and the screens read.</summary>
public static class Shapes
{
    public static JsonObject Message(string m) => new() { ["message"] = m };

    public static JsonObject Ability(AbilityDef a) => new()
    {
        ["id"] = a.Id, ["name"] = a.Name, ["type"] = a.Type, ["cost"] = a.Cost, ["skill"] = a.Skill,
        ["damage"] = a.Damage, ["characterClassId"] = a.CharacterClassId, ["requiredLevel"] = a.RequiredLevel,
        ["rarity"] = a.Rarity, ["buyPrice"] = a.BuyPrice, ["sellPrice"] = a.SellPrice,
        ["abilityEffect"] = new JsonObject
        {
            ["enemySkill"] = a.AbilityEffect.EnemySkill, ["enemyDamage"] = a.AbilityEffect.EnemyDamage,
            ["criticalProbability"] = a.AbilityEffect.CriticalProbability, ["heal"] = a.AbilityEffect.Heal,
            ["damage"] = a.AbilityEffect.Damage, ["skill"] = a.AbilityEffect.Skill,
            ["cancelEffect"] = a.AbilityEffect.CancelEffect,
        },
    };

    public static JsonObject Item(ItemDef i) => new()
    {
        ["id"] = i.Id, ["name"] = i.Name, ["type"] = i.Type, ["life"] = i.Life, ["energy"] = i.Energy,
        ["characterClassId"] = i.CharacterClassId, ["requiredLevel"] = i.RequiredLevel, ["rarity"] = i.Rarity,
        ["buyPrice"] = i.BuyPrice, ["sellPrice"] = i.SellPrice,
    };

    public static JsonObject Class(ClassDef c) => new() { ["id"] = c.Id, ["name"] = c.Name, ["life"] = c.Life, ["energy"] = c.Energy };

    public static JsonObject Ark(ArkDef a) => new()
    {
        ["id"] = a.Id, ["name"] = a.Name, ["type"] = a.Type,
        ["content"] = new JsonObject { ["1"] = a.Content.GetValueOrDefault("1"), ["2"] = a.Content.GetValueOrDefault("2") },
        ["buyPrice"] = a.BuyPrice, ["buyWith"] = a.BuyWith,
    };

    public static JsonArray Array<T>(IEnumerable<T> xs, Func<T, JsonNode> f) => new(xs.Select(x => (JsonNode?)f(x)).ToArray());

    public static JsonArray Abilities(Catalogue cat, IEnumerable<string> ids) =>
        Array(ids.Select(cat.Ability).OfType<AbilityDef>(), Ability);

    public static JsonArray Items(Catalogue cat, IEnumerable<string> ids) =>
        Array(ids.Select(cat.Item).OfType<ItemDef>(), Item);

    public static JsonObject Character(Catalogue cat, Character c)
    {
        var cls = cat.Class(c.ClassId)!;
        return new JsonObject
        {
            ["id"] = c.Id, ["name"] = c.Name, ["classId"] = c.ClassId,
            ["abilities"] = Abilities(cat, c.Abilities), ["items"] = Items(cat, c.Items),
            ["exp"] = Levels.Exp(c.Exp), ["skin"] = c.Skin, ["energy"] = cls.Energy, ["life"] = cls.Life,
        };
    }

    public static JsonObject CharacterShort(Catalogue cat, Character c)
    {
        var cls = cat.Class(c.ClassId)!;
        return new JsonObject
        {
            ["id"] = c.Id, ["name"] = c.Name, ["classId"] = c.ClassId, ["items"] = Items(cat, c.Items),
            ["exp"] = Levels.Exp(c.Exp), ["life"] = cls.Life, ["energy"] = cls.Energy, ["skin"] = c.Skin,
        };
    }

    /// <summary>Ranking, clan and bet entries: character is the user's current hero, or null.</summary>
    public static JsonObject UserShort(Catalogue cat, User u) => new()
    {
        ["id"] = u.Id, ["username"] = u.Username,
        ["character"] = u.Hero is { } h ? CharacterShort(cat, h) : null,
        ["elo"] = Levels.Elo(u.Elo),
    };

    public static JsonObject User(Catalogue cat, User u) => new()
    {
        ["id"] = u.Id, ["username"] = u.Username, ["email"] = u.Email, ["characterId"] = u.CharacterId,
        ["gold"] = u.Gold, ["fragments"] = u.Fragments,
        ["abilities"] = Abilities(cat, u.Abilities),
        ["characters"] = Array(u.Characters, c => Character(cat, c)),
        ["items"] = Items(cat, u.Items),
        ["arks"] = Array(u.Arks.Select(cat.Ark).OfType<ArkDef>(), Ark),
        ["crypto"] = new JsonObject { ["address"] = u.CryptoAddress, ["key"] = u.CryptoKey },
        ["elo"] = Levels.Elo(u.Elo),
    };

    public static JsonObject Notification(Notification n) => new()
    {
        ["id"] = n.Id, ["userId"] = n.UserId, ["type"] = n.Type,
        ["parameters"] = new JsonArray(n.Parameters.Select(p => (JsonNode?)p).ToArray()),
        ["created"] = n.Created.ToString("o"), ["read"] = n.Read,
    };

    public static JsonObject Order(Order o) => new()
    {
        ["id"] = o.Id, ["userId"] = o.UserId, ["objectId"] = o.ObjectId, ["type"] = o.Type, ["sellPrice"] = o.SellPrice,
    };

    public static JsonObject Bounty(int exp, int gold, long arkers) => new() { ["exp"] = exp, ["gold"] = gold, ["arkers"] = arkers };
}
