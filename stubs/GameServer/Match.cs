// Stand-in for the game's HTTP API server: the match — sides, turns, the clash rule, the bots and the end.
using System.Text.Json.Nodes;

namespace GameServer;

public enum Kind { NORMAL, TRAINING, TUTORIAL, BET }

/// <summary>One side of a match. A bot has no user id.</summary>
public sealed class Side
{
    public string? UserId;
    public string Username = "", CharacterId = "", CharacterName = "";
    public int Skin, Exp;
    public ClassDef Class = new();
    public List<AbilityDef> Abilities = new();
    public List<ItemDef> Items = new();
    public List<string> Used = new();
    public int Life, LifeInitial, Energy, EnergyInitial, EnergyLast;
    /// <summary>Stone switched on and critic made in the last resolved round.</summary>
    public bool Active, Critic;
    /// <summary>This round's card, kept hidden (energy and stone) until the round is resolved.</summary>
    public AbilityDef? Pending;
    public int PendingEnergy;
    public bool PendingActive;

    public bool IsBot => UserId == null;
    public PocketDef? Pocket => Items.FirstOrDefault(i => i.Type == "POCKET") is { } p ? p.Pocket ?? new PocketDef() : null;
}

public sealed class Game
{
    public string Id = "";
    public Kind Kind;
    public Side One = null!, Two = null!;
    /// <summary>1 to 4. Odd rounds are opened by playerOne, even rounds by playerTwo.</summary>
    public int Round = 1;
    public Side Turn = null!;
    public long LastTurnTimestamp, TurnStartedMs;
    /// <summary>The current state has been answered to a GET /games (a bot waits for that).</summary>
    public bool Seen;
    public bool Ended;
    public long Stake;
    public JsonObject? Result;

    public Side First => Round % 2 == 1 ? One : Two;
    public Side Other(Side s) => s == One ? Two : One;
    public Side? SideOf(User u) => One.UserId == u.Id ? One : Two.UserId == u.Id ? Two : null;
}

public sealed partial class State
{
    public Game? GameOf(User u) => Games.FirstOrDefault(g => !g.Ended && g.SideOf(u) != null);

    List<T> Shuffled<T>(IEnumerable<T> xs) => xs.OrderBy(_ => Rng.Next()).ToList();

    Side NewSide(string? userId, string username, string characterId, string characterName, int skin, int exp,
        ClassDef cls, List<AbilityDef> abilities, List<ItemDef> items) => new()
    {
        UserId = userId, Username = username, CharacterId = characterId, CharacterName = characterName,
        Skin = skin, Exp = exp, Class = cls, Abilities = abilities, Items = items,
        Life = cls.Life + items.Sum(i => i.Life), LifeInitial = cls.Life + items.Sum(i => i.Life),
        Energy = cls.Energy + items.Sum(i => i.Energy), EnergyInitial = cls.Energy + items.Sum(i => i.Energy),
    };

    /// <summary>A user's side: four distinct abilities of the current hero, its items and, in a tutorial, a stone.</summary>
    public Side HumanSide(User u, Kind kind)
    {
        var h = u.Hero!;
        var items = h.Items.Select(Cat.Item).OfType<ItemDef>().ToList();
        if (kind == Kind.TUTORIAL && !items.Any(i => i.Type == "POCKET"))
            items.Add(Cat.Item(Cat.Start.TutorialStone)!);
        // Distinct ids: the client finds the card just played by the id new in usedAbilities.
        var ids = Shuffled(h.Abilities.Distinct()).Take(4).ToList();
        ids.AddRange(Cat.Start.FreeAbilities.Where(id => !ids.Contains(id)).Take(4 - ids.Count));
        return NewSide(u.Id, u.Username, h.Id, h.Name, h.Skin, h.Exp, Cat.Class(h.ClassId)!,
            ids.Select(id => Cat.Ability(id)!).ToList(), items);
    }

