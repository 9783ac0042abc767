/*
 * Checks that GameUtils turns game and match JSON into typed objects, field by field. Each test
 * builds its JSON with GameJson or the JsonShapes helpers, serialises it to a string and parses it
 * again, so key names and value types are exercised as they come from the server. The distinct
 * numbers in JsonShapes mean that a field read from the wrong key fails its assertion instead of
 * passing by chance.
 */
using Dalnolin.Utils;
using Newtonsoft.Json.Linq;
using Xunit;

public class GameUtilsTests
{
    /// <summary>
    /// Builds one game with a human playerOne that used two abilities and a bot playerTwo whose
    /// userId is JSON null. The three fields that may be absent in a running or finished game are
    /// passed in, so each test can set them to null or to real values.
    /// </summary>
    private static JObject GameJson(JToken playerIdTurn, JToken lastAbility, JToken result) => new JObject
    {
        ["id"] = "g1",
        ["playerOne"] = JsonShapes.Player("u1", "ana", "a2", "a1"),
        ["playerTwo"] = JsonShapes.Player(null, "Karma"),
        ["playerIdTurn"] = playerIdTurn,
        ["lastAbility"] = lastAbility,
        ["lastTurnTimestamp"] = 1700000000123L,
        ["remainingTime"] = 25,
        ["result"] = result,
    };

    [Fact]
    public void Parse_WithoutResult_LeavesResultTurnAndLastAbilityNull()
    {
        // All three optional tokens are explicit JSON nulls, not missing keys, so this checks that
        // a null token maps to a null field.
        var game = GameUtils.Parse(GameJson(JValue.CreateNull(), JValue.CreateNull(), JValue.CreateNull()).ToString());

        Assert.Null(game.result);
        Assert.Null(game.playerIdTurn);
        Assert.Null(game.lastAbility);
        // 1700000000123 is above int.MaxValue (2147483647), so this assertion fails unless the
        // timestamp is read as a long.
        Assert.Equal(1700000000123L, game.lastTurnTimestamp);
        Assert.Equal(25, game.remainingTime);
    }

    [Fact]
    public void Parse_WithResult_ReadsTheWinnerAndBothBounties()
    {
        var result = new JObject
        {
            ["winnerId"] = "u1",
            ["winnerBounty"] = new JObject { ["exp"] = 1, ["gold"] = 2, ["arkers"] = 3 },
            ["loserBounty"] = new JObject { ["exp"] = 4, ["gold"] = 5, ["arkers"] = 6 },
        };

        // A turn id, a last ability and a result object are given here, unlike the null case
        // above.
        var game = GameUtils.Parse(GameJson("u1", "a2", result).ToString());

        Assert.Equal("u1", game.playerIdTurn);
        Assert.Equal("a2", game.lastAbility);
        Assert.Equal("u1", game.result.winnerId);
        // Each bounty uses different numbers (1–3 and 4–6), so swapping the winner's and loser's
        // bounties, or any two of their fields, fails.
        Assert.Equal((1, 2, 3), (game.result.winnerBounty.exp, game.result.winnerBounty.gold, game.result.winnerBounty.arkers));
        Assert.Equal((4, 5, 6), (game.result.loserBounty.exp, game.result.loserBounty.gold, game.result.loserBounty.arkers));
    }

    [Fact]
    public void Parse_ReadsEachPlayer_AndABotHasNoUserId()
    {
        // The same JSON as the null case is used, since only the players are checked here.
        var game = GameUtils.Parse(GameJson(JValue.CreateNull(), JValue.CreateNull(), JValue.CreateNull()).ToString());
        var one = game.playerOne;

        Assert.Equal(("u1", "ana"), (one.userId, one.username));
        Assert.Equal(new[] { "a2", "a1" }, one.usedAbilities);
        // The player's life and energy keys are nested objects in the JSON and arrive as separate
        // current, initial and last values.
        Assert.Equal((80, 120), (one.life.current, one.life.initial));
        Assert.Equal((6, 10, 3), (one.energy.current, one.energy.initial, one.energy.last));
        // The JSON key "class" fills characterClass, and the "base" key of characterExp fills
        // baseExp.
        Assert.Equal(("warrior", 120, 10), (one.characterClass.id, one.characterClass.life, one.characterClass.energy));
        Assert.Equal((30, 70, 4, 100), (one.characterExp.current, one.characterExp.left, one.characterExp.level, one.characterExp.baseExp));
        Assert.Equal((true, false), (one.active, one.critic));
        // buyPrice is JSON null, so the assertion expects a null there, while sellPrice is 9. The
        // ability's "abilityEffect" object fills effect, here with heal 4.
        Assert.Equal((null, 9, 4), (one.abilities[0].buyPrice, one.abilities[0].sellPrice, one.abilities[0].effect.heal));
        // A bot player is written with a JSON null userId and still keeps its username.
        Assert.Null(game.playerTwo.userId);
        Assert.Equal("Karma", game.playerTwo.username);
    }

    [Fact]
    public void GetMatchesFromJson_ReadsEachMatchAndItsUser()
    {
        var json = new JArray(new JObject { ["id"] = "m1", ["amount"] = 50, ["user"] = JsonShapes.UserShort("ana") });

        // Assert.Single fails unless the one-element array gives exactly one match.
        var match = Assert.Single(GameUtils.GetMatchesFromJson(json.ToString()));

        Assert.Equal(("m1", 50), (match.id, match.amount));
        Assert.Equal(("u-ana", "ana"), (match.user.id, match.user.username));
        // The nested character and elo come from JsonShapes.UserShort, so the expected values are
        // its constants: level 4, skin 3, life 101, energy 202 and elo 1850 "Soldier".
        Assert.Equal(("ana's hero", "warrior", 4, 3), (match.user.character.name, match.user.character.classId, match.user.character.exp.level, match.user.character.skin));
        Assert.Equal((101, 202), (match.user.character.life, match.user.character.energy));
        Assert.Equal((1850, "Soldier"), (match.user.elo.current, match.user.elo.rank));
    }
}
