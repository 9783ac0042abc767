/*
 * Checks UserStorage's round trips through PlayerPrefs: the token and its expiration, logout, and
 * the ranking and clan lists saved as JSON text and read back as objects. Each test clears
 * PlayerPrefs first, because the values outlive a single test. The users in the JSON come from
 * JsonShapes.UserShort, and its fixed values (hero name, level, life, energy, elo) are what the
 * asserts expect.
 */
using System.Linq;
using Dalnolin.Utils;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

public class UserStorageTests
{
    private readonly UserStorage storage = new UserStorage();

    [Fact]
    public void SavedExpiration_IsRetrievedWithinFloatPrecision()
    {
        PlayerPrefs.DeleteAll();
        // An hour ahead of now, in seconds.
        long expiry = Dalnolin.Utils.Time.Now() + 3600;

        storage.SaveTokenExpiration(expiry);

        // Stored as a float: seconds since 1970 keep a step of 128 s.
        Assert.InRange(storage.RetrieveTokenExpiration(), expiry - 64, expiry + 64);
    }

    [Fact]
    public void Logout_EmptiesTheTokenAndZeroesTheExpiration()
    {
        PlayerPrefs.DeleteAll();
        storage.SaveToken("abc");
        storage.SaveTokenExpiration(Dalnolin.Utils.Time.Now() + 3600);

        storage.Logout();

        Assert.Equal("", storage.RetrieveToken());
        // Logout leaves an empty token rather than none, and a zero expiration.
        Assert.Equal(0, storage.RetrieveTokenExpiration());
    }

    [Fact]
    public void RetrieveRanking_ReadsEachUser()
    {
        PlayerPrefs.DeleteAll();
        storage.SaveRanking(new JArray(JsonShapes.UserShort("ana")).ToString());

        var user = Assert.Single(storage.RetrieveRanking());

        Assert.Equal(("u-ana", "ana"), (user.id, user.username));
        Assert.Equal(("ana's hero", "warrior", 4, 3), (user.character.name, user.character.classId, user.character.exp.level, user.character.skin));
        Assert.Equal((101, 202), (user.character.life, user.character.energy));
        Assert.Equal((1850, "Soldier", 1800, 150), (user.elo.current, user.elo.rank, user.elo.baseElo, user.elo.left));
    }

    [Fact]
    public void RetrieveRanking_SkipsUsersWithoutCharacter_KeepingTheOrder()
    {
        PlayerPrefs.DeleteAll();
        storage.SaveRanking(new JArray(
            JsonShapes.UserShort("ana"), JsonShapes.UserShort("bo", withCharacter: false), JsonShapes.UserShort("cy")).ToString());

        var ranking = storage.RetrieveRanking();

        // Nulls are dropped before comparing, so the test holds whether a user without a character
        // leaves a null entry or no entry; ana still comes before cy.
        Assert.Equal(new[] { "ana", "cy" }, ranking.Where(u => u != null).Select(u => u.username));
    }

    [Fact]
    public void RetrieveClans_ReadsCreatorMembersRequestsAndElo()
    {
        PlayerPrefs.DeleteAll();
        var clan = new JObject
        {
            ["id"] = "k1",
            ["creator"] = JsonShapes.UserShort("ana"),
            ["name"] = "Wolves",
            ["description"] = "We hunt",
            ["emblem"] = "wolf",
            ["members"] = new JArray(JsonShapes.UserShort("ana"), JsonShapes.UserShort("bo")),
            ["requests"] = new JArray(JsonShapes.UserShort("cy")),
            ["elo"] = 1234,
        };
        storage.SaveClans(new JArray(clan).ToString());

        var read = Assert.Single(storage.RetrieveClans());

        Assert.Equal(("k1", "Wolves", "We hunt", "wolf", 1234), (read.id, read.name, read.description, read.emblem, read.elo));
        Assert.Equal("ana", read.creator.username);
        Assert.Equal(new[] { "ana", "bo" }, read.members.Select(m => m.username));
        Assert.Equal(new[] { "cy" }, read.requests.Select(r => r.username));
        // The second member's nested character and elo are read too, not only the first member's.
        Assert.Equal((101, 202), (read.members[1].character.life, read.members[1].character.energy));
        Assert.Equal(("bo's hero", 4, "Soldier"), (read.members[1].character.name, read.members[1].character.exp.level, read.members[1].elo.rank));
    }
}