    /// <summary>A bot of a random class at the given level, with four common abilities and no items.</summary>
    public Side BotSide(string name, int level)
    {
        var cls = Cat.Classes[Rng.Next(Cat.Classes.Count)];
        var pool = Cat.Abilities.Where(a => a.Rarity <= 1 && a.RequiredLevel <= 1 &&
            (a.CharacterClassId == null || a.CharacterClassId == cls.Id));
        return NewSide(null, name, "bot", name, 0, Levels.Base(level), cls, Shuffled(pool).Take(4).ToList(), new());
    }

    public Game NewGame(Kind kind, Side one, Side two, long stake = 0)
    {
        var g = new Game { Id = NewId("game"), Kind = kind, One = one, Two = two, Stake = stake };
        g.Turn = g.First;
        Touch(g);
        Games.Add(g);
        return g;
    }

    /// <summary>A move happened: new timestamp (strictly increasing, so the client sees a change), new turn clock.</summary>
    void Touch(Game g)
    {
        long now = NowMs();
        g.LastTurnTimestamp = Math.Max(now, g.LastTurnTimestamp + 1);
        g.TurnStartedMs = now;
        g.Seen = false;
    }

    public int RemainingTime(Game g) => g.Kind == Kind.TUTORIAL
        ? TurnSeconds
        : (int)Math.Max(0, (TurnSeconds * 1000L - (NowMs() - g.TurnStartedMs)) / 1000);

    public bool TurnTimeIsUp(Game g) => NowMs() - g.TurnStartedMs >= TurnSeconds * 1000L;

    /// <summary>Checks a move; null when it may be played, otherwise the status and message.</summary>
    public (int status, string message)? CheckMove(Game g, Side side, string? abilityId, int energy, bool active)
    {
        if (g.Turn != side) return (403, "It is not your turn");
        var card = side.Abilities.FirstOrDefault(a => a.Id == abilityId);
        if (card == null || side.Used.Contains(card.Id)) return (400, "Ability not available");
        if (active && side.Pocket == null) return (400, "No stone to activate");
        int cost = active ? side.Pocket!.Active.Cost : 0;
        if (energy < 0 || energy + cost > side.Energy) return (400, "Not enough energy");
        return null;
    }

    /// <summary>Plays a checked move. The second card of a round resolves it.</summary>
    public void Play(Game g, Side side, string abilityId, int energy, bool active)
    {
        side.Pending = side.Abilities.First(a => a.Id == abilityId);
        side.PendingEnergy = energy;
        side.PendingActive = active;
        side.Used.Add(abilityId);
        if (side == g.First)
        {
            g.Turn = g.Other(side);
            Touch(g);
            return;
        }
        Resolve(g);
        if (g.One.Life == 0 || g.Two.Life == 0 || g.Round == 4)
        {
            Finish(g, g.One.Life > g.Two.Life ? g.One : g.Two.Life > g.One.Life ? g.Two : null, false);
            return;
        }
        g.Round++;
        g.Turn = g.First;
        Touch(g);
    }

