/*
 * Opens the Ranking scene for a signed-in user and reads its Grid rows. The players tab lists
 * users with heroes in order, showing position, rank, class, level and score. The clans tab reuses
 * the same row fields for the clan name, a Members label, the member count and the elo. Row finds
 * a grid child, and Tinted compares its background with the colour that marks the signed-in user's
 * own row or clan.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Dalnolin.Tests
{
    public class RankingTests
    {
        private static Transform Row(int i) => GameObject.Find("Grid").transform.GetChild(i);

        private static bool Tinted(int i) => Row(i).GetComponent<Image>().color.Equals((Color)new Color32(130, 142, 139, 133));

        [Fact]
        public void TheRankingListsEveryUserWithAHeroInOrder()
        {
            using var play = new Play();
            ClanTests.Hero(play, "mara");
            // An account with no hero, which the ranking leaves out, so four rows remain.
            play.Account("nobody");
            ClanTests.Hero(play, "nils");
            string token = ClanTests.Hero(play, "olga");
            ClanTests.Hero(play, "pete");
            play.SignIn(token);
            play.Open("TapToStart").Open("Ranking");

            Assert.False(play.Said("exception"));
            Assert.Equal("Players", play.Text("Title"));
            Assert.Equal(4, GameObject.Find("Grid").transform.childCount);
            Assert.Equal(new[] { "mara", "nils", "olga", "pete" }, Enumerable.Range(0, 4).Select(i => play.Text("Grid/" + i + "/Username")));
            // Row 2 is olga's, and positions count from 1.
            Assert.Equal(new[] { "3", "Aspirant", "Hero olga", "Druid", "L.", "1", "Score", "1200" },
                new[] { "Position", "Rank", "Hero Name", "Class", "Level", "Level Number", "Score", "Score Number" }.Select(f => play.Text("Grid/2/" + f)));
            // The first three rows get their own shield sprites; later rows share Ranking_X.
            Assert.Equal(new[] { "Images/UI/Ranking_1", "Images/UI/Ranking_2", "Images/UI/Ranking_3", "Images/UI/Ranking_X" },
                Enumerable.Range(0, 4).Select(i => Row(i).Find("Escudo").GetComponent<Image>().overrideSprite.name));
            Assert.Equal(new[] { false, false, true, false }, Enumerable.Range(0, 4).Select(Tinted));
        }

        [Fact]
        public void TheClansTabListsClansWithMembersAndEloAndTintsTheUsersClan()
        {
            using var play = new Play();
            string creator = ClanTests.Hero(play, "quin");
            string clan = ClanTests.Clan(play, creator, "Wolves");
            string token = ClanTests.Hero(play, "rosa");
            ClanTests.Clan(play, token, "Bears");
            string member = ClanTests.Hero(play, "sven");
            play.Api("POST", "/clans/" + clan + "/request", new { }, member);
            // The creator accepts sven's request, which gives Wolves two members.
            play.Api("POST", "/clans/user/" + (string)play.Api("GET", "/users", null, member).body["id"] + "/accept", new { }, creator);
            play.SignIn(token);
            play.Open("TapToStart").Open("Ranking");

            play.Do("tap ShowClans");

            Assert.Equal("Clans", play.Text("Title"));
            Assert.Equal(2, GameObject.Find("Grid").transform.childCount);
            Assert.Equal(new[] { "Wolves", "Members", "2", "1200" }, new[] { "Username", "Hero Name", "Class", "Score Number" }.Select(f => play.Text("Grid/0/" + f)));
            Assert.Equal(("Bears", "1"), (play.Text("Grid/1/Username"), play.Text("Grid/1/Class")));
            // Only rosa's clan, Bears, is tinted.
            Assert.Equal(new[] { false, true }, new[] { 0, 1 }.Select(Tinted));
        }
    }
}
