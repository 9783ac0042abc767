// Stand-in for the game's HTTP API server: one app's in-memory state and the helpers the routes share.
using System.Text.Json.Nodes;

namespace GameServer;

/// <summary>
/// Everything one server instance knows. Each GameServerApp.Create builds its own, so two apps
/// never share state. Every request runs under a lock on this object.
/// </summary>
public sealed partial class State
{
    public readonly Catalogue Cat;
    public readonly int TurnSeconds;
    public readonly int BotDelayMs;
    public readonly Random Rng = new();

    public readonly List<User> Users = new();
    public readonly Dictionary<string, User> Tokens = new();
    public readonly List<Notification> Notifications = new();
    public readonly List<Order> Orders = new();
    public readonly List<Clan> Clans = new();
    public readonly List<Bet> Bets = new();
    /// <summary>User ids waiting for a normal match, oldest first.</summary>
    public readonly List<string> Queue = new();
    public readonly List<Game> Games = new();
    int nextId;

    public State(Catalogue cat, int turnSeconds, int botDelayMs)
    {
        Cat = cat;
        TurnSeconds = turnSeconds;
        BotDelayMs = botDelayMs;
    }

    public string NewId(string prefix) => $"{prefix}-{++nextId}";
    public static long NowMs() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
    public User? UserById(string? id) => Users.FirstOrDefault(u => u.Id == id);

    /// <summary>The user whose bearer token the request carries, or null.</summary>
    public User? Authenticate(HttpContext ctx)
    {
        string h = ctx.Request.Headers.Authorization.ToString();
        if (!h.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase)) return null;
        return Tokens.GetValueOrDefault(h.Substring(7).Trim());
    }

    public string NewToken(User u)
    {
        string t = Guid.NewGuid().ToString("N");
        Tokens[t] = u;
        return t;
    }

    public User Register(string username, string email, string password)
    {
        var s = Cat.Start;
        var u = new User
        {
            Id = NewId("user"), Username = username, Email = email, Password = password,
            Gold = s.Gold, Fragments = s.Fragments, Elo = s.Elo,
            Abilities = new List<string>(s.FreeAbilities),
            CryptoAddress = "DLN" + Guid.NewGuid().ToString("N").ToUpperInvariant(),
            CryptoKey = Guid.NewGuid().ToString("N") + Guid.NewGuid().ToString("N"),
        };
        Users.Add(u);
        return u;
    }

    /// <summary>Copies of an ability (or item) that the user's heroes have equipped.</summary>
    public static int Equipped(User u, string id, bool ability) =>
        u.Characters.Sum(c => (ability ? c.Abilities : c.Items).Count(x => x == id));

    /// <summary>True when the user owns a copy that no hero has equipped.</summary>
    public static bool HasFreeCopy(User u, string id, bool ability) =>
        (ability ? u.Abilities : u.Items).Count(x => x == id) > Equipped(u, id, ability);

    public void Notify(string userId, string type, params string[] parameters) =>
        Notifications.Add(new Notification
        {
            Id = NewId("notification"), UserId = userId, Type = type,
            Parameters = parameters.ToList(), Created = DateTime.UtcNow,
        });

    public Clan? ClanOf(User u) => Clans.FirstOrDefault(c => c.Members.Contains(u.Id));

    public JsonObject ClanJson(Clan c)
    {
        var members = c.Members.Select(UserById).OfType<User>().ToList();
        return new JsonObject
        {
            ["id"] = c.Id,
            ["creator"] = Shapes.UserShort(Cat, UserById(c.CreatorId)!),
            ["name"] = c.Name, ["description"] = c.Description, ["emblem"] = c.Emblem,
            ["members"] = Shapes.Array(members, m => Shapes.UserShort(Cat, m)),
            ["requests"] = Shapes.Array(c.Requests.Select(UserById).OfType<User>(), m => Shapes.UserShort(Cat, m)),
            // A clan's score is its members' average elo.
            ["elo"] = members.Count == 0 ? 0 : (int)members.Average(m => m.Elo),
        };
    }

    /// <summary>Takes the user out of the normal queue and withdraws an open bet (stake back).</summary>
    public void LeaveQueues(User u)
    {
        Queue.Remove(u.Id);
        foreach (var b in Bets.Where(b => b.UserId == u.Id).ToList())
        {
            u.Fragments += b.Amount;
            Bets.Remove(b);
        }
    }
}