    /// <summary>
    /// The clash, as Game.ShowBattleAnimation animates it (each card's own effect counted once):
    /// a card's effect applies unless the other card cancels effects; the score is energy (0 counts
    /// 0.1) times skill; the higher score wins, a tie goes to the side that played first; the winner
    /// deals its damage; a critic (drawn from the card's criticalProbability, only when its effect
    /// applies) adds half its damage, rounded down, whoever wins; stone passives always apply, the
    /// active part only for the winner that switched it on; the stone's cost is paid with the energy.
    /// </summary>
    void Resolve(Game g)
    {
        Side f = g.First, s = g.Other(f);
        AbilityDef a = f.Pending!, b = s.Pending!;
        int skillF = a.Skill, dmgF = a.Damage, skillS = b.Skill, dmgS = b.Damage;
        int healF = 0, healS = 0, gainF = 0, gainS = 0, hurtF = 0, hurtS = 0;
        bool effectF = !b.AbilityEffect.CancelEffect, effectS = !a.AbilityEffect.CancelEffect;
        if (effectS)
        {
            var e = b.AbilityEffect;
            skillF += e.EnemySkill; dmgF += e.EnemyDamage; healS += e.Heal; dmgS += e.Damage; skillS += e.Skill;
        }
        if (effectF)
        {
            var e = a.AbilityEffect;
            skillS += e.EnemySkill; dmgS += e.EnemyDamage; healF += e.Heal; dmgF += e.Damage; skillF += e.Skill;
        }
        f.Critic = effectF && Rng.Next(100) < a.AbilityEffect.CriticalProbability;
        s.Critic = effectS && Rng.Next(100) < b.AbilityEffect.CriticalProbability;
        if (f.Critic) hurtS += Math.Max(0, dmgF / 2);
        if (s.Critic) hurtF += Math.Max(0, dmgS / 2);

        double scoreF = (f.PendingEnergy == 0 ? 0.1 : f.PendingEnergy) * skillF;
        double scoreS = (s.PendingEnergy == 0 ? 0.1 : s.PendingEnergy) * skillS;
        bool firstWins = scoreF >= scoreS;
        if (firstWins) hurtS += Math.Max(0, dmgF); else hurtF += Math.Max(0, dmgS);

        void Stone(Side x, bool won, ref int heal, ref int gain, ref int hurtOther)
        {
            if (x.Pocket is not { } p) return;
            heal += p.Passive.Life;
            gain += p.Passive.Energy;
            if (won && x.PendingActive)
            {
                heal += p.Active.Life;
                gain += p.Active.Energy;
                hurtOther += p.Active.Damage;
            }
        }
        Stone(f, firstWins, ref healF, ref gainF, ref hurtS);
        Stone(s, !firstWins, ref healS, ref gainS, ref hurtF);

        void Apply(Side x, int heal, int gain, int hurt)
        {
            int cost = x.PendingActive ? x.Pocket!.Active.Cost : 0;
            x.Energy = Math.Clamp(x.Energy - x.PendingEnergy - cost + gain, 0, x.EnergyInitial);
            x.Life = Math.Clamp(x.Life - hurt + heal, 0, x.LifeInitial);
            x.EnergyLast = x.PendingEnergy;
            x.Active = x.PendingActive;
            x.Pending = null;
            x.PendingEnergy = 0;
            x.PendingActive = false;
        }
        Apply(f, healF, gainF, hurtF);
        Apply(s, healS, gainS, hurtS);
    }

    /// <summary>
    /// A bot plays when its turn has come, the state has been answered to its user once (so the
    /// client sees every state) and a moment has passed. Called on every game request.
    /// </summary>
    public void BotStep(Game g)
    {
        var bot = g.Turn;
        if (g.Ended || !bot.IsBot || !g.Seen || NowMs() - g.TurnStartedMs < BotDelayMs) return;
        var unused = bot.Abilities.Where(a => !bot.Used.Contains(a.Id)).ToList();
        var card = unused[Rng.Next(unused.Count)];
        int energy;
        if (g.Kind == Kind.TUTORIAL)
            energy = bot.Energy / (unused.Count + 1); // Karma keeps some back, so the tutorial is winnable
        else if (unused.Count == 1)
            energy = bot.Energy;
        else
            energy = Math.Clamp((int)(bot.Energy / unused.Count * (0.8 + 0.4 * Rng.NextDouble())), 0, bot.Energy);
        Play(g, bot, card.Id, energy, false);
    }

    /// <summary>(exp, gold, fragments in 10^-8 units) for the winner and the loser of a kind of match.</summary>
    static ((int, int, long) win, (int, int, long) lose) Rewards(Kind kind, long stake) => kind switch
    {
        Kind.NORMAL => ((60, 30, 1_000_000), (20, 10, 0)),
        Kind.BET => ((60, 30, 2 * stake), (20, 10, 0)),
        Kind.TRAINING => ((20, 5, 0), (10, 0, 0)),
        _ => ((50, 50, 0), (50, 50, 0)),
    };

