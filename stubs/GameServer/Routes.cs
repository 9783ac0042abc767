// Stand-in for the game's HTTP API server: every route the client's scripts call, answered from the state.
using System.Globalization;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace GameServer;

public static class Routes
{
    const string NoGame = "Player does not belong to any game";

    static readonly JsonSerializerOptions Plain = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
    static IResult Json(int status, JsonNode? body) =>
        Results.Text(body?.ToJsonString(Plain) ?? "{}", "application/json", Encoding.UTF8, status);
    static IResult Msg(int status, string message) => Json(status, Shapes.Message(message));

    /// <summary>The request body as a JSON object; empty when there is none, null when it is not JSON.</summary>
    static async Task<JsonObject?> Body(HttpRequest r)
    {
        string text = await new StreamReader(r.Body).ReadToEndAsync();
        if (string.IsNullOrWhiteSpace(text)) return new JsonObject();
        try { return JsonNode.Parse(text) as JsonObject; } catch { return null; }
    }

    // Http.DictionaryToJson sends every value as a string, so numbers and booleans are read from either.
    static string? Str(JsonObject? b, string k) => b?[k] is JsonValue v
        ? (v.TryGetValue<string>(out var s) ? s : v.ToJsonString()) : null;
    static double? Num(JsonObject? b, string k) =>
        double.TryParse(Str(b, k), NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : null;
    static bool Bool(JsonObject? b, string k) => string.Equals(Str(b, k), "true", StringComparison.OrdinalIgnoreCase);
    static List<string>? Ids(JsonObject? b, string k) => b?[k] is JsonArray a
        ? a.Select(x => x is JsonValue v && v.TryGetValue<string>(out var s) ? s : null).OfType<string>().ToList() : null;

    public static void Map(WebApplication app, State st)
    {
        var cat = st.Cat;

        // Runs a handler under the state's lock.
        IResult Locked(Func<IResult> f) { lock (st) return f(); }
        // Runs a handler for the user of the bearer token; 401 without a known one.
        IResult AsUser(HttpContext ctx, Func<User, IResult> f)
        {
            lock (st) return st.Authenticate(ctx) is { } u ? f(u) : Msg(401, "Unauthorized");
        }
        void Get(string path, Func<HttpContext, User, IResult> f) => app.MapGet(path, (HttpContext c) => AsUser(c, u => f(c, u)));
        void Delete(string path, Func<HttpContext, User, IResult> f) => app.MapDelete(path, (HttpContext c) => AsUser(c, u => f(c, u)));
        void Post(string path, Func<HttpContext, User, JsonObject, IResult> f) => app.MapPost(path, async (HttpContext c) =>
        {
            var body = await Body(c.Request);
            return body == null ? Msg(400, "Invalid JSON body") : AsUser(c, u => f(c, u, body));
        });
        void Put(string path, Func<HttpContext, User, JsonObject, IResult> f) => app.MapPut(path, async (HttpContext c) =>
        {
            var body = await Body(c.Request);
            return body == null ? Msg(400, "Invalid JSON body") : AsUser(c, u => f(c, u, body));
        });
        string RouteValue(HttpContext c, string name) => (string)c.Request.RouteValues[name]!;

        // ---- Catalogue (public) ----
        app.MapGet("/utils/version", () => Json(200, new JsonObject { ["major"] = 0, ["minor"] = 5 }));
        app.MapGet("/utils/prices", () => Json(200, new JsonObject(cat.Prices.Select(p => KeyValuePair.Create(p.Key, (JsonNode?)p.Value)))));
        app.MapGet("/classes", () => Json(200, Shapes.Array(cat.Classes, Shapes.Class)));
        app.MapGet("/items", () => Json(200, Shapes.Array(cat.Items, Shapes.Item)));
        app.MapGet("/abilities", () => Json(200, Shapes.Array(cat.Abilities, Shapes.Ability)));
        app.MapGet("/shop/items", () => Json(200, Shapes.Items(cat, cat.Shop.Items)));
        app.MapGet("/shop/abilities", () => Json(200, Shapes.Abilities(cat, cat.Shop.Abilities)));
        app.MapGet("/shop/arks", () => Json(200, Shapes.Array(cat.Shop.Arks, Shapes.Ark)));

        // ---- Accounts ----
        app.MapPost("/users", async (HttpContext c) =>
        {
            var b = await Body(c.Request);
            string? username = Str(b, "username"), email = Str(b, "email"), password = Str(b, "password");
            if (username == null || email == null || string.IsNullOrEmpty(password)
                || !Regex.IsMatch(username, @"^[A-Za-z0-9_-]{4,14}$") || !Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$"))
                return Msg(400, "Invalid username, e-mail or password");
            return Locked(() =>
            {
                if (st.Users.Any(u => u.Username.Equals(username, StringComparison.OrdinalIgnoreCase)))
                    return Msg(409, "Username already in use");
                if (st.Users.Any(u => u.Email.Equals(email, StringComparison.OrdinalIgnoreCase)))
                    return Msg(409, "E-mail already in use");
                var user = st.Register(username, email, password);
                return Json(201, new JsonObject { ["access_token"] = st.NewToken(user), ["expires_in"] = 86400 });
            });
        });

        app.MapPost("/users/login", async (HttpContext c) =>
        {
            var b = await Body(c.Request);
            string? login = Str(b, "email"), password = Str(b, "password");
            return Locked(() =>
            {
                // The login field takes the e-mail (or the username).
                var user = st.Users.FirstOrDefault(u => u.Password == password &&
                    (u.Email.Equals(login, StringComparison.OrdinalIgnoreCase) || u.Username.Equals(login, StringComparison.OrdinalIgnoreCase)));
                // Not 401: DalnolinHttp treats 401 as a logout and reloads the Login scene.
                return user == null
                    ? Msg(400, "Wrong e-mail or password")
                    : Json(200, new JsonObject { ["access_token"] = st.NewToken(user), ["expires_in"] = 86400 });
            });
        });

        Get("/users", (c, u) => Json(200, Shapes.User(cat, u)));
        Get("/users/balance", (c, u) => Json(200, new JsonObject { ["gold"] = u.Gold, ["fragments"] = u.Fragments, ["address"] = u.CryptoAddress }));
        Put("/users", (c, u, b) =>
        {
            string? id = Str(b, "characterId");
            if (id == null || u.CharacterById(id) == null) return Msg(404, "Character not found");
            u.CharacterId = id;
            return Json(200, Shapes.User(cat, u));
        });

        // ---- Heroes ----
        Post("/characters", (c, u, b) =>
        {
            string name = Str(b, "name") ?? "";
            var cls = cat.Class(Str(b, "classId"));
            if (name.Length < 4 || name.Length > 14 || !Regex.IsMatch(name, "^[a-zA-Z0-9 ]*$")) return Msg(400, "Invalid name");
            if (cls == null) return Msg(400, "Invalid class");
            // The loadout: the eight cheapest abilities of level 0 or 1 that fit the class and
            // that no other hero holds (the rule GridClassesPrefab.SelectClass checks).
            var loadout = u.Abilities.Distinct().Select(id => cat.Ability(id)!)
                .Where(a => a.RequiredLevel <= 1 && (a.CharacterClassId == null || a.CharacterClassId == cls.Id)
                    && State.HasFreeCopy(u, a.Id, true))
                .OrderBy(a => a.Cost).Take(8).Select(a => a.Id).ToList();
            if (loadout.Count < 8) return Msg(403, "Not enough abilities");
            // Every hero starts with a weapon: Items will not let a hero go without one.
            u.Items.Add(cat.Start.StarterWeapon);
            var hero = new Character
            {
                Id = st.NewId("character"), Name = name, ClassId = cls.Id, Skin = Str(b, "skin") == "1" ? 1 : 0,
                Abilities = loadout, Items = new List<string> { cat.Start.StarterWeapon },
            };
            u.Characters.Add(hero);
            u.CharacterId ??= hero.Id;
            return Json(201, Shapes.Character(cat, hero));
        });

        Put("/characters/{id}", (c, u, b) =>
        {
            var hero = u.CharacterById(RouteValue(c, "id"));
            if (hero == null) return Msg(404, "Character not found");
            if (Ids(b, "abilities") is { } abilities) hero.Abilities = abilities.Where(id => cat.Ability(id) != null).ToList();
            if (Ids(b, "items") is { } items) hero.Items = items.Where(id => cat.Item(id) != null).ToList();
            return Json(200, Shapes.Character(cat, hero));
        });

        // ---- Notifications ----
        Get("/notifications", (c, u) => Json(200, Shapes.Array(
            st.Notifications.Where(n => n.UserId == u.Id).OrderByDescending(n => n.Created), Shapes.Notification)));
        Put("/notifications/{id}/read", (c, u, b) =>
        {
            var n = st.Notifications.FirstOrDefault(n => n.Id == RouteValue(c, "id") && n.UserId == u.Id);
            if (n == null) return Msg(404, "Notification not found");
            n.Read = true;
            return Json(200, Shapes.Notification(n));
        });

        // ---- Shop, arks, selling back ----
        Post("/shop/items/{id}/buy", (c, u, b) =>
        {
            var item = cat.Shop.Items.Contains(RouteValue(c, "id")) ? cat.Item(RouteValue(c, "id")) : null;
            if (item?.BuyPrice == null) return Msg(404, "Item not found");
            if (u.Gold < item.BuyPrice) return Msg(403, "User doesn't have enough funds");
            u.Gold -= item.BuyPrice.Value;
            u.Items.Add(item.Id);
            return Json(200, Shapes.Item(item));
        });
        Post("/shop/abilities/{id}/buy", (c, u, b) =>
        {
            var ability = cat.Shop.Abilities.Contains(RouteValue(c, "id")) ? cat.Ability(RouteValue(c, "id")) : null;
            if (ability?.BuyPrice == null) return Msg(404, "Ability not found");
            if (u.Gold < ability.BuyPrice) return Msg(403, "User doesn't have enough funds");
            u.Gold -= ability.BuyPrice.Value;
            u.Abilities.Add(ability.Id);
            return Json(200, Shapes.Ability(ability));
        });
        Post("/shop/arks/{id}/buy", (c, u, b) =>
        {
            var ark = cat.Ark(RouteValue(c, "id"));
            if (ark == null) return Msg(404, "Ark not found");
            if (u.Fragments < ark.BuyPrice) return Msg(403, "User doesn't have enough funds");
            u.Fragments -= ark.BuyPrice;
            u.Arks.Add(ark.Id);
            return Json(200, Shapes.Ark(ark));
        });
        Post("/shop/arks/{id}/open", (c, u, b) =>
        {
            var ark = cat.Ark(RouteValue(c, "id"));
            if (ark == null || !u.Arks.Remove(ark.Id)) return Msg(404, "Ark not found");
            // "1" draws of rarity 1, "2" draws of rarity 2 or better (rarer ones less often).
            // An "OBJECTS" ark draws its "2" ones among the items instead.
            int Weight(int rarity) => rarity switch { 2 => 12, 3 => 4, _ => 1 };
            var normal = cat.Abilities.Where(a => a.Rarity == 1).ToList();
            var rare = cat.Abilities.Where(a => a.Rarity >= 2).SelectMany(a => Enumerable.Repeat(a, Weight(a.Rarity))).ToList();
            var rareItems = cat.Items.Where(i => i.Rarity >= 2).SelectMany(i => Enumerable.Repeat(i, Weight(i.Rarity))).ToList();
            bool objects = ark.Type == "OBJECTS";
            var drawn = Enumerable.Range(0, ark.Content.GetValueOrDefault("1")).Select(_ => normal[st.Rng.Next(normal.Count)])
                .Concat(Enumerable.Range(0, objects ? 0 : ark.Content.GetValueOrDefault("2")).Select(_ => rare[st.Rng.Next(rare.Count)])).ToList();
            var drawnItems = Enumerable.Range(0, objects ? ark.Content.GetValueOrDefault("2") : 0).Select(_ => rareItems[st.Rng.Next(rareItems.Count)]).ToList();
            u.Abilities.AddRange(drawn.Select(a => a.Id));
            u.Items.AddRange(drawnItems.Select(i => i.Id));
            return Json(200, new JsonObject { ["abilities"] = Shapes.Array(drawn, Shapes.Ability), ["items"] = Shapes.Array(drawnItems, Shapes.Item) });
        });

        IResult SellBack(User u, string id, bool ability)
        {
            var owned = ability ? u.Abilities : u.Items;
            int? price = ability ? cat.Ability(id)?.SellPrice : cat.Item(id)?.SellPrice;
            int rarity = (ability ? cat.Ability(id)?.Rarity : cat.Item(id)?.Rarity) ?? 0;
            if (!owned.Contains(id)) return Msg(404, "Not owned");
            if (price == null || rarity == 0) return Msg(403, "This object cannot be sold");
            if (!State.HasFreeCopy(u, id, ability)) return Msg(403, "Every copy is equipped");
            owned.Remove(id);
            u.Gold += price.Value;
            return Json(201, new JsonObject { ["gold"] = u.Gold });
        }
        Post("/abilities/sell/{id}", (c, u, b) => SellBack(u, RouteValue(c, "id"), true));
        Post("/items/sell/{id}", (c, u, b) => SellBack(u, RouteValue(c, "id"), false));

        // ---- Market (prices in 10^-8 fragment units) ----
        app.MapGet("/market", () => Locked(() => Json(200, Shapes.Array(st.Orders, Shapes.Order))));
        Post("/market", (c, u, b) =>
        {
            string? objectId = Str(b, "objectId"), type = Str(b, "type");
            double? price = Num(b, "sellPrice");
            bool ability = type == "abilities";
            int? rarity = ability ? cat.Ability(objectId)?.Rarity : type == "items" ? cat.Item(objectId)?.Rarity : null;
            if (rarity == null || price == null || price <= 0) return Msg(400, "Invalid order");
            if (rarity == 0 || !State.HasFreeCopy(u, objectId!, ability)) return Msg(403, "Object is equipped or not owned");
            (ability ? u.Abilities : u.Items).Remove(objectId!);
            var order = new Order { Id = st.NewId("order"), UserId = u.Id, ObjectId = objectId!, Type = type!, SellPrice = (long)Math.Round(price.Value) };
            st.Orders.Add(order);
            return Json(201, Shapes.Order(order));
        });
        Post("/market/{id}/buy", (c, u, b) =>
        {
            var order = st.Orders.FirstOrDefault(o => o.Id == RouteValue(c, "id"));
            if (order == null) return Msg(404, "Order not found");
            if (u.Fragments < order.SellPrice) return Msg(403, "User doesn't have enough funds");
            var seller = st.UserById(order.UserId)!;
            u.Fragments -= order.SellPrice;
            seller.Fragments += order.SellPrice;
            (order.Type == "abilities" ? u.Abilities : u.Items).Add(order.ObjectId);
            st.Orders.Remove(order);
            string name = (order.Type == "abilities" ? cat.Ability(order.ObjectId)?.Name : cat.Item(order.ObjectId)?.Name) ?? order.ObjectId;
            st.Notify(seller.Id, "MSG_OBJ_SOLD", name, order.SellPrice.ToString(CultureInfo.InvariantCulture));
            return Json(201, Shapes.Order(order));
        });
        Delete("/market/{id}", (c, u) =>
        {
            var order = st.Orders.FirstOrDefault(o => o.Id == RouteValue(c, "id"));
            if (order == null) return Msg(404, "Order not found");
            if (order.UserId != u.Id) return Msg(403, "Not the owner of this order");
            (order.Type == "abilities" ? u.Abilities : u.Items).Add(order.ObjectId);
            st.Orders.Remove(order);
            return Json(200, Shapes.Order(order));
        });

        // ---- Ranking and clans ----
        app.MapGet("/ranking", () => Locked(() => Json(200, Shapes.Array(st.Users.OrderByDescending(u => u.Elo), u => Shapes.UserShort(cat, u)))));
        app.MapGet("/clans", () => Locked(() => Json(200, Shapes.Array(
            st.Clans.Select(st.ClanJson).OrderByDescending(j => (int)j["elo"]!), j => j))));

        Post("/clans", (c, u, b) =>
        {
            string name = Str(b, "name")?.Trim() ?? "";
            if (name.Length < 4 || name.Length > 30 || u.Hero == null) return Msg(400, "Invalid clan name");
            if (st.ClanOf(u) != null) return Msg(409, "User already has an clan");
            if (st.Clans.Any(k => k.Name.Equals(name, StringComparison.OrdinalIgnoreCase))) return Msg(409, "Clan name already in use");
            long price = cat.Prices.GetValueOrDefault("newClan");
            if (u.Fragments < price) return Msg(409, "User doesn't have enough funds");
            u.Fragments -= price;
            foreach (var k in st.Clans) k.Requests.Remove(u.Id);
            var clan = new Clan { Id = st.NewId("clan"), Name = name, Description = Str(b, "description") ?? "", Emblem = Str(b, "emblem") ?? "default", CreatorId = u.Id };
            clan.Members.Add(u.Id);
            st.Clans.Add(clan);
            return Json(201, st.ClanJson(clan));
        });
        Post("/clans/{id}/request", (c, u, b) =>
        {
            var clan = st.Clans.FirstOrDefault(k => k.Id == RouteValue(c, "id"));
            if (clan == null) return Msg(404, "Clan not found");
            if (st.ClanOf(u) != null) return Msg(409, "User already has clan");
            if (clan.Requests.Contains(u.Id)) return Msg(409, "Already applied to this clan");
            if (u.Hero == null) return Msg(400, "User has no character");
            clan.Requests.Add(u.Id);
            return Json(200, st.ClanJson(clan));
        });
        Delete("/clans", (c, u) =>
        {
            var clan = st.ClanOf(u);
            if (clan == null) return Msg(409, "User has no clan");
            if (clan.CreatorId == u.Id) return Msg(403, "The creator cannot leave the clan");
            clan.Members.Remove(u.Id);
            return Json(200, st.ClanJson(clan));
        });
        // The creator handles requests and members of their clan; anyone else gets 403.
        Clan? CreatorClan(User u) => st.Clans.FirstOrDefault(k => k.CreatorId == u.Id);
        Post("/clans/user/{id}/accept", (c, u, b) =>
        {
            var clan = CreatorClan(u);
            string id = RouteValue(c, "id");
            if (clan == null || !clan.Requests.Contains(id)) return Msg(403, "Not allowed");
            clan.Requests.Remove(id);
            if (st.UserById(id) is not { } applicant || st.ClanOf(applicant) != null) return Msg(409, "User already has clan");
            foreach (var k in st.Clans) k.Requests.Remove(id);
            clan.Members.Add(id);
            return Results.StatusCode(204);
        });
        Post("/clans/user/{id}/decline", (c, u, b) =>
        {
            var clan = CreatorClan(u);
            if (clan == null || !clan.Requests.Remove(RouteValue(c, "id"))) return Msg(403, "Not allowed");
            return Results.StatusCode(204);
        });
        Delete("/clans/user/{id}/remove", (c, u) =>
        {
            var clan = CreatorClan(u);
            string id = RouteValue(c, "id");
            if (clan == null || id == u.Id || !clan.Members.Remove(id)) return Msg(403, "Not allowed");
            return Results.StatusCode(204);
        });

        // ---- Matching ----
        Post("/matching", (c, u, b) =>
        {
            if (u.Hero == null) return Msg(403, "User has no character");
            if (st.GameOf(u) is { } current) return Json(201, st.GameJson(current));
            var opponent = st.Queue.Select(st.UserById).OfType<User>()
                .FirstOrDefault(o => o.Id != u.Id && o.Hero != null && st.GameOf(o) == null);
            if (opponent == null)
            {
                if (!st.Queue.Contains(u.Id)) st.Queue.Add(u.Id);
                return Msg(202, "Searching for an opponent");
            }
            st.LeaveQueues(opponent);
            st.LeaveQueues(u);
            return Json(201, st.GameJson(st.NewGame(Kind.NORMAL, st.HumanSide(opponent, Kind.NORMAL), st.HumanSide(u, Kind.NORMAL))));
        });
        Delete("/matching", (c, u) =>
        {
            st.Queue.Remove(u.Id);
            return Msg(200, "Left the queue");
        });
        IResult AgainstBot(User u, Kind kind, string botName)
        {
            if (u.Hero == null) return Msg(403, "User has no character");
            if (st.GameOf(u) is { } current) return Json(201, st.GameJson(current));
            st.LeaveQueues(u);
            var bot = st.BotSide(botName, Levels.LevelOf(u.Hero.Exp));
            return Json(201, st.GameJson(st.NewGame(kind, st.HumanSide(u, kind), bot)));
        }
        Post("/matching/training", (c, u, b) => AgainstBot(u, Kind.TRAINING, cat.Start.TrainingBot));
        Post("/matching/tutorial", (c, u, b) => AgainstBot(u, Kind.TUTORIAL, cat.Start.TutorialBot));

        // Bets: amounts in 10^-8 fragment units. A placed stake is held until the bet is withdrawn
        // or played; the winner gets both stakes, a draw gives each its own back.
        JsonObject BetJson(Bet bet) => new() { ["id"] = bet.Id, ["amount"] = bet.Amount, ["user"] = Shapes.UserShort(cat, st.UserById(bet.UserId)!) };
        Get("/matching/bet", (c, u) => Json(200, Shapes.Array(
            st.Bets.Where(x => x.UserId != u.Id && st.UserById(x.UserId)?.Hero != null), BetJson)));
        Post("/matching/bet", (c, u, b) =>
        {
            // FindingMatch keeps posting the bet while it waits: once it was accepted, the game is there.
            if (st.GameOf(u) is { } current) return Json(201, st.GameJson(current));
            long amount = (long)Math.Round(Num(b, "amount") ?? 0);
            if (amount <= 0 || u.Hero == null) return Msg(400, "Invalid amount");
            var bet = st.Bets.FirstOrDefault(x => x.UserId == u.Id);
            if (bet != null && bet.Amount == amount) return Json(201, BetJson(bet));
            if (u.Fragments + (bet?.Amount ?? 0) < amount) return Msg(403, "User doesn't have enough funds");
            if (bet == null) st.Bets.Add(bet = new Bet { Id = st.NewId("bet"), UserId = u.Id });
            else u.Fragments += bet.Amount;
            bet.Amount = amount;
            u.Fragments -= amount;
            return Json(201, BetJson(bet));
        });
        Post("/matching/bet/{id}", (c, u, b) =>
        {
            var bet = st.Bets.FirstOrDefault(x => x.Id == RouteValue(c, "id"));
            if (bet == null) return Msg(404, "Bet not found");
            if (bet.UserId == u.Id || u.Hero == null || st.GameOf(u) != null) return Msg(403, "Cannot accept this bet");
            st.LeaveQueues(u);
            if (u.Fragments < bet.Amount) return Msg(403, "User doesn't have enough funds");
            u.Fragments -= bet.Amount;
            st.Bets.Remove(bet);
            var placer = st.UserById(bet.UserId)!;
            st.LeaveQueues(placer);
            var g = st.NewGame(Kind.BET, st.HumanSide(placer, Kind.BET), st.HumanSide(u, Kind.BET), bet.Amount);
            return Json(201, st.GameJson(g));
        });
        Delete("/matching/bet", (c, u) =>
        {
            foreach (var bet in st.Bets.Where(x => x.UserId == u.Id).ToList())
            {
                u.Fragments += bet.Amount;
                st.Bets.Remove(bet);
            }
            return Msg(200, "Bet withdrawn");
        });

        // ---- Games ----
        // Every game route first lets a bot play its turn, if it is due.
        Game? Current(User u)
        {
            var g = st.GameOf(u);
            if (g != null) st.BotStep(g);
            return g is { Ended: false } ? g : null;
        }
        Get("/games", (c, u) =>
        {
            if (Current(u) is not { } g) return Msg(403, NoGame);
            var json = st.GameJson(g);
            g.Seen = true;
            return Json(200, json);
        });
        Post("/games", (c, u, b) =>
        {
            if (Current(u) is not { } g) return Msg(403, NoGame);
            var side = g.SideOf(u)!;
            string? abilityId = Str(b, "abilityId");
            int energy = (int)Math.Round(Num(b, "energy") ?? -1);
            bool active = Bool(b, "active");
            if (st.CheckMove(g, side, abilityId, energy, active) is { } error) return Msg(error.status, error.message);
            st.Play(g, side, abilityId!, energy, active);
            return Json(200, st.GameJson(g));
        });
        Post("/games/timeout", (c, u, b) =>
        {
            if (Current(u) is not { } g) return Msg(403, NoGame);
            if (g.Kind == Kind.TUTORIAL) return Msg(400, "Turns do not time out in the tutorial");
            if (!st.TurnTimeIsUp(g)) return Msg(400, "The turn's time is not up");
            // The side whose turn ran out loses.
            st.Finish(g, g.Other(g.Turn), true);
            return Msg(200, "Timeout");
        });
        Post("/games/surrender", (c, u, b) =>
        {
            if (Current(u) is not { } g) return Msg(403, NoGame);
            st.Finish(g, g.Other(g.SideOf(u)!), true);
            return Msg(200, "Surrendered");
        });
        Get("/games/history", (c, u) => Json(200, new JsonArray(u.History.Select(h => (JsonNode?)h.DeepClone()).ToArray())));
    }
}