    /// <summary>
    /// Ends the match: rewards, hero experience, elo (normal and bet matches between users), an
    /// entry in each user's history. A side that timed out or surrendered gets nothing.
    /// </summary>
    public void Finish(Game g, Side? winner, bool abandoned)
    {
        g.Ended = true;
        var (win, lose) = Rewards(g.Kind, g.Stake);
        var draw = (lose.Item1, lose.Item2, g.Stake);
        var users = new Dictionary<Side, User?> { [g.One] = UserById(g.One.UserId), [g.Two] = UserById(g.Two.UserId) };

        if ((g.Kind == Kind.NORMAL || g.Kind == Kind.BET) && users[g.One] is { } u1 && users[g.Two] is { } u2)
        {
            double expected = 1 / (1 + Math.Pow(10, (u2.Elo - u1.Elo) / 400.0));
            double score = winner == null ? 0.5 : winner == g.One ? 1 : 0;
            int delta = (int)Math.Round(32 * (score - expected));
            u1.Elo = Math.Max(0, u1.Elo + delta);
            u2.Elo = Math.Max(0, u2.Elo - delta);
        }

        foreach (var side in new[] { g.One, g.Two })
        {
            if (users[side] is not { } u) continue;
            var other = g.Other(side);
            string result = winner == null ? "DRAW" : winner == side ? "WIN" : "LOSE";
            var (exp, gold, fragments) = result == "WIN" ? win : result == "DRAW" ? draw : abandoned ? (0, 0, 0L) : lose;
            u.Gold += gold;
            u.Fragments += fragments;
            if (u.CharacterById(side.CharacterId) is { } hero) hero.Exp += exp;
            u.History.Insert(0, new JsonObject
            {
                ["id"] = g.Id, ["result"] = result, ["gold"] = gold, ["fragments"] = fragments, ["exp"] = exp,
                ["timestamp"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                ["life"] = side.Life, ["energy"] = side.EnergyLast, ["totalEnergy"] = side.Energy, ["active"] = side.Active,
                ["enemyLife"] = other.Life, ["enemyEnergy"] = other.EnergyLast, ["totalEnemyEnergy"] = other.Energy,
                ["enemyActive"] = other.Active, ["wasAbandoned"] = abandoned,
            });
        }

        var loserBounty = winner == null ? draw : abandoned ? (0, 0, 0L) : lose;
        g.Result = new JsonObject
        {
            ["winnerId"] = winner?.UserId,
            ["winnerBounty"] = winner == null ? Shapes.Bounty(draw.Item1, draw.Item2, draw.Item3) : Shapes.Bounty(win.Item1, win.Item2, win.Item3),
            ["loserBounty"] = Shapes.Bounty(loserBounty.Item1, loserBounty.Item2, loserBounty.Item3),
        };
    }

    JsonObject SideJson(Side s) => new()
    {
        ["userId"] = s.UserId, ["username"] = s.Username, ["characterId"] = s.CharacterId,
        ["characterName"] = s.CharacterName, ["characterSkin"] = s.Skin, ["characterExp"] = Levels.Exp(s.Exp),
        ["abilities"] = Shapes.Array(s.Abilities, Shapes.Ability),
        ["items"] = Shapes.Array(s.Items, Shapes.Item),
        ["usedAbilities"] = new JsonArray(s.Used.Select(id => (JsonNode?)id).ToArray()),
        ["life"] = new JsonObject { ["current"] = s.Life, ["initial"] = s.LifeInitial },
        ["energy"] = new JsonObject { ["current"] = s.Energy, ["initial"] = s.EnergyInitial, ["last"] = s.EnergyLast },
        ["class"] = Shapes.Class(s.Class),
        ["active"] = s.Active, ["critic"] = s.Critic,
    };

    /// <summary>The game as GameUtils.Parse reads it. lastAbility is the round's first card until the round is resolved.</summary>
    public JsonObject GameJson(Game g) => new()
    {
        ["id"] = g.Id,
        ["playerOne"] = SideJson(g.One),
        ["playerTwo"] = SideJson(g.Two),
        ["playerIdTurn"] = g.Ended ? null : g.Turn.UserId,
        ["lastAbility"] = g.First.Pending?.Id,
        ["lastTurnTimestamp"] = g.LastTurnTimestamp,
        ["remainingTime"] = RemainingTime(g),
        ["result"] = g.Result?.DeepClone(),
    };
}
